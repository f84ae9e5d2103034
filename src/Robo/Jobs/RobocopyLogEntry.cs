using System;

namespace De.Selveria.ZRobocopy.Robo.Jobs
{
	/// <summary>
	/// Result of one robocopy run
	/// </summary>
	public class RobocopyLogEntry
	{
		/// <summary>
		/// Name of the job
		/// </summary>
		public string JobName { get; set; }
		/// <summary>
		/// Start of the run
		/// </summary>
		public DateTime RunAt { get; set; }
		/// <summary>
		/// Time the run took
		/// </summary>
		public TimeSpan DurationTs { get; set; }
		/// <summary>
		/// Exit code of robocopy or ZRobocopy
		/// </summary>
		public RobocopyExitCode RobocopyExitCode { get; set; }
		/// <summary>
		/// Output text of the run
		/// </summary>
		public string ConsoleLog { get; set; }
	}
}
