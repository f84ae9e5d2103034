/*
 * Tells whether a script runs before or after the Robocopy run.
 */
namespace De.Selveria.ZRobocopy.Robo.Jobs
{
    public enum EScriptType
    {
        StartBefore,
        StartAfter
    }
}
