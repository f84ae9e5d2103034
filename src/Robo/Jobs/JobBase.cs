using System;
using System.Linq;

using De.Selveria.ZRobocopy.Xml.Config;
using De.Selveria.ZRobocopy.Xml.State;

using log4net;

namespace De.Selveria.ZRobocopy.Robo.Jobs
{
	public abstract class JobBase: IDisposable
	{
		private XmlRobocopyConfig _config;
		private XmlJobConfig _job;

		/// <summary>
		/// Must be started to run the job (e. g. OnStartup Job :) )
		/// <remarks>Call this methode after constructor. Intialize systemwatchers etc.</remarks>
		/// </summary>
		public abstract void StartJob();
		/// <summary>
		/// Stop the job and clean up resources
		/// </summary>
		public abstract void StopJob();
		/// <summary>
		/// Check if the job needs to run and run it.
		/// </summary>
		/// <param name="force">if set force uploads on one run. NEVER store this force param.</param>
		/// <param name="args">the args and callbacks for the run.</param>
		public abstract RobocopyLogEntry[] OnCheckAndRun( bool force, RunJobArgs args );

		/// <summary>
		/// Get the state for persistence
		/// </summary>
		public abstract XmlJobState GetJobState();
		/// <summary>
		/// Set the state for persistence
		/// </summary>
		/// <param name="state">the state to set.</param>
		/// <remarks>called from ZRoboRoot after the StartJob</remarks>
		public abstract void SetJobState( XmlJobState state );
		
		/// <summary>
		/// Return the job file
		/// </summary>
		public XmlJobConfig JobConfig { get;private set; }
		/// <summary>
		/// Return the job name
		/// </summary>
		public string       Name => JobConfig.Name;

		/// <summary>
		/// Leaves JobConfig null, so Name throws NullReferenceException until JobConfig is
		/// assigned.
		/// </summary>
		protected JobBase()
		{
		}

		/// <inheritdoc/>
		public JobBase( XmlRobocopyConfig config, XmlJobConfig job )
		{
			JobConfig = job;
			_config = config;
			_job    = job;
		}

		/// <inheritdoc/>
		protected virtual void  Dispose(bool disposing)
		{
			// Dispose always calls StopJob, so StopJob must cope with a job that was never started
			// or is already stopped.
			StopJob();
		}

		/// <inheritdoc/>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Execute robocopy job with args.
		/// </summary>
		protected virtual RobocopyLogEntry[] RobocopySync( string[] changedDirs, RunJobArgs runJobArgs )
		{
			// The finally block returns Status to Wait even when the wrapper throws, so the job is
			// ready for the next check.
			Status       = JobStatus.Upload;
				try
				{
					// A new wrapper is built for each call, so no wrapper state carries over
					// between runs.
					var wrapper = new RobocopyWrapper( _config, _job, runJobArgs );
					return  wrapper.SyncChanges( changedDirs );
				}
				finally
				{                                   
					Status       = JobStatus.Wait;
				}
		}

		protected virtual RobocopyLogEntry RobocopyRun( RunJobArgs args )
		{
			// Unlike RobocopySync, a single run always ends in Stopped rather than Wait.
			Status       = JobStatus.Upload;
			try
			{
				var wrapper = new RobocopyWrapper( _config, _job, args );
				return wrapper.RunOnce();
			}
			finally
			{
				Status = JobStatus.Stopped;
			}
		}

		/// <summary>
		/// current status
		/// </summary>
		public JobStatus Status { get; internal set; }

	}
}
