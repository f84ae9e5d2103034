/*
 * Runs the wrapper against real folders and robocopy and checks copying, excludes, and the
 * missing-target and start-before cases. It also checks the variables passed to the start-before
 * and start-after scripts, the dirs mirrored by SyncChanges, and how exit codes map to type and
 * text.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using De.Selveria.ZRobocopy.Robo.Jobs;

using Xunit;

namespace De.Selveria.ZRobocopy.Tests
{
	public class RobocopyWrapperTests
	{
		[Fact]
		public void RunCopiesTheSourceAndPassesItsOutputOn()
		{
			using var folder = new TestFolder();
			folder.Write( "source/a.txt" );
			folder.Write( "source/sub/b.txt" );
			var config = folder.Config( "Type=\"OnStartup\"" );
			var lines = new List<string>();

			var entry = new RobocopyWrapper( config, config.Jobs[ 0 ], new RunJobArgs { OnLog = lines.Add } ).RunOnce();

			Assert.True( File.Exists( Path.Combine( folder.Target, "a.txt" ) ) );
			Assert.True( File.Exists( Path.Combine( folder.Target, "sub", "b.txt" ) ) );
			Assert.Equal( "job", entry.JobName );
			// Exit code 1 has only the files-copied bit, so its type is Info.
			Assert.Equal( 1, entry.RobocopyExitCode.ExitCode );
			Assert.Equal( EExitCodeType.Info, entry.RobocopyExitCode.ExitCodeType );
			Assert.Contains( "a.txt", entry.ConsoleLog );
			// Robocopy's output goes both into the entry's console log and, line by line, to
			// OnLog.
			Assert.Contains( lines, l => l.Contains( "b.txt" ) );
		}

		[Fact]
		public void ExcludedDirsAndFilesAreNotCopied()
		{
			using var folder = new TestFolder();
			folder.Write( "source/a.txt" );
			folder.Write( "source/a.tmp" );
			folder.Write( "source/skip/b.txt" );
			// on Windows an excluded dir such as c:\data\skip\ may end with a backslash; here it is part of the dir's name
			folder.Write( "source/skip2\\/c.txt" );
			// Quote doubles the trailing backslash of skip2\, so robocopy gets the name whole
			// instead of an escaped closing quote.
			var config = folder.Config( "Type=\"OnStartup\"", "<RobocopyExcludes><Dir>skip</Dir><Dir>skip2\\</Dir><File>*.tmp</File></RobocopyExcludes>" );

			new RobocopyWrapper( config, config.Jobs[ 0 ], new RunJobArgs() ).RunOnce();

			// skip and skip2\ are excluded as dirs and a.tmp by *.tmp, so only a.txt reaches the
			// target.
			Assert.Equal( new[] { "a.txt" }, Directory.GetFileSystemEntries( folder.Target ).Select( Path.GetFileName ) );
		}

		[Fact]
		public void MissingTargetDirIsNotCreated()
		{
			using var folder = new TestFolder();
			folder.Write( "source/a.txt" );
			Directory.Delete( folder.Target );
			var config = folder.Config( "Type=\"OnStartup\"" );

			var entry = new RobocopyWrapper( config, config.Jobs[ 0 ], new RunJobArgs() ).RunOnce();

			// Execute checks the target before anything else, so robocopy never runs and cannot
			// create it.
			Assert.Equal( (int) EZRoboCopyExitCode.TargetDirNotExists, entry.RobocopyExitCode.ExitCode );
			Assert.False( Directory.Exists( folder.Target ) );
		}

		[Fact]
		public void StartBeforeThatCantStartPreventsTheRun()
		{
			using var folder = new TestFolder();
			folder.Write( "source/a.txt" );
			// The file is written as plain data rather than through Script, so the test expects
			// its start to fail; StartProcess then returns null, which counts as a prevent.
			var notExecutable = folder.Write( "before.sh", "#!/bin/bash\nexit 0\n" );
			var config = folder.Config( "Type=\"OnStartup\"", $"<StartBefore>{notExecutable}</StartBefore>" );

			var entry = new RobocopyWrapper( config, config.Jobs[ 0 ], new RunJobArgs() ).RunOnce();

			Assert.Equal( (int) EZRoboCopyExitCode.StartBeforePrevent, entry.RobocopyExitCode.ExitCode );
			// No robocopy run follows a prevent, so the target stays empty.
			Assert.Empty( Directory.GetFileSystemEntries( folder.Target ) );
		}

		[Fact]
		public void StartBeforeAndStartAfterGetTheJobsVariables()
		{
			using var folder = new TestFolder();
			folder.Write( "source/a.txt" );
			// Each script writes its environment into a file in the target's parent, one
			// NAME=value per line.
			var before = folder.Script( "before.sh", "env > \"$ZROBOCOPY_TARGETDIR/../before.env\"" );
			var after = folder.Script( "after.sh", "env > \"$ZROBOCOPY_TARGETDIR/../after.env\"; echo after ran" );
			var config = folder.Config( "Type=\"OnStartup\"", $"<StartBefore>{before}</StartBefore><StartAfter>{after}</StartAfter>" );

			var entry = new RobocopyWrapper( config, config.Jobs[ 0 ], new RunJobArgs() ).RunOnce();

			Assert.Equal( 1, entry.RobocopyExitCode.ExitCode );
			// The start-after output is captured like robocopy's, so its echo appears in the
			// console log.
			Assert.Contains( "after ran", entry.ConsoleLog );
			var values = new Dictionary<string, string>
			{
				[ "ZROBOCOPY_JOBNAME" ] = "job", [ "ZROBOCOPY_SOURCEDIR" ] = folder.Source,
				[ "ZROBOCOPY_TARGETDIR" ] = folder.Target, [ "ZROBOCOPY_EXITCODE" ] = "1"
			};
			var beforeEnv = File.ReadAllLines( Path.Combine( folder.Root, "before.env" ) );
			var afterEnv = File.ReadAllLines( Path.Combine( folder.Root, "after.env" ) );
			Assert.All( RobocopyWrapper.EnvOnBefore, name => Assert.Contains( $"{name}={values[ name ]}", beforeEnv ) );
			// Only the after script gets ZROBOCOPY_EXITCODE, here 1, robocopy's code for this run.
			Assert.All( RobocopyWrapper.EnvOnAfter, name => Assert.Contains( $"{name}={values[ name ]}", afterEnv ) );
		}

		[Fact]
		public void SyncChangesMirrorsOnlyTheChangedDirsAndTheParentOfADeletedOne()
		{
			using var folder = new TestFolder();
			folder.Write( "source/sub/b.txt" );
			folder.Write( "source/other/o.txt" );
			var config = folder.Config( "Type=\"Sync\"" );
			var wrapper = new RobocopyWrapper( config, config.Jobs[ 0 ], new RunJobArgs() );

			// Only sub is mirrored, so other is not copied yet.
			Assert.Single( wrapper.SyncChanges( new[] { "sub" } ) );
			Assert.True( File.Exists( Path.Combine( folder.Target, "sub", "b.txt" ) ) );
			Assert.False( Directory.Exists( Path.Combine( folder.Target, "other" ) ) );

			Directory.Delete( Path.Combine( folder.Source, "sub" ), true );
			// With sub deleted, NearestSourceDir maps it to its parent "", which Distinct merges
			// with the given "". One run then covers the whole source, removes the target's sub
			// and copies other.
			Assert.Single( wrapper.SyncChanges( new[] { "sub", "" } ) );
			Assert.False( Directory.Exists( Path.Combine( folder.Target, "sub" ) ) );
			Assert.True( File.Exists( Path.Combine( folder.Target, "other", "o.txt" ) ) );
		}

		[Fact]
		public void ExitCodesGiveTheirTypeAndText()
		{
			// Codes 0 to 3 are Info, 4 to 7 Warning and 8 or more Error, while StartBeforePrevent
			// and Canceled are Warning before that range check applies.
			EExitCodeType Type( int code ) => new RobocopyExitCode( code ).ExitCodeType;
			Assert.Equal( EExitCodeType.Info, Type( 0 ) );
			Assert.Equal( EExitCodeType.Info, Type( 3 ) );
			Assert.Equal( EExitCodeType.Warning, Type( 4 ) );
			Assert.Equal( EExitCodeType.Warning, Type( 7 ) );
			Assert.Equal( EExitCodeType.Error, Type( 8 ) );
			Assert.Equal( EExitCodeType.Error, Type( 16 ) );
			Assert.Equal( EExitCodeType.Error, new RobocopyExitCode( EZRoboCopyExitCode.TargetDirNotExists ).ExitCodeType );
			Assert.Equal( EExitCodeType.Warning, new RobocopyExitCode( EZRoboCopyExitCode.StartBeforePrevent ).ExitCodeType );
			Assert.Equal( EExitCodeType.Warning, new RobocopyExitCode( EZRoboCopyExitCode.Canceled ).ExitCodeType );

			// 3 sets bits 0 and 1, so the texts for those two bits are joined with a space.
			Assert.Equal( "Files were copied. Extra files or directories were detected.", new RobocopyExitCode( 3 ).ExitCodeText );
			Assert.Equal( "Target dir not exists.", new RobocopyExitCode( EZRoboCopyExitCode.TargetDirNotExists ).ExitCodeText );
		}
	}
}
