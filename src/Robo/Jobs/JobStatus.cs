/*
 * Lists the states a job can be in: Stopped, Wait, WaitForUpdate, Upload and Error.
 */
namespace De.Selveria.ZRobocopy.Robo.Jobs
{
    public enum JobStatus
    {
        Stopped,
        Wait,
        WaitForUpdate,
        Upload,
        Error
    }
}
