/*
 * Names three severity levels for an exit code: Info, Warning and Error.
 */
namespace De.Selveria.ZRobocopy.Robo.Jobs
{
    public enum EExitCodeType
    {
        Info,
        Warning,
        Error
    }
}
