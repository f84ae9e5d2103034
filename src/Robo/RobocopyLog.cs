using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

using De.Selveria.ZRobocopy.Robo.Jobs;
using De.Selveria.ZRobocopy.Xml.RobocopyLog;

using log4net;

namespace De.Selveria.ZRobocopy.Robo
{
	/// <summary>
	/// Execution log: the robocopy runs, newest first, saved in <see cref="GlobalConfig.RobocopyLogFile"/>
	/// </summary>
	public class RobocopyLog
	{
		private static readonly ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

		private readonly object _lock = new object();
		/// <summary>
		/// Newest first; AddAndCommit keeps it at most _maxEntries long.
		/// </summary>
		private readonly List<RobocopyLogEntry> _entries = new List<RobocopyLogEntry>();
		private readonly int _maxEntries;

		/// <summary>
		/// Raised for each entry added
		/// </summary>
		public event Action<RobocopyLogEntry> OnAddNewEntry;

		/// <summary>
		/// The entries, newest first
		/// </summary>
		public IReadOnlyList<RobocopyLogEntry> Entries
		{
			get
			{
				// A copy, so callers can enumerate it while entries are added.
				lock( _lock )
					return _entries.ToArray();
			}
		}

		private RobocopyLog( int maxEntries )
		{
			_maxEntries = maxEntries;
		}

		/// <summary>
		/// Read the saved log, an empty one if there is none
		/// </summary>
		public static RobocopyLog Read( int maxEntries )
		{
			var result = new RobocopyLog( maxEntries );
			var file = GlobalConfig.Default().RobocopyLogFile;
			if( !File.Exists( file ) )
				return result;
			try
			{
				XmlLog xmlLog;
				using( var reader = new StreamReader( file ) )
					xmlLog = (XmlLog) new XmlSerializer( typeof(XmlLog) ).Deserialize( reader );
				// The file is newest first, so Take keeps the newest; an entry without CDATA nodes
				// gets an empty console log.
				result._entries.AddRange( xmlLog.Entries.Take( maxEntries ).Select( e => new RobocopyLogEntry
				{
					JobName = e.JobName,
					RobocopyExitCode = new RobocopyExitCode( (int) e.ExitCode ),
					RunAt = e.RunAt,
					DurationTs = TimeSpan.FromSeconds( e.Duration ),
					ConsoleLog = string.Concat( e.CDataContent?.Select( n => n.Value ) ?? Enumerable.Empty<string>() )
				} ) );
			}
			catch( Exception e )
			{
				// An unreadable file gives an empty log, and the next Write replaces the file.
				log.Error( $"Can't read the log {file}.", e );
			}
			return result;
		}

		/// <summary>
		/// Add the entries, drop the oldest past the maximum, write the log and raise <see cref="OnAddNewEntry"/>
		/// </summary>
		public void AddAndCommit( RobocopyLogEntry[] entries )
		{
			// An empty batch returns before Write, so no file is created.
			if( entries.Length == 0 )
				return;
			lock( _lock )
			{
				// Inserting each at the front reverses the batch: [a, b] is stored as b, a.
				foreach( var entry in entries )
					_entries.Insert( 0, entry );
				// E.g. a maximum of 2 with 3 entries drops index 2, the oldest.
				if( _entries.Count > _maxEntries )
					_entries.RemoveRange( _maxEntries, _entries.Count - _maxEntries );
			}
			Write();
			// Raised after the file is written, in the order of the array.
			foreach( var entry in entries )
				OnAddNewEntry?.Invoke( entry );
		}

		/// <summary>
		/// Write the log file
		/// </summary>
		public void Write()
		{
			var file = GlobalConfig.Default().RobocopyLogFile;
			// The console log goes in a CDATA section, so text such as <&> is kept as is.
			var document = new XmlDocument();
			try
			{
				lock( _lock )
				{
					var xmlLog = new XmlLog();
					xmlLog.Entries.AddRange( _entries.Select( e => new XmlLogEntry
					{
						JobName = e.JobName,
						ExitCode = e.RobocopyExitCode.ExitCode,
						RunAt = e.RunAt,
						Duration = e.DurationTs.TotalSeconds,
						CDataContent = new XmlNode[] { document.CreateCDataSection( e.ConsoleLog ) }
					} ) );
					Directory.CreateDirectory( Path.GetDirectoryName( file ) );
					using var writer = new StreamWriter( file );
					new XmlSerializer( typeof(XmlLog) ).Serialize( writer, xmlLog );
				}
			}
			catch( Exception e )
			{
				log.Error( $"Can't write the log {file}.", e );
			}
		}

		/// <summary>
		/// Remove all entries and write the empty log
		/// </summary>
		public void Clear()
		{
			lock( _lock )
				_entries.Clear();
			Write();
		}
	}
}
