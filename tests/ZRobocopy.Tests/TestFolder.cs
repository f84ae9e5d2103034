using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

using De.Selveria.ZRobocopy.Xml.Config;

using Xunit;

// the tests set the process-wide current directory and PATH
[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace De.Selveria.ZRobocopy.Tests
{
	/// <summary>
	/// A folder of its own for a test, with source and target dirs, and stubs/ first on PATH
	/// </summary>
	public sealed class TestFolder : IDisposable
	{
		public string Root { get; } = Path.Combine( Path.GetTempPath(), "zrobocopy-test-" + Guid.NewGuid() );
		public string Source => Path.Combine( Root, "source" );
		public string Target => Path.Combine( Root, "target" );

		static TestFolder()
		{
			var dir = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up from the test binaries until a dir holding stubs/robocopy is found.
			while( !File.Exists( Path.Combine( dir, "stubs", "robocopy" ) ) )
				dir = Path.GetDirectoryName( dir.TrimEnd( Path.DirectorySeparatorChar ) );
			// Prepending puts the stub robocopy ahead of any real one on PATH. A static
			// constructor runs once per process, so the entry is added only once.
			Environment.SetEnvironmentVariable( "PATH", Path.Combine( dir, "stubs" ) + Path.PathSeparator + Environment.GetEnvironmentVariable( "PATH" ) );
		}

		public TestFolder()
		{
			Directory.CreateDirectory( Source );
			Directory.CreateDirectory( Target );
			Environment.CurrentDirectory = Root;
		}

		/// <summary>
		/// Write a file below the root, creating its dir
		/// </summary>
		public string Write( string path, string text = "content" )
		{
			path = Path.Combine( Root, path );
			Directory.CreateDirectory( Path.GetDirectoryName( path ) );
			File.WriteAllText( path, text );
			return path;
		}

		/// <summary>
		/// Write an executable shell script below the root
		/// </summary>
		public string Script( string name, string body )
		{
			var path = Write( name, "#!/bin/bash\n" + body + "\n" );
			// The script runs only with the execute bit set; waiting makes sure chmod has finished
			// before the path is returned.
			using var chmod = Process.Start( new ProcessStartInfo( "chmod", $"+x \"{path}\"" ) { UseShellExecute = false } );
			chmod.WaitForExit();
			return path;
		}

		/// <summary>
		/// Read a config file with the job's XML as ZRobocopyRoot.Start does; {source} and {target} stand for the dirs
		/// </summary>
		public XmlRobocopyConfig Config( string jobAttributes, string jobElements = "" )
		{
			var file = Write( "config.xml",
				"<ZRobocopyConfig xmlns=\"http://www.w3schools.com\"><Jobs>" +
				$"<Job Name=\"job\" {jobAttributes}><SourceDir>{Source}</SourceDir><TargetDir>{Target}</TargetDir>{jobElements}</Job>" +
				"</Jobs></ZRobocopyConfig>" );
			using var reader = new StreamReader( file );
			using var xmlReader = XmlReader.Create( reader );
			return (XmlRobocopyConfig) new XmlSerializer( typeof(XmlRobocopyConfig) ).Deserialize( xmlReader );
		}

		/// <summary>
		/// Wait until the condition holds, at most a few seconds
		/// </summary>
		public static void WaitFor( Func<bool> condition )
		{
			// At most 100 polls of 50 ms, about 5 seconds; the final Assert fails the test on
			// timeout.
			for( var i = 0; i < 100 && !condition(); i++ )
				Thread.Sleep( 50 );
			Assert.True( condition() );
		}

		public void Dispose()
		{
			// Leaves Root before deleting it, so Root is no longer the process's current
			// directory.
			Environment.CurrentDirectory = Path.GetTempPath();
			Directory.Delete( Root, true );
		}
	}
}
