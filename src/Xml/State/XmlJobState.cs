/*
 * Persisted state of one job, matched back to its job by JobName when loaded. ChangedDirs is
 * written as a list of Dir elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace De.Selveria.ZRobocopy.Xml.State
{
	[Serializable]
	public class XmlJobState
	{
		/// <summary>
		/// The unique name of the job
		/// </summary>
		[XmlElement( "JobName" )]
		public string JobName { get; set; }
		[XmlArray( "ChangedDirs" )]
		[XmlArrayItem( "Dir", Type = typeof(string) )]
		public List<string> ChangedDirs { get; set; } = new List<string>();
	}
}
