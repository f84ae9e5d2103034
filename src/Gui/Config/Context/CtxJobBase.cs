/*
 * Holds the editable state of one copy job in the configuration tree. JobBaseInitialize loads it
 * from an XmlJobConfig, the GUI edits it through properties that raise change notices, and
 * MakeJobConfig writes it back into a new XmlJobConfig. JobBaseInitialize must run before
 * MakeJobConfig, because MakeJobConfig reads JobConfig.Type and splits the exclude text, and both
 * are unset until then. Each exclude list is held as one multi-line string with one entry per
 * line: entries are joined with line breaks on load and split and trimmed on save.
 */
namespace De.Selveria.ZRobocopy.Gui.Config.Context
{
    using System;
    using System.Text;
    using System.Windows;
    using De.Selveria.ZRobocopy.Gui.Helper;
    using De.Selveria.ZRobocopy.Robo.Jobs;
    using De.Selveria.ZRobocopy.Xml.Config;

    /// <summary>
    /// Shared base of the job contexts. Subclasses call JobBaseInitialize from their own
    /// initializer and extend MakeJobConfig with their extra fields.
    /// </summary>
    public class CtxJobBase : CtxNode
    {
        /// <summary>
        /// The three constants are fixed help texts. The two start-script help texts below are
        /// built at run time in JobBaseInitialize, since they list values taken from
        /// RobocopyWrapper.
        /// </summary>
        private const string _RobocopyParamsInfo = "Add here the Robocopy parameters, this parameters added to the global Robocopy parameters.";
        private const string _RobocopyExcludeDirsInfo = "One directory per line.\nNo Wildcards allow!\nSamples:\n  Mydir1\n  Mydir2/Mydir3\n  c:\\documents\\dir2";
        private const string _RobocopyExcludeFilesInfo = "One filename per line.\n Wildcards are allow like: *.txt or MyFile.???";
        private string _startAfterInfo;
        private string _startBeforeInfo;

        #region Data

        private string _sourceDir;
        private string _targetDir;
        private string _robocopyParams;
        private string _robocopyExcludeDirs;
        private string _robocopyExcludeFiles;
        private string _startBefore;
        private string _startAfter;

        #endregion

        #region Properties

        public string SourceDir
        {
            get
            {
                return _sourceDir;
            }
            set
            {
                // Each setter in this class raises a change notice only when the value really
                // changes, so assigning the same value is silent.
                if (value == _sourceDir)
                {
                    return;
                }

                _sourceDir = value;
                OnPropertyChanged(nameof(SourceDir));
            }
        }

        public string TargetDir
        {
            get
            {
                return _targetDir;
            }
            set
            {
                if (value == _targetDir)
                {
                    return;
                }

                _targetDir = value;
                OnPropertyChanged(nameof(TargetDir));
            }
        }

        public string StartBefore
        {
            get
            {
                return _startBefore;
            }
            set
            {
                if (value == _startBefore)
                {
                    return;
                }

                // A non-empty path is kept only if File.Exists finds a file there; otherwise the
                // old value stays and no notice is raised. Null or empty clears the script.
                // File.Exists returns false for a directory, so a directory path is refused too.
                if(string.IsNullOrEmpty(value) == false && System.IO.File.Exists(value) == false)
                {
                    return;
                }

                _startBefore = value;
                OnPropertyChanged(nameof(StartBefore));
            }
        }

        public string StartAfter
        {
            get
            {
                return _startAfter;
            }
            set
            {
                if (value == _startAfter)
                {
                    return;
                }

                if (string.IsNullOrEmpty(value) == false && System.IO.File.Exists(value) == false)
                {
                    return;
                }

                _startAfter = value;
                OnPropertyChanged(nameof(StartAfter));
            }
        }

        public string StartAfterInfo
        {
            get
            {
                return _startAfterInfo;
            }
        }

        public string StartBeforeInfo
        {
            get
            {
                return _startBeforeInfo;
            }
        }

        public string RobocopyParamsInfo
        {
            get
            {
                return _RobocopyParamsInfo;
            }
        }

        public string RobocopyParams
        {
            get
            {
                return _robocopyParams;
            }
            set
            {
                if (value == _robocopyParams)
                {
                    return;
                }

                _robocopyParams = value;
                OnPropertyChanged(nameof(RobocopyParams));
            }
        }

        public string RobocopyExcludeDirsInfo
        {
            get
            {
                return _RobocopyExcludeDirsInfo;
            }
        }

        public string RobocopyExcludeDirs
        {
            get
            {
                return _robocopyExcludeDirs;
            }
            set
            {
                if (value == _robocopyExcludeDirs)
                {
                    return;
                }

                _robocopyExcludeDirs = value;
                OnPropertyChanged(nameof(RobocopyExcludeDirs));
            }
        }

        public string RobocopyExcludeFilesInfo
        {
            get
            {
                return _RobocopyExcludeFilesInfo;
            }
        }

