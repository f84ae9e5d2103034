/*
 * Adds a sync interval and a list of change-detection ignore patterns to a job. Like the startup
 * delay, the interval exists as whole seconds and as a TimeSpan. Both go through SyncIntervalSec,
 * which clamps to between 60 seconds and 10800 seconds (3 hours) and raises notices for both
 * forms. The ignore patterns are held as multi-line text: one pattern per line on load, split and
 * trimmed on save.
 */
namespace De.Selveria.ZRobocopy.Gui.Config.Context
{
    using System;
    using System.Text;
    using De.Selveria.ZRobocopy.Xml.Config;

    public class CtxJobSync : CtxJobBase
    {
        private const string _SyncIntervalInfo = "Run this job every x minutes, when change is detected.";

        private string _ignorePattern;
        // Not yet set: the first value, zero too, passes the setters' limits.
        private TimeSpan _syncIntervalTs = TimeSpan.FromSeconds(-1);
        /// <summary>
        /// Kept in step with _syncIntervalTs. Both start at -1 for the reason given above.
        /// </summary>
        private int _syncIntervalSec = -1;

        public string SyncIntervalInfo
        {
            get
            {
                return _SyncIntervalInfo;
            }
        }

        public int SyncIntervalSecMin
        {
            get
            {
                // One minute.
                return (int)TimeSpan.FromMinutes(1).TotalSeconds;
            }
        }

        public int SyncIntervalSecMax
        {
            get
            {
                // Max 3 hours.
                return (int)TimeSpan.FromHours(3).TotalSeconds;
            }
        }

        public int SyncIntervalSec
        {
            get
            {
                return _syncIntervalSec;
            }

            set
            {
                if (value == _syncIntervalSec)
                {
                    return;
                }

                // For example, 30 becomes 60 and 20000 becomes 10800. Because the fields start at
                // -1, the first value set in Initialize always reaches this clamp.
                if (value < SyncIntervalSecMin)
                {
                    value = SyncIntervalSecMin;
                }
                else if (value > SyncIntervalSecMax)
                {
                    value = SyncIntervalSecMax;
                }

                _syncIntervalSec = value;
                _syncIntervalTs = TimeSpan.FromSeconds(_syncIntervalSec);
                OnPropertyChanged(nameof(SyncIntervalSec));
                OnPropertyChanged(nameof(SyncIntervalTs));
            }
        }

        public TimeSpan SyncIntervalTs
        {
            get
            {
                return _syncIntervalTs;
            }
            set
            {
                if (value == _syncIntervalTs)
                {
                    return;
                }

                // Truncates to whole seconds before the clamp, so 59.9 s becomes 59 and then 60.
                SyncIntervalSec = (int)value.TotalSeconds;
            }
        }
        
        public string IgnorePattern
        {
            get
            {
                return _ignorePattern;
            }
            set
            {
                if (value == _ignorePattern)
                {
                    return;
                }

                _ignorePattern = value;
                OnPropertyChanged(nameof(IgnorePattern));
            }
        }


        public CtxJobSync()
            : base()
        {
        }

        public void Initialize(
            UCConfigSyncJob editor,
            CtxNode parent,
            CtxGlobal globalCtx,
            XmlJobConfig jobConfig)
        {
            JobBaseInitialize(editor, parent, NodeType.JobSync, globalCtx, jobConfig);

            // The XML holds minutes: 0.5 gives 30 s, which the clamp raises to 60.
            SyncIntervalTs = TimeSpan.FromMinutes(jobConfig.SyncIntervalMin);

            StringBuilder sb = new StringBuilder();
            foreach (XmlJobPattern pattern in jobConfig.IgnoreChangeDetection)
            {
                sb.AppendLine(pattern.Pattern);
            }

            // Set through the setter, so unlike the base fields it raises a change notice.
            IgnorePattern = sb.ToString();
        }

        public override XmlJobConfig MakeJobConfig()
        {
            XmlJobConfig result = base.MakeJobConfig();

            // Saves the clamped value, so an out-of-range interval in the loaded XML is written
            // back corrected.
            result.SyncIntervalMin = (float)_syncIntervalTs.TotalMinutes;

            // Same split as the base excludes: CR, LF and blank lines are dropped, and each line
            // is trimmed of spaces and quotes.
            string[] patterns = IgnorePattern.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < patterns.Length; i++)
            {
                string pattern = patterns[i].Trim(new char[] { ' ', '"' });
                result.IgnoreChangeDetection.Add(new XmlJobPattern { Pattern = pattern });
            }

            return result;
        }
    }
}
