/*
 * Mirrors a source dir to its target when a file watcher has seen changes, at most once per sync
 * interval. Watcher events add the parent dir of each changed path to a set guarded by one lock.
 * OnCheckAndRun takes and clears that set when due and passes the dirs to the run, and GetJobState
 * and SetJobState save and restore it. StartJob must come first, as it builds the ignore patterns
 * and the watcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

using De.Selveria.ZRobocopy.Xml.Config;
using De.Selveria.ZRobocopy.Xml.State;

using log4net;

namespace De.Selveria.ZRobocopy.Robo.Jobs.Sync
{
	/// <summary>
	/// Run this job every x minutes, when change is detected.
	/// </summary>
	public class JobSync : JobBase
	{
		private static readonly ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

		private readonly object _lock = new object();
		/// <summary>
		/// Dirs with changes, relative to the source dir
		/// </summary>
		private readonly HashSet<string> _changedDirs = new HashSet<string>();
		private FileSystemWatcher _watcher;
		private Regex[] _ignorePatterns = Array.Empty<Regex>();
		private DateTime _lastRun;

		/// <inheritdoc/>
		public JobSync( XmlRobocopyConfig config, XmlJobConfig job ) : base( config, job )
		{
		}

		/// <inheritdoc/>
		public override void StartJob()
		{
			// Counting from here, the first run waits a full interval after the start.
			_lastRun = DateTime.Now;
			// Each wildcard becomes an anchored, case-insensitive regex, so ~*.t?p turns into
			// ^~.*\.t.p$ and matches ~a.tmp.
			_ignorePatterns = JobConfig.IgnoreChangeDetection
				.Select( p => new Regex( "^" + Regex.Escape( p.Pattern ).Replace( @"\*", ".*" ).Replace( @"\?", "." ) + "$", RegexOptions.IgnoreCase ) )
				.ToArray();
			if( !Directory.Exists( JobConfig.SourceDir ) )
			{
				log.Error( $"Job {Name}: source dir {JobConfig.SourceDir} not exists." );
				Status = JobStatus.Error;
				return;
			}

			_watcher = new FileSystemWatcher( JobConfig.SourceDir ) { IncludeSubdirectories = true };
			_watcher.Created += ( s, e ) => Record( e.Name );
			// a dir changes with its content, which records itself
			_watcher.Changed += ( s, e ) =>
			{
				if( !Directory.Exists( e.FullPath ) )
					Record( e.Name );
			};
			_watcher.Deleted += ( s, e ) => Record( e.Name );
			_watcher.Renamed += ( s, e ) =>
			{
				// Both parents are recorded, so a move between dirs mirrors both.
				Record( e.OldName );
				Record( e.Name );
			};
			_watcher.EnableRaisingEvents = true;
			UpdateStatus();
		}

		/// <summary>
		/// Record the dir that holds the changed file or dir (path relative to the source dir)
		/// </summary>
		private void Record( string name )
		{
			// Patterns match only the last segment of the path, while the parent dir is what gets
			// recorded, so sub/b.txt gives sub and b.txt gives "".
			if( _ignorePatterns.Any( p => p.IsMatch( Path.GetFileName( name ) ) ) )
				return;
			lock( _lock )
				_changedDirs.Add( Path.GetDirectoryName( name ) ?? "" );
			UpdateStatus();
		}

		private void UpdateStatus()
		{
			lock( _lock )
			{
				// without watcher (no source dir, stopped) the status stays
				if( Status != JobStatus.Upload && _watcher != null )
					Status = _changedDirs.Count > 0 ? JobStatus.WaitForUpdate : JobStatus.Wait;
			}
		}

		/// <inheritdoc/>
		public override void StopJob()
		{
			// Setting the watcher to null under the lock makes events that still arrive leave the
			// Stopped status alone.
			_watcher?.Dispose();
			lock( _lock )
			{
				_watcher = null;
				Status = JobStatus.Stopped;
			}
		}

		/// <inheritdoc/>
		public override RobocopyLogEntry[] OnCheckAndRun( bool force, RunJobArgs args )
		{
			string[] dirs;
			lock( _lock )
			{
				// The job is not due without pending dirs or before a full interval has passed;
				// force skips both checks.
				var due = _changedDirs.Count > 0 && DateTime.Now - _lastRun >= TimeSpan.FromMilliseconds( JobConfig.SyncIntervalMillis );
				if( !force && !due )
					return Array.Empty<RobocopyLogEntry>();
				// Forced with nothing pending, "" mirrors the whole source; changes recorded
				// during the run stay in the set for the next one.
				dirs = _changedDirs.Count > 0 ? _changedDirs.ToArray() : new[] { "" };
				_changedDirs.Clear();
			}

			var entries = RobocopySync( dirs, args );
			_lastRun = DateTime.Now;
			UpdateStatus();
			return entries;
		}

		/// <inheritdoc/>
		public override XmlJobState GetJobState()
		{
			lock( _lock )
				return new XmlJobState { JobName = Name, ChangedDirs = _changedDirs.ToList() };
		}

		/// <inheritdoc/>
		public override void SetJobState( XmlJobState state )
		{
			lock( _lock )
				_changedDirs.UnionWith( state.ChangedDirs );
			UpdateStatus();
		}
	}
}
