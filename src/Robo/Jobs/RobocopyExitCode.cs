using System.Collections.Generic;

namespace De.Selveria.ZRobocopy.Robo.Jobs
{
	/// <summary>
	/// Exit code of robocopy (its bits) or of ZRobocopy (<see cref="EZRoboCopyExitCode"/>, negative)
	/// </summary>
	public class RobocopyExitCode
	{
		private static readonly string[] BitTexts =
		{
			"Files were copied.",
			"Extra files or directories were detected.",
			"Mismatched files or directories were detected.",
			"Some files or directories could not be copied.",
			"Fatal error, no files were copied."
		};

		/// <summary>
		/// The number: robocopy's exit code or the <see cref="EZRoboCopyExitCode"/>
		/// </summary>
		public int ExitCode { get; }

		/// <inheritdoc/>
		public RobocopyExitCode( int exitCode )
		{
			ExitCode = exitCode;
		}

		/// <inheritdoc/>
		public RobocopyExitCode( EZRoboCopyExitCode exitCode ) : this( (int) exitCode )
		{
		}

		/// <summary>
		/// Info, warning or error
		/// </summary>
		public EExitCodeType ExitCodeType
		{
			get
			{
				// ZRobocopy's own codes are matched first. Everything else uses robocopy's ranges:
				// 0-3 info, 4-7 warning, and 8 and up or negative error.
				switch( (EZRoboCopyExitCode) ExitCode )
				{
					case EZRoboCopyExitCode.StartBeforePrevent:
					case EZRoboCopyExitCode.Canceled:
						return EExitCodeType.Warning;
				}
				if( ExitCode < 0 || ExitCode >= 8 )
					return EExitCodeType.Error;
				return ExitCode >= 4 ? EExitCodeType.Warning : EExitCodeType.Info;
			}
		}

		/// <summary>
		/// What the exit code means
		/// </summary>
		public string ExitCodeText
		{
			get
			{
				switch( (EZRoboCopyExitCode) ExitCode )
				{
					case EZRoboCopyExitCode.TargetDirNotExists:
						return "Target dir not exists.";
					case EZRoboCopyExitCode.StartBeforePrevent:
						return "The start-before program prevented the run.";
					case EZRoboCopyExitCode.Canceled:
						return "Canceled by the application.";
				}
				if( ExitCode == 0 )
					return "No files were copied, nothing to do.";

				// Each set bit adds its text, joined by spaces. 3 gives "Files were copied. Extra
				// files or directories were detected."; 16 gives only the fatal error text. Bits
				// above 4 add nothing.
				var texts = new List<string>();
				for( var bit = 0; bit < BitTexts.Length; bit++ )
				{
					if( ( ExitCode & ( 1 << bit ) ) != 0 )
						texts.Add( BitTexts[ bit ] );
				}
				return string.Join( " ", texts );
			}
		}
	}
}
