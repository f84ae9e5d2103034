using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using MahApps.Metro.Controls;

namespace De.Selveria.ZRobocopy.Xml.Config
{
	
	/// <summary>
	/// One job of the config; Name is how saved state and RunJob find the job.
	/// </summary>
	[System.Serializable]
	public class XmlJobConfig
	{
		private string _sourceDir;
		private string _targetDir;

		/// <summary>
		/// The unique name of the job
		/// </summary>
		[XmlAttribute]
		public string Name { get; set; }
		/// <summary>
		/// Type of syncronization
		/// </summary>
		[XmlAttribute]
		public SyncType Type { get; set; }
		/// <summary>
		/// Delay in min for sync on start
		/// </summary>
		[XmlAttribute]
		public float OnStartupDelayMin { get; set; } = 5f;
		/// <summary>
		/// 5 min gives 300000 ms, 0.02 min gives 1200 ms; the cast drops fractions of a
		/// millisecond.
		/// </summary>
		public long   OnStartupDelayMillis => (long) ( OnStartupDelayMin * 60d * 1000d );
		/// <summary>
		/// Interval for sync in min for Sync job
		/// </summary>
		[XmlAttribute]
		public float SyncIntervalMin { get; set; } = 10f;
		/// <summary>
		/// The default of 10 min gives 600000 ms.
		/// </summary>
		public long SyncIntervalMillis => (long) ( SyncIntervalMin * 60d * 1000d );
		/// <summary>
		/// Souce of sync
		/// </summary>
		[XmlElement]
		public string SourceDir
		{
			get => _sourceDir;
			set
			{
				// Trailing backslashes are removed: c:\data\ becomes c:\data, and c:\ becomes c:.
				// Null is kept.
				if( value != null )
					_sourceDir = value.TrimEnd('\\');
				else
					_sourceDir = value;
			}
		}
		/// <summary>
		/// Target to sync to
		/// </summary>
		[XmlElement]
		public string TargetDir
		{
			get => _targetDir;
			set
			{
				// Same trimming as SourceDir.
				if( value != null )
					_targetDir = value.TrimEnd('\\');
				else
					_targetDir = value;
			}
		}
		/// <summary>
		/// robocopy params
		/// </summary>
		[XmlElement]
		public string RobocopyParams { get; set; } = "/MIR";
		/// <summary>
		/// Excludes for this job
		/// </summary>
		[XmlArray( "RobocopyExcludes" )]
		[XmlArrayItem( "Dir", Type = typeof( XmlJobDirectory ) )]
		[XmlArrayItem( "File", Type = typeof( XmlJobFile ) )]
		public List<object> RobocopyExcludes { get; set; } = new List<object>();

		/// <summary>
		/// Exclude dirs
		/// </summary>
		[XmlIgnore] 
		public IReadOnlyList<XmlJobDirectory> RobocopyExcludeDirs => RobocopyExcludes.OfType<XmlJobDirectory>().ToList().AsReadOnly();
		/// <summary>
		/// Exclude files
		/// </summary>
		[XmlIgnore]
		public IReadOnlyList<XmlJobFile> RobocopyExcludeFiles => RobocopyExcludes.OfType<XmlJobFile>().ToList().AsReadOnly();
		/// <summary>
		/// ignore the updates for that pattern.
		/// </summary>
		[XmlArray( "IgnoreChangeDetection" )]
		[XmlArrayItem( "Pattern", Type = typeof(XmlJobPattern) )]
		public List<XmlJobPattern> IgnoreChangeDetection { get; set; } = new List<XmlJobPattern>();

		/// <summary>
		/// program to start before robocopy runs.
		/// </summary>
		[XmlElement]
		public string StartBefore { get; set; }
		/// <summary>
		/// program to start after robocopy runs.
		/// </summary>
		[XmlElement]
		public string StartAfter { get; set; }
	}

	[System.Serializable]
	public class XmlJobDirectory
	{
		/// <summary>
		/// The element text is the value, e.g. &lt;Dir&gt;skip&lt;/Dir&gt;.
		/// </summary>
		[XmlText]
		public string Dir { get; set; }
	}

	[System.Serializable]
	public class XmlJobFile
	{
		[XmlText]
		public string File { get; set; }
	}

	[System.Serializable]
	public class XmlJobPattern
	{
		[XmlText]
		public string Pattern { get; set; }
	}
}
