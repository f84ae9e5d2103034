/*
 * Adds a startup delay to a job. The delay is exposed both as whole seconds and as a TimeSpan so
 * either can be bound. Every write ends in StartupDelaySec, which clamps the value to between 0
 * and 43200 seconds (12 hours), updates both fields and raises a notice for both. In the XML the
 * delay is stored as float minutes.
 */
namespace De.Selveria.ZRobocopy.Gui.Config.Context
{
    using System;
    using De.Selveria.ZRobocopy.Xml.Config;

    public class CtxJobOnStartup : CtxJobBase
    {
        private const string _StartupDelayInfo = "The delay after ZRobocopy starts this job.";
        private TimeSpan _startupDelayTs;
        private int _startupDelaySec;

        public string StartupDelayInfo
        {
            get
            {
                return _StartupDelayInfo;
            }
        }

        public int StartupDelaySecMin
        {
            get
            {
                // Zero seconds.
                return 0;
            }
        }
        
        public int StartupDelaySecMax
        {
            get
            {
                // Max 12 hours
                return (int)TimeSpan.FromHours(12).TotalSeconds;
            }
        }

        public int StartupDelaySec
        {
            get
            {
                return _startupDelaySec;
            }

            set
            {
                if (value == _startupDelaySec)
                {
                    return;
                }

                // Clamps out-of-range input instead of rejecting it. For example, 50000 becomes
                // 43200 and -5 becomes 0.
                if (value < StartupDelaySecMin)
                {
                    value = StartupDelaySecMin;
                }
                else if (value > StartupDelaySecMax)
                {
                    value = StartupDelaySecMax;
                }

                _startupDelaySec = value;
                // Keeps the TimeSpan form in step, so the two properties never disagree.
                _startupDelayTs = TimeSpan.FromSeconds(_startupDelaySec);
                OnPropertyChanged(nameof(StartupDelaySec));
                OnPropertyChanged(nameof(StartupDelayTs));
            }
        }

        public TimeSpan StartupDelayTs
        {
            get
            {
                return _startupDelayTs;
            }
            set
            {
                if (value == _startupDelayTs)
                {
                    return;
                }

                // The cast drops fractional seconds, so 90.7 s is stored as 90 s. The clamping is
                // left to StartupDelaySec.
                StartupDelaySec = (int)value.TotalSeconds;
            }
        }

        public CtxJobOnStartup()
            : base()
        {
        }

        public void Initialize(
            UCConfigOnStartupJob editor,
            CtxNode parent,
            CtxGlobal globalCtx,
            XmlJobConfig jobConfig)
        {
            JobBaseInitialize(editor, parent, NodeType.JobOnStartup, globalCtx, jobConfig);

            // The XML value is in minutes: 1.5 becomes 90 seconds. A value of 0 equals the default
            // TimeSpan and is simply kept.
            StartupDelayTs = TimeSpan.FromMinutes(jobConfig.OnStartupDelayMin);
        }

        public override XmlJobConfig MakeJobConfig()
        {
            XmlJobConfig result = base.MakeJobConfig();
            // Converts back to minutes, so 90 s is saved as 1.5.
            result.OnStartupDelayMin = (float)_startupDelayTs.TotalMinutes;

            return result;
        }
    }
}
