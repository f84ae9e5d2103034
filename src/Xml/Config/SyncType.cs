/*
 * Names the two kinds of job: Sync and OnStartup.
 */
namespace De.Selveria.ZRobocopy.Xml.Config
{
    public enum SyncType
    {
        Sync,
        OnStartup
    }
}
