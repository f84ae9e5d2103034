/*
 * Holds the fixed paths of the log, state and configuration directories and of the files inside
 * them. The private constructor builds them once, and Default returns that shared instance,
 * creating it on the first call.
 */
using System.IO;

using log4net;

namespace De.Selveria.ZRobocopy
{
	public class GlobalConfig
	{
		private static GlobalConfig _globalConfig;

		public string LogDir { get; }
		public string StateDir { get; }
		public string ConfigDir { get; }

		public string StateFile { get; }
		public string ConfigFile { get; }

		public string RobocopyLogFile { get; }

		private GlobalConfig()
		{
			// These paths are relative, so they resolve against the process's current working
			// directory.
			LogDir     = ".\\Data\\log";
			StateDir   = ".\\Data\\State";
			ConfigDir  = ".\\Config";
			StateFile  = Path.Combine( StateDir, "ZRobocopy_State.xml" );
			RobocopyLogFile = Path.Combine( LogDir, "ZRobocopyLog.xml" );
			ConfigFile = Path.Combine( ConfigDir, "ZRobocopyConfig.xml" );
		}

		public static GlobalConfig Default()
		{
			if( _globalConfig == null )
			{
				_globalConfig = new GlobalConfig();
			}
			return _globalConfig;
		}
	}
}
