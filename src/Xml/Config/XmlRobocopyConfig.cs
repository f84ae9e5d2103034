/*
 * Root of the XML configuration that ZRobocopyRoot.Start deserializes. Values missing from the
 * file keep their initializers, and MaxLogEntries is passed to RobocopyLog.Read.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace De.Selveria.ZRobocopy.Xml.Config
{
	[Serializable]
	[XmlRoot( Namespace = "http://www.w3schools.com", ElementName = "ZRobocopyConfig", DataType = "string", IsNullable = true )]
	public class XmlRobocopyConfig
	{
		[XmlAttribute]
		public string RobocopyStdParams { get; set; } = "/R:2 /W:1 /NP /ndl";
		[XmlAttribute]
		public int MaxLogEntries { get; set; } = 50;
		[XmlArray( "Jobs" )]
		[XmlArrayItem( "Job" )]
		public List<XmlJobConfig> Jobs { get; set; } = new List<XmlJobConfig>();
	}
}
