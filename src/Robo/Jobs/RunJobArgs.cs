using System;

namespace De.Selveria.ZRobocopy.Robo.Jobs
{
	/// <summary>
	/// The args and callbacks for the run
	/// </summary>
	public class RunJobArgs
	{
		/// <summary>
		/// Name of the job to run
		/// </summary>
		public string JobName { get; set; }
		/// <summary>
		/// Receives each output line of the run (may be null)
		/// </summary>
		public Action<string> OnLog { get; set; }
	}
}
