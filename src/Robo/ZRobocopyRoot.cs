/*
 * Owns the jobs built from the XML configuration and drives them from a one-second timer. Start
 * loads the configuration, reads the run log, creates and starts a job for each entry of a known
 * type, and restores persisted job state before enabling the timer. Each tick calls every job's
 * check-and-run in order and commits the log entries. RunJob does the same with force for one
 * named job. Stop halts the timer, writes the log, saves state if the service was running, and
 * stops and disposes each job.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Timers;
using System.Xml;
using System.Xml.Serialization;

using De.Selveria.ZRobocopy.Robo.Jobs;
using De.Selveria.ZRobocopy.Robo.Jobs.Sync;
using De.Selveria.ZRobocopy.Robo.Jobs.Sync.OnStartup;
using De.Selveria.ZRobocopy.Robo.Util;
using De.Selveria.ZRobocopy.Xml.Config;
using De.Selveria.ZRobocopy.Xml.State;

using log4net;

using MessageBox = System.Windows.MessageBox;

namespace De.Selveria.ZRobocopy.Robo
{
	/// <summary>
	/// Robocopy service implementation
	/// </summary>
	public class ZRobocopyRoot : IDisposable
	{
		private static readonly ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

		/// <summary>
		/// Config
		/// </summary>
		public XmlRobocopyConfig Config { get; private set; }
		/// <summary>
		/// Robolog and history
		/// </summary>
		public RobocopyLog RoboLog { get; private set; }
		/// <summary>
		/// Version and updateinfo
		/// </summary>
		public ZRoboVersion ZRoboVersion { get; }

		/// <summary>
		/// UploadAll sets this flag and the next tick passes it to every job, then clears it in its
		/// finally, so one request forces exactly one pass.
		/// </summary>
		private bool _forceUpload;

		private readonly List<JobBase> _jobItems;

		/// <summary>
		/// All jobs.
		/// </summary>
		public IReadOnlyList<JobBase> Jobs => _jobItems.AsReadOnly();

		/// <summary>
		/// Path of configuration file
		/// </summary>
		public string ConfigurationFile { get; private set; }

		/// <summary>
		/// Starts true so timer ticks do nothing until Start succeeds; Stop sets it again.
		/// </summary>
		private bool _isStopped = true;

		private readonly System.Timers.Timer _checkAndRunTimer;

		/// <inheritdoc/>
		public ZRobocopyRoot()
		{
			_jobItems        = new List<JobBase>();
			// System.Timers.Timer raises Elapsed on a thread-pool thread, so job checks run off
			// the UI thread.
			_checkAndRunTimer = new System.Timers.Timer( 1000.0 );
			_checkAndRunTimer.Elapsed += OnCheckAndRunElapsed;
			ZRoboVersion = new ZRoboVersion();
		}

		public string[] CurrentUploadingJobs()
		{
			var uploadingJobs = _jobItems.FindAll( j => j.Status == JobStatus.Upload );
			return uploadingJobs.Select( j => j.Name ).ToArray();
		}

		private void SaveState()
		{
			var jobStates = new XmlJobStates();
			foreach( var zRoboJob in _jobItems )
			{
				jobStates.SyncStates.Add( zRoboJob.GetJobState() );
			}

			if( !Directory.Exists( GlobalConfig.Default().StateDir ) )
				Directory.CreateDirectory( GlobalConfig.Default().StateDir );

			var serializer = new XmlSerializer( typeof(XmlJobStates) );
			// StreamWriter truncates any existing file, so the saved file holds only the states of
			// the current jobs.
			using var writer = new StreamWriter( GlobalConfig.Default().StateFile );
			var       settings = new XmlWriterSettings { Indent = true };
			using var xmlWriter = XmlWriter.Create( writer, settings );
			serializer.Serialize( xmlWriter, jobStates );
		}

		private void LoadState()
		{
			try
			{
				// A missing file is the first-run case and leaves every job in its initial state.
				if( !File.Exists( GlobalConfig.Default().StateFile ) )
					return;

				var serializer = new XmlSerializer( typeof(XmlJobStates) );

				XmlJobStates states;
				using( var reader = new StreamReader( GlobalConfig.Default().StateFile ) )
				using( var xmlReader = XmlReader.Create( reader ) )
				{
					states = (XmlJobStates) serializer.Deserialize( xmlReader );
					reader.Close();
				}

				if( states != null )
				{
					// States are matched to jobs by name. A state whose job is no longer
					// configured is dropped, and if two jobs share a name only the first one
					// receives the state.
					foreach( var jobState in states.SyncStates )
					{
						var job = _jobItems.FirstOrDefault( j => j.Name == jobState.JobName );
						job?.SetJobState( jobState );
					}
				}
			}
			catch( Exception e )
			{
				log.Error( "Error loading state.", e );
			}
		}

		private void OnCheckAndRunElapsed( object sender, ElapsedEventArgs e )
		{
			// A tick already queued when Stop ran only stops the timer again and returns.
			if( _isStopped )
			{
				_checkAndRunTimer.Stop();
				return;
			}
			// Pausing the timer for the whole pass keeps a slow job from overlapping the next
			// one-second tick. The finally restarts it only if the service is still running.
			_checkAndRunTimer.Stop();

			try
			{
				foreach( var job in _jobItems )
				{
					// This is checked between jobs, so Stop takes effect after the current job
					// rather than after the whole pass.
					if( _isStopped )
						break;
					var arg = new RunJobArgs() { JobName = job.Name, }; 
					
					var results = job.OnCheckAndRun( _forceUpload, arg );
					RoboLog.AddAndCommit( results );
				}
			}
			finally
			{
				_forceUpload = false;
				if( !_isStopped )
					_checkAndRunTimer.Start();
			}
		}

		/// <inheritdoc/>
		protected virtual void Dispose( bool disposing )
		{
			Stop();
			_checkAndRunTimer.Dispose();
		}

		/// <inheritdoc/>
		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Get the Job
		/// </summary>
		public JobBase GetJob( string jobName )
		{
			return _jobItems.FirstOrDefault( job => job.Name == jobName );
		}

		/// <summary>
		/// Run a job with args
		/// </summary>
		public RobocopyLogEntry[] RunJob( RunJobArgs args )
		{
			if( args == null )
			{
				log.Error( "No RunjobArgs" );
				return Array.Empty<RobocopyLogEntry>();
			}
			// Pausing keeps new ticks from starting during this manual run. The finally restarts
			// the timer even when the service is stopped, but the next tick then sees _isStopped
			// and stops it again.
			_checkAndRunTimer.Stop();
			try
			{
				var job = _jobItems.FirstOrDefault( j => j.Name == args.JobName );
				if( job == null )
				{
					args.OnLog?.Invoke( $"Job {args.JobName} not found." );
					log.Error( $"Job {args.JobName} not found." );
					return Array.Empty<RobocopyLogEntry>();
				}
				
				if( job.Status == JobStatus.Upload )
				{
					args.OnLog?.Invoke( $"Job {args.JobName} is uploading currently." );
					log.Error( $"Job {args.JobName} is uploading currently." );
					return Array.Empty<RobocopyLogEntry>();
				}

				try
				{
					// force is passed as true so the job uploads on this run. A null result is
					// returned to the caller without being logged.
					var results = job.OnCheckAndRun( true, args );
					if( results != null )
						RoboLog.AddAndCommit( results );
					return results;
				}
				catch( Exception e )
				{
					log.Error( $"Job {args.JobName} Exception",e );
					return Array.Empty<RobocopyLogEntry>();
				}
			}
			finally
			{
				_checkAndRunTimer.Start();
			}

		}

		public void UploadAll()
		{
			_forceUpload = true;
		}

		/// <summary>
		/// Start with configfile
		/// </summary>
		public void Start( string configFile )
		{
			try
			{
				ConfigurationFile = configFile;
				var serializer = new XmlSerializer( typeof(XmlRobocopyConfig) );
				if( ConfigurationFile == null )
					ConfigurationFile = GlobalConfig.Default().ConfigFile;
				log.Info( $"ZRobocopy startup with configuration {ConfigurationFile}." );
				if( !File.Exists( ConfigurationFile ) )
				{
					// A missing file yields a default configuration with no jobs, so the service
					// runs idle.
					Config = new XmlRobocopyConfig();
				}
				else
				{
					using( var reader = new StreamReader( ConfigurationFile ) )
					using( var xmlReader = XmlReader.Create( reader ) )
					{
						Config = (XmlRobocopyConfig) serializer.Deserialize( xmlReader );
						reader.Close();
					}
				}

				RoboLog = RobocopyLog.Read( Config.MaxLogEntries );

				_jobItems.Clear();

				foreach( var job in Config.Jobs )
				{
					switch( job.Type )
					{
						case SyncType.Sync:
						{
							var sync = new JobSync( Config, job );
							_jobItems.Add( sync );
							sync.StartJob();
						}
							break;
						case SyncType.OnStartup:
						{
							var onStartup = new JobOnStartup( Config, job );
							_jobItems.Add( onStartup );
							onStartup.StartJob();
						}
							break;
					}

				}

				// State is loaded only after all jobs exist, because it is matched to them by name
				// and SetJobState is meant to follow StartJob.
				LoadState();
			}
			catch( Exception e )
			{
				// Any startup failure is shown, logged and rethrown wrapped. _isStopped stays
				// true, so the timer never starts.
				MessageBox.Show( "Error on startup!\n see logfile for more info.", "ZRobocopy" );
				log.Error( "Error on startup", e );
				throw new ZRobocopyException( "Startup error", e );
			}

			_isStopped = false;
			_checkAndRunTimer.Start();
		}

		/// <summary>
		/// Stop
		/// </summary>
		public void Stop()
		{
			log.Info( $"ZRobocopy shutdown." );
			// only a started run has its state loaded: else saving would overwrite it
			var wasRunning = !_isStopped;
			_isStopped = true;
			_checkAndRunTimer.Stop();
			RoboLog?.Write();
			if( wasRunning )
				SaveState();
			foreach( var job in _jobItems )
			{
				job.StopJob();
				job.Dispose();
			}
		}

		/// <summary>
		/// Query the current status.
		/// </summary>
		public JobBase[] QueryCurrentStatus()
		{
			// Returns the first non-empty group in this order: uploading jobs, then jobs waiting
			// for an update, then waiting jobs. Jobs in any other status are never returned, and
			// the result is empty if no job is in one of these three states.
			var jobs = _jobItems.FindAll( j => j.Status == JobStatus.Upload ).ToArray();
			if( jobs .Length > 0)
				return jobs;

			jobs = _jobItems.FindAll( j => j.Status == JobStatus.WaitForUpdate ).ToArray();
			if( jobs .Length > 0)
				return jobs;

			return _jobItems.FindAll( j => j.Status == JobStatus.Wait ).ToArray();
		}
	}
}
