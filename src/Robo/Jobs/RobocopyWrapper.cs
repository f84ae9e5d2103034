using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

using De.Selveria.ZRobocopy.Xml.Config;

using log4net;

namespace De.Selveria.ZRobocopy.Robo.Jobs
{
	/// <summary>
	/// Runs robocopy for a job, with its start-before and start-after programs
	/// </summary>
	public class RobocopyWrapper
	{
		private static readonly ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

		private const string EnvJobName   = "ZROBOCOPY_JOBNAME";
		private const string EnvSourceDir = "ZROBOCOPY_SOURCEDIR";
		private const string EnvTargetDir = "ZROBOCOPY_TARGETDIR";
		private const string EnvExitCode  = "ZROBOCOPY_EXITCODE";

		/// <summary>
		/// Exit code of the start-before program that prevents the run
		/// </summary>
		public const int StartBeforePreventCode = 202011;

		/// <summary>
		/// Environment variables of the start-before program
		/// </summary>
		public static IReadOnlyList<string> EnvOnBefore { get; } = new[] { EnvJobName, EnvSourceDir, EnvTargetDir };

		/// <summary>
		/// Environment variables of the start-after program
		/// </summary>
		public static IReadOnlyList<string> EnvOnAfter { get; } = new[] { EnvJobName, EnvSourceDir, EnvTargetDir, EnvExitCode };

		private readonly XmlRobocopyConfig _config;
		private readonly XmlJobConfig _job;
		private readonly RunJobArgs _args;

		/// <inheritdoc/>
		public RobocopyWrapper( XmlRobocopyConfig config, XmlJobConfig job, RunJobArgs args )
		{
			_config = config;
			_job    = job;
			_args   = args;
		}

		/// <summary>
		/// One run from the job's source to its target
		/// </summary>
		public RobocopyLogEntry RunOnce()
		{
			return Run( _job.SourceDir, _job.TargetDir );
		}

		/// <summary>
		/// One run for each changed dir (relative to the source, "" for the source itself)
		/// </summary>
		public RobocopyLogEntry[] SyncChanges( string[] changedDirs )
		{
			// Changed dirs are mapped to their nearest existing dir before Distinct, so deleted
			// "a\b" and "a\c" give one run for "a". "" runs the whole source to the target.
			return changedDirs.Select( NearestSourceDir ).Distinct()
				.Select( dir => Run( Path.Combine( _job.SourceDir, dir ), Path.Combine( _job.TargetDir, dir ) ) ).ToArray();
		}

		/// <summary>
		/// A dir deleted meanwhile is mirrored through its nearest existing parent
		/// </summary>
		private string NearestSourceDir( string dir )
		{
			// Path.GetDirectoryName("a") is "", which ends the loop at the source root.
			while( dir.Length > 0 && !Directory.Exists( Path.Combine( _job.SourceDir, dir ) ) )
				dir = Path.GetDirectoryName( dir );
			return dir;
		}

		private RobocopyLogEntry Run( string sourceDir, string targetDir )
		{
			var entry = new RobocopyLogEntry { JobName = _job.Name, RunAt = DateTime.Now };
			var watch = Stopwatch.StartNew();
			var console = new StringBuilder();
			entry.RobocopyExitCode = Execute( sourceDir, targetDir, console );
			entry.ConsoleLog = console.ToString();
			entry.DurationTs = watch.Elapsed;
			return entry;
		}

