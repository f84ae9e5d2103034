/*
 * Root of the state file that SaveState writes and LoadState reads, with one SyncState element per
 * job.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace De.Selveria.ZRobocopy.Xml.State
{
	[Serializable]
	public class XmlJobStates
	{
		[XmlArray( "SyncStates" )]
		[XmlArrayItem( "SyncState", Type = typeof(XmlJobState) )]
		public List<XmlJobState> SyncStates { get; set; } = new List<XmlJobState>();
	}
}
