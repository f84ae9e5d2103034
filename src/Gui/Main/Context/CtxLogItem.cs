/*
 * Read-only view of one robocopy log entry for a list row. Name, start time, duration and exit
 * text are read from the entry on demand. The row colour is chosen once in the constructor from
 * the exit code type.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using De.Selveria.ZRobocopy.Gui.Helper;
using De.Selveria.ZRobocopy.Robo.Jobs;

namespace De.Selveria.ZRobocopy.Gui.Main.Context
{
    public class CtxLogItem : ContextBase
    {

        private readonly RobocopyLogEntry _loggerEntry;
        /// <summary>
        /// Static, so every log item shares the same three brush instances instead of parsing the
        /// colour strings per row.
        /// </summary>
        private static readonly SolidColorBrush InfoColor = (SolidColorBrush)new BrushConverter().ConvertFrom("#60A917");
        private static readonly SolidColorBrush WarningColor = (SolidColorBrush)new BrushConverter().ConvertFrom("#5EBDEC");
        private static readonly SolidColorBrush ErrorColor = (SolidColorBrush)new BrushConverter().ConvertFrom("#CE352C");

        #region Properties

        public string JobName
        {
            get => _loggerEntry.JobName;
        }

        public string StartTime
        {
            // Formatted with the current UI culture, so the text varies by locale; StartDateTime
            // gives the raw value for sorting.
            get => _loggerEntry.RunAt.ToString(CultureInfo.CurrentCulture);
        }

        public DateTime StartDateTime
        {
            get => _loggerEntry.RunAt;
        }

        public string Duration
        {
            // Rounds to whole seconds before formatting, for example 75.6 s becomes 76 s and shows
            // as "00:01:16" in the constant "c" format.
            get => TimeSpan.FromSeconds(Math.Round(_loggerEntry.DurationTs.TotalSeconds)).ToString("c", CultureInfo.CurrentCulture);
        }

        public string ExitCodeText
        {
            get => _loggerEntry?.RobocopyExitCode.ExitCodeText;
        }


        public string ConsoleOutput { get; set; }

        public Brush ItemColor { get; set; }

        public int PositionNumber { get; private set; }

        public RobocopyLogEntry LogEntry { get { return _loggerEntry; } }
        #endregion Properties

        #region Constructor

        public CtxLogItem(int position, RobocopyLogEntry entry)
        {
            PositionNumber = position;
            _loggerEntry = entry ?? throw new ArgumentNullException(nameof(entry));
            // Copied once at construction, so later changes to the entry's console log are not
            // picked up.
            ConsoleOutput = entry.ConsoleLog;
            switch (_loggerEntry.RobocopyExitCode.ExitCodeType)
            {
                case EExitCodeType.Info:
                    ItemColor = InfoColor;
                    break;

                case EExitCodeType.Warning:
                    ItemColor = WarningColor;
                    break;

                case EExitCodeType.Error:
                    ItemColor = ErrorColor;
                    break;

                // Any other exit code type leaves ItemColor null.
                default:
                    break;
            }
        }

        #endregion Constructor
    }
}
