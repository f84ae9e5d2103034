/*
 * Writes entries to the log file, reads them back, and checks their order, trimming to the
 * maximum, clearing and the handling of a broken file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using De.Selveria.ZRobocopy.Robo;
using De.Selveria.ZRobocopy.Robo.Jobs;

using Xunit;

namespace De.Selveria.ZRobocopy.Tests
{
	public class RobocopyLogTests
	{
		/// <summary>
		/// The console text holds a tab, newlines and the XML characters &lt;&amp;&gt;, so the
		/// check shows they survive the CDATA round trip.
		/// </summary>
		private static RobocopyLogEntry Entry( string jobName, int exitCode ) => new RobocopyLogEntry
		{
			JobName = jobName,
			RunAt = new DateTime( 2026, 1, 2, 3, 4, 5 ),
			DurationTs = TimeSpan.FromSeconds( 7 ),
			RobocopyExitCode = new RobocopyExitCode( exitCode ),
			ConsoleLog = $"New File\t{jobName}.txt\n<&>\n"
		};

		[Fact]
		public void AddedEntriesAreReadBackNewestFirst()
		{
			using var folder = new TestFolder();
			var log = RobocopyLog.Read( 10 );
			var raised = new List<RobocopyLogEntry>();
			log.OnAddNewEntry += raised.Add;

			log.AddAndCommit( new[] { Entry( "first", 1 ), Entry( "second", (int) EZRoboCopyExitCode.TargetDirNotExists ) } );

			// Events fire in the order given, but each entry is inserted at the front, so the
			// read-back list is second, first.
			Assert.Equal( new[] { "first", "second" }, raised.Select( e => e.JobName ) );
			var entries = RobocopyLog.Read( 10 ).Entries;
			Assert.Equal( new[] { "second", "first" }, entries.Select( e => e.JobName ) );
			// The negative TargetDirNotExists code survives as an int and still maps to Error.
			Assert.Equal( EExitCodeType.Error, entries[ 0 ].RobocopyExitCode.ExitCodeType );
			Assert.Equal( "Target dir not exists.", entries[ 0 ].RobocopyExitCode.ExitCodeText );
			Assert.Equal( "New File\tfirst.txt\n<&>\n", entries[ 1 ].ConsoleLog );
			Assert.Equal( new DateTime( 2026, 1, 2, 3, 4, 5 ), entries[ 1 ].RunAt );
			Assert.Equal( TimeSpan.FromSeconds( 7 ), entries[ 1 ].DurationTs );
		}

		[Fact]
		public void OldestEntriesGoPastTheMaximumAndClearEmptiesTheFile()
		{
			using var folder = new TestFolder();
			var log = RobocopyLog.Read( 2 );
			log.AddAndCommit( Array.Empty<RobocopyLogEntry>() );
			// An empty batch returns before Write, so no file is created.
			Assert.False( File.Exists( GlobalConfig.Default().RobocopyLogFile ) );

			log.AddAndCommit( new[] { Entry( "1", 1 ), Entry( "2", 1 ) } );
			log.AddAndCommit( new[] { Entry( "3", 1 ) } );
			// With a maximum of 2 the list goes 2,1, then 3,2,1, and the oldest is dropped,
			// leaving 3,2.
			Assert.Equal( new[] { "3", "2" }, RobocopyLog.Read( 10 ).Entries.Select( e => e.JobName ) );

			log.Clear();
			Assert.Empty( log.Entries );
			Assert.Empty( RobocopyLog.Read( 10 ).Entries );
			Assert.True( File.Exists( GlobalConfig.Default().RobocopyLogFile ) );
		}

		[Fact]
		public void AnUnreadableLogFileGivesAnEmptyLog()
		{
			using var folder = new TestFolder();
			folder.Write( GlobalConfig.Default().RobocopyLogFile, "<XmlLog><Jobs><Job" );

			// The truncated XML makes the deserializer throw; Read catches it and returns an empty
			// log.
			Assert.Empty( RobocopyLog.Read( 10 ).Entries );
		}
	}
}
