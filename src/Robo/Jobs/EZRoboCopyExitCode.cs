namespace De.Selveria.ZRobocopy.Robo.Jobs
{
    /// <summary>
    /// Codes set by ZRobocopy itself. All are negative, unlike robocopy's own exit codes, which are
    /// 0 or higher.
    /// </summary>
    public enum EZRoboCopyExitCode
    {
        /// <summary>
        /// Target dir not exists.
        /// </summary>
        TargetDirNotExists = -1,

        /// <summary>
        /// Start script (error or ExitCode not null)
        /// </summary>
        StartBeforePrevent = -2,

        /// <summary>
        /// Cancel by application (like close).
        /// </summary>
        Canceled = -3
    }
}
