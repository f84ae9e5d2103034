/*
 * Reports the running assembly's version and, on request, checks a web page for a newer release.
 * CheckForUpdateAsync runs the blocking download on a thread-pool thread. CheckForUpdate takes the
 * first version match and the first download link from the page and stores them in the update
 * properties. Callers should read those properties only after the task completes. A true result
 * means the page was read, not that an update exists.
 */
using System;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

using log4net;

namespace De.Selveria.ZRobocopy.Robo.Util
{
	public class ZRoboVersion
	{
		private static readonly ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );
		
		private static readonly Regex version = new Regex("Version: (?<version>(\\d*\\.\\d*.\\d*.\\d*))");
		private static readonly Regex link    = new Regex("<a href=\"(?<link>(.*))\">Download Link");	

		public Version RVersion   { get; }
		public string  RVersionStr => RVersion.ToString();

		public bool    RUpdateAvailable { get; private set; }
		public Version RUpdateVersion { get; private set; }
		public string  RUpdateVersionStr { get; private set; }
		public string       RUpdateLink { get; private set; }

		public ZRoboVersion()
		{
			RVersion = typeof(ZRoboVersion).Assembly.GetName().Version;
			// This default download location is kept when the page carries no link.
			RUpdateLink = "https://sourceforge.net/projects/zrobocopy/files/";
		}

		public Task<bool> CheckForUpdateAsync()
		{
			return Task.Run( () => CheckForUpdate() );
		}

		private bool CheckForUpdate()
		{
			log.Debug( "DoLookForUpdate" );
			try
			{
				using var wc = new WebClient();
				wc.Headers.Add( "Cache-Control", "no-cache" );
				wc.Headers.Add( "User-Agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)" );
				using var file = wc.OpenRead( @"https://updates.example/p/zrobocopy.html" );
				using var reader = new System.IO.StreamReader(file);
				var s = reader.ReadToEnd();
				var matches = version.Matches( s );
				if( matches.Count > 0 )
				{
					// A parse failure returns false before the link is searched, so RUpdateLink
					// keeps its previous value.
					if( !Version .TryParse(matches[0].Groups[ "version" ].Value, out var v ))
					{
						log.Error("Can't parse update version.");
						return false;
					}
					RUpdateVersion       = v;
					RUpdateVersionStr    = v.ToString();
					RUpdateAvailable = v > RVersion;
				}
				matches = link.Matches( s );
				if( matches.Count > 0 )
				{
					RUpdateLink = matches[ 0 ].Groups[ "link" ].Value;
				}
				else
				{
					log.Info($"No update link available use {RUpdateLink}." );
				}
				

				return true;
			}
			catch( Exception e )
			{
				log.Error( "Fail to get update info.", e );
				return false;
			}

		}

	}
}