        public string RobocopyExcludeFiles
        {
            get
            {
                return _robocopyExcludeFiles;
            }
            set
            {
                if (value == _robocopyExcludeFiles)
                {
                    return;
                }

                _robocopyExcludeFiles = value;
                OnPropertyChanged(nameof(RobocopyExcludeFiles));
            }
        }

        /// <summary>
        /// Kept so that MakeJobConfig can copy the job's Type, which this context does not expose
        /// for editing.
        /// </summary>
        public XmlJobConfig JobConfig { get; protected set; }

        public CtxGlobal GlobalCtx { get; protected set; }

        #endregion

        public CtxJobBase()
            : base()
        {
        }

        /// <summary>
        /// Wires the node into the tree, builds the help texts and then copies the job's values
        /// into this context. The StringBuilder is reused and cleared between each text.
        /// </summary>
        public void JobBaseInitialize(
            FrameworkElement editor,
            CtxNode parent,
            NodeType nodeType,
            CtxGlobal globalCtx,
            XmlJobConfig jobConfig)
        {
            // Adds this node to parent.Items, so the node shows in the tree from here on.
            NodeInitialize(editor, parent, nodeType);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Batchscript or program to start after Robocopy runs.");
            sb.AppendLine("This Environment-Variables are set:");

            foreach (string str in RobocopyWrapper.EnvOnAfter)
            {
                sb.AppendLine(str);
            }

            _startAfterInfo = sb.ToString();

            sb.Clear();
            sb.AppendLine("Batchscript or program to start before Robocopy runs.");
            // The code is formatted into the text, so the help always shows the value that
            // RobocopyWrapper holds.
            sb.AppendLine(string.Format("If the ExitCode of the Batchscript or program {0}, Robocopy will not run.", RobocopyWrapper.StartBeforePreventCode));
            sb.AppendLine("This Environment-Variables are set:");

            foreach (string str in RobocopyWrapper.EnvOnBefore)
            {
                sb.AppendLine(str);
            }

            _startBeforeInfo = sb.ToString();

            GlobalCtx = globalCtx ?? throw new ArgumentNullException(nameof(globalCtx));
            JobConfig = jobConfig ?? throw new ArgumentNullException(nameof(jobConfig));

            // These four are written to the fields directly, bypassing the setters. So StartBefore
            // and StartAfter keep their stored paths even when the file no longer exists, and no
            // change notice is raised for them. RobocopyParams and Name go through their setters
            // instead.
            _sourceDir = jobConfig.SourceDir;
            _targetDir = jobConfig.TargetDir;
            _startBefore = jobConfig.StartBefore;
            _startAfter = jobConfig.StartAfter;
            RobocopyParams = jobConfig.RobocopyParams;
            Name = jobConfig.Name;

            sb.Clear();
            // AppendLine ends each entry with a line break. For example, the dirs Mydir1 and
            // Mydir2/Mydir3 become "Mydir1", line break, "Mydir2/Mydir3", line break.
            foreach (XmlJobDirectory dir in jobConfig.RobocopyExcludeDirs)
            {
                sb.AppendLine(dir.Dir);
            }

            RobocopyExcludeDirs = sb.ToString();

            sb.Clear();
            foreach (XmlJobFile file in jobConfig.RobocopyExcludeFiles)
            {
                sb.AppendLine(file.File);
            }

            RobocopyExcludeFiles = sb.ToString();
        }

        /// <summary>
        /// Builds a new XmlJobConfig from the current edits rather than changing JobConfig.
        /// Subclasses call this first and then add their own fields.
        /// </summary>
        public virtual XmlJobConfig MakeJobConfig()
        {
            XmlJobConfig result = new XmlJobConfig
            {
                Type = JobConfig.Type,
                Name = Name,
                RobocopyParams = RobocopyParams,
                SourceDir = SourceDir,
                TargetDir = TargetDir,
                StartBefore = StartBefore,
                StartAfter = StartAfter,
            };

            // Splitting on both '\r' and '\n' with RemoveEmptyEntries handles CRLF, bare LF and
            // blank lines alike. For example, " \"Mydir1\" ", CRLF, CRLF, "Mydir2" gives two
            // parts, which trim to Mydir1 and Mydir2.
            string[] dirs = _robocopyExcludeDirs.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < dirs.Length; i++)
            {
                string dir = dirs[i].Trim(new char[] { ' ', '"' });
                // Directories and files both go into the one RobocopyExcludes list, told apart by
                // their types XmlJobDirectory and XmlJobFile.
                result.RobocopyExcludes.Add(new XmlJobDirectory { Dir = dir });
            }

            // File patterns follow the same split and trim rules as the directories above.
            // Wildcards pass through unchanged.
            string[] files = _robocopyExcludeFiles.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < files.Length; i++)
            {
                string file = files[i].Trim(new char[] { ' ', '"' });
                result.RobocopyExcludes.Add(new XmlJobFile { File = file });
            }

            return result;
        }
    }
}
