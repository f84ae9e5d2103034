/*
 * XML shape of the run log: a Jobs element containing one Job element per entry.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace De.Selveria.ZRobocopy.Xml.RobocopyLog
{
	[System.Serializable]
	public class XmlLog
	{
		[XmlArray( "Jobs" )]
		[XmlArrayItem( "Job" )]
		public List<XmlLogEntry> Entries { get; set; } = new List<XmlLogEntry>();
	}
}
