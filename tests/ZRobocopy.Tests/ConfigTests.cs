/*
 * Reads the config file shipped next to the test assembly with the XML serializer and checks that
 * it defines no jobs and keeps at most 50 log entries.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using De.Selveria.ZRobocopy.Xml.Config;

using Xunit;

namespace De.Selveria.ZRobocopy.Tests
{
	public class ConfigTests
	{
		[Fact]
		public void TheShippedConfigHasNoJobs()
		{
			var file = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Config", "ZRobocopyConfig.xml" );
			using var reader = new StreamReader( file );
			using var xmlReader = XmlReader.Create( reader );

			var config = (XmlRobocopyConfig) new XmlSerializer( typeof(XmlRobocopyConfig) ).Deserialize( xmlReader );

			Assert.Empty( config.Jobs );
			Assert.Equal( 50, config.MaxLogEntries );
		}
	}
}
