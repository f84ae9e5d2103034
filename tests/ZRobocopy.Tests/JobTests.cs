/*
 * Drives sync and on-startup jobs against real folders and robocopy, with short intervals so the
 * tests can wait them out. Each test builds a job from a config made by the test folder and starts
 * it. It then checks what OnCheckAndRun returns, what lands in the target and the job status.
 */
using System.IO;
using System.Threading;
using System.Xml.Serialization;

using De.Selveria.ZRobocopy.Robo.Jobs;
using De.Selveria.ZRobocopy.Robo.Jobs.Sync;
using De.Selveria.ZRobocopy.Robo.Jobs.Sync.OnStartup;
using De.Selveria.ZRobocopy.Xml.State;

using Xunit;

namespace De.Selveria.ZRobocopy.Tests
{
	public class JobTests
	{
		// 1.2 seconds
		private const string Interval = "SyncIntervalMin=\"0.02\" OnStartupDelayMin=\"0.02\"";

		[Fact]
		public void SyncJobMirrorsAChangeOnceTheIntervalHasPassed()
		{
			using var folder = new TestFolder();
			var config = folder.Config( "Type=\"Sync\" " + Interval );
			using var job = new JobSync( config, config.Jobs[ 0 ] );
			job.StartJob();

			folder.Write( "source/a.txt" );
			// Waits until the watcher has recorded the write; the check still returns nothing, as
			// the interval counts from StartJob.
			TestFolder.WaitFor( () => job.Status == JobStatus.WaitForUpdate );
			Assert.Empty( job.OnCheckAndRun( false, new RunJobArgs() ) );
			Assert.False( File.Exists( Path.Combine( folder.Target, "a.txt" ) ) );

			// Sleeping 1300 ms passes the 1.2-second interval with 100 ms to spare.
			Thread.Sleep( 1300 );
			Assert.NotEmpty( job.OnCheckAndRun( false, new RunJobArgs() ) );
			Assert.True( File.Exists( Path.Combine( folder.Target, "a.txt" ) ) );
			// The run cleared the pending dirs, so the status falls back to Wait.
			Assert.Equal( JobStatus.Wait, job.Status );
		}

		[Fact]
		public void SyncJobIgnoresChangesThatMatchAPattern()
		{
			using var folder = new TestFolder();
			Directory.CreateDirectory( Path.Combine( folder.Source, "sub" ) );
			var config = folder.Config( "Type=\"Sync\"", "<IgnoreChangeDetection><Pattern>~*.t?p</Pattern></IgnoreChangeDetection>" );
			using var job = new JobSync( config, config.Jobs[ 0 ] );
			job.StartJob();

			folder.Write( "source/sub/~a.tmp" );
			folder.Write( "source/b.txt" );
			TestFolder.WaitFor( () => job.GetJobState().ChangedDirs.Count > 0 );

			// ~a.tmp matches ~*.t?p, so only b.txt is recorded, and its parent is the source
			// itself, "".
			Assert.Equal( new[] { "" }, job.GetJobState().ChangedDirs );
		}

		[Fact]
		public void SyncJobSyncsTheChangesSavedBeforeAStop()
		{
			using var folder = new TestFolder();
			Directory.CreateDirectory( Path.Combine( folder.Source, "sub" ) );
			var config = folder.Config( "Type=\"Sync\" " + Interval );
			var first = new JobSync( config, config.Jobs[ 0 ] );
			first.StartJob();
			folder.Write( "source/sub/b.txt" );
			TestFolder.WaitFor( () => first.Status == JobStatus.WaitForUpdate );
			// The state is taken before StopJob and passed through the XML serializer, as it would
			// be saved between runs.
			var states = new XmlJobStates { SyncStates = { first.GetJobState() } };
			first.StopJob();
			first.Dispose();

			var serializer = new XmlSerializer( typeof(XmlJobStates) );
			var file = Path.Combine( folder.Root, "state.xml" );
			using( var writer = new StreamWriter( file ) )
				serializer.Serialize( writer, states );
			using var job = new JobSync( config, config.Jobs[ 0 ] );
			job.StartJob();
			using( var reader = new StreamReader( file ) )
				job.SetJobState( ( (XmlJobStates) serializer.Deserialize( reader ) ).SyncStates[ 0 ] );
			// SetJobState restores the pending sub dir, so the new job waits for an update though
			// its own watcher saw nothing.
			Assert.Equal( JobStatus.WaitForUpdate, job.Status );

			Thread.Sleep( 1300 );
			// One pending dir gives one run.
			Assert.Single( job.OnCheckAndRun( false, new RunJobArgs() ) );
			Assert.True( File.Exists( Path.Combine( folder.Target, "sub", "b.txt" ) ) );
		}

		[Fact]
		public void ForcedSyncJobWithNothingPendingMirrorsTheWholeSource()
		{
			using var folder = new TestFolder();
			// The file exists before StartJob, so the watcher never records it.
			folder.Write( "source/sub/b.txt" );
			var config = folder.Config( "Type=\"Sync\"" );
			using var job = new JobSync( config, config.Jobs[ 0 ] );
			job.StartJob();

			Assert.Empty( job.OnCheckAndRun( false, new RunJobArgs() ) );
			// Forced with nothing pending, the whole source is mirrored in one run.
			Assert.Single( job.OnCheckAndRun( true, new RunJobArgs() ) );
			Assert.True( File.Exists( Path.Combine( folder.Target, "sub", "b.txt" ) ) );
		}

		[Fact]
		public void SyncJobWithoutSourceDirIsInError()
		{
			using var folder = new TestFolder();
			Directory.Delete( folder.Source );
			var config = folder.Config( "Type=\"Sync\"" );
			using var job = new JobSync( config, config.Jobs[ 0 ] );

			job.StartJob();

			Assert.Equal( JobStatus.Error, job.Status );
		}

		[Fact]
		public void OnStartupJobRunsOnceAfterItsDelayOrWhenForced()
		{
			using var folder = new TestFolder();
			folder.Write( "source/a.txt" );
			var config = folder.Config( "Type=\"OnStartup\" " + Interval );
			using var job = new JobOnStartup( config, config.Jobs[ 0 ] );
			job.StartJob();

			Assert.Empty( job.OnCheckAndRun( false, new RunJobArgs() ) );
			Assert.False( File.Exists( Path.Combine( folder.Target, "a.txt" ) ) );

			Thread.Sleep( 1300 );
			Assert.Single( job.OnCheckAndRun( false, new RunJobArgs() ) );
			Assert.True( File.Exists( Path.Combine( folder.Target, "a.txt" ) ) );
			// The test expects the status Stopped once the single run is done; an unforced check
			// then returns nothing, while a forced one runs again.
			Assert.Equal( JobStatus.Stopped, job.Status );
			Assert.Empty( job.OnCheckAndRun( false, new RunJobArgs() ) );

			Assert.Single( job.OnCheckAndRun( true, new RunJobArgs() ) );
		}
	}
}
