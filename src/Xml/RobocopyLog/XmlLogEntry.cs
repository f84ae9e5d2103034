/*
 * One run-log record with its attributes. The element's text content, such as a CDATA section, is
 * kept as raw XML nodes.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace De.Selveria.ZRobocopy.Xml.RobocopyLog
{
	public class XmlLogEntry
	{
		[XmlAttribute]
		public string JobName { get; set; }
		[XmlAttribute]
		public long ExitCode { get; set; }
		[XmlAttribute]
		public DateTime RunAt { get; set; }
		[XmlAttribute]
		public double Duration { get; set; }
		[XmlText]
		public XmlNode[] CDataContent { get; set; }
	}
}