		private RobocopyExitCode Execute( string sourceDir, string targetDir, StringBuilder console )
		{
			// Only the job's root target is checked; the target subdir of a per-dir run may not
			// exist yet.
			if( !Directory.Exists( _job.TargetDir ) )
			{
				Output( console, $"Target dir {_job.TargetDir} not exists." );
				log.Warn( $"Job {_job.Name}: target dir {_job.TargetDir} not exists." );
				return new RobocopyExitCode( EZRoboCopyExitCode.TargetDirNotExists );
			}

			var env = new Dictionary<string, string>
			{
				[ EnvJobName ] = _job.Name, [ EnvSourceDir ] = _job.SourceDir, [ EnvTargetDir ] = _job.TargetDir
			};
			if( !string.IsNullOrEmpty( _job.StartBefore ) )
			{
				var before = StartProcess( _job.StartBefore, "", env, console );
				// A start-before program that can't be started also prevents the run, just like
				// one that returns StartBeforePreventCode.
				if( before == null || before == StartBeforePreventCode )
					return new RobocopyExitCode( EZRoboCopyExitCode.StartBeforePrevent );
			}

			// Job params follow the global params. /XD and /XF are added only when their lists are
			// non-empty.
			var arguments = new StringBuilder( $"{Quote( sourceDir )} {Quote( targetDir )} {_config.RobocopyStdParams} {_job.RobocopyParams}" );
			if( _job.RobocopyExcludeDirs.Count > 0 )
				arguments.Append( " /XD" ).Append( string.Concat( _job.RobocopyExcludeDirs.Select( d => " " + Quote( d.Dir ) ) ) );
			if( _job.RobocopyExcludeFiles.Count > 0 )
				arguments.Append( " /XF" ).Append( string.Concat( _job.RobocopyExcludeFiles.Select( f => " " + Quote( f.File ) ) ) );
			// robocopy not started: its fatal error
			var exitCode = StartProcess( "robocopy", arguments.ToString(), new Dictionary<string, string>(), console ) ?? 16;

			if( !string.IsNullOrEmpty( _job.StartAfter ) )
			{
				// Only the after program sees ZROBOCOPY_EXITCODE: robocopy's code, or 16 if
				// robocopy did not start.
				env[ EnvExitCode ] = exitCode.ToString();
				StartProcess( _job.StartAfter, "", env, console );
			}
			return new RobocopyExitCode( exitCode );
		}

		/// <summary>
		/// Quote an argument; backslashes before the closing quote are doubled, else they escape it (as in an excluded dir c:\data\skip\)
		/// </summary>
		private static string Quote( string argument )
		{
			// Only the trailing run of backslashes is doubled, so c:\a\\ becomes "c:\a\\\\" and
			// inner ones stay single.
			return "\"" + Regex.Replace( argument, @"\\+$", m => m.Value + m.Value ) + "\"";
		}

		/// <summary>
		/// Start the program, pass its output on and wait for it; null if it can't be started
		/// </summary>
		private int? StartProcess( string fileName, string arguments, Dictionary<string, string> env, StringBuilder console )
		{
			try
			{
				var info = new ProcessStartInfo( fileName, arguments )
				{
					UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true
				};
				// These are added to the environment inherited from this process.
				foreach( var variable in env )
					info.EnvironmentVariables[ variable.Key ] = variable.Value;

				using var process = new Process { StartInfo = info };
				process.OutputDataReceived += ( s, e ) => Output( console, e.Data );
				process.ErrorDataReceived  += ( s, e ) => Output( console, e.Data );
				process.Start();
				// Both streams are read asynchronously, so neither pipe fills up and blocks the
				// child.
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				// WaitForExit without a timeout also waits for the async readers to reach end of
				// stream, so console is complete on return.
				process.WaitForExit();
				return process.ExitCode;
			}
			catch( Exception e )
			{
				log.Error( $"Job {_job.Name}: can't start {fileName}.", e );
				Output( console, $"Can't start {fileName}: {e.Message}" );
				return null;
			}
		}

		private void Output( StringBuilder console, string line )
		{
			// A null line marks the end of a stream.
			if( line == null )
				return;
			// The output and error handlers can run on different threads at once.
			lock( console )
				console.AppendLine( line );
			// Called outside the lock, on the reader threads.
			_args?.OnLog?.Invoke( line );
		}
	}
}
