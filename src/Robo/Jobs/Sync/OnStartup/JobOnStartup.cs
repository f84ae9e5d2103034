using System;

using De.Selveria.ZRobocopy.Xml.Config;
using De.Selveria.ZRobocopy.Xml.State;

namespace De.Selveria.ZRobocopy.Robo.Jobs.Sync.OnStartup
{
	/// <summary>
	/// Runs once, the delay after ZRobocopy starts this job.
	/// </summary>
	public class JobOnStartup : JobBase
	{
		private DateTime _startedAt;
		private bool _hasRun;

		/// <inheritdoc/>
		public JobOnStartup( XmlRobocopyConfig config, XmlJobConfig job ) : base( config, job )
		{
		}

		/// <inheritdoc/>
		public override void StartJob()
		{
			_startedAt = DateTime.Now;
			_hasRun    = false;
			Status     = JobStatus.Wait;
		}

		/// <inheritdoc/>
		public override void StopJob()
		{
			Status = JobStatus.Stopped;
		}

		/// <inheritdoc/>
		public override RobocopyLogEntry[] OnCheckAndRun( bool force, RunJobArgs args )
		{
			// Without force the job runs once, when the delay since StartJob has passed; 5 min
			// gives 300000 ms.
			var due = !_hasRun && DateTime.Now - _startedAt >= TimeSpan.FromMilliseconds( JobConfig.OnStartupDelayMillis );
			if( !force && !due )
				return Array.Empty<RobocopyLogEntry>();
			// Set by forced runs too, so a run forced before the delay also takes the place of the
			// delayed one.
			_hasRun = true;
			return new[] { RobocopyRun( args ) };
		}

		/// <inheritdoc/>
		public override XmlJobState GetJobState()
		{
			return new XmlJobState { JobName = Name };
		}

		/// <inheritdoc/>
		public override void SetJobState( XmlJobState state )
		{
			// nothing to restore: the job runs once after each start
		}
	}
}
