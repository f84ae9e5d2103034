/*
 * Keeps the global settings node of the configuration tree: the default Robocopy parameters, the
 * log entry cap and whether a ZRobocopy.lnk entry exists in the user's Startup folder. Initialize
 * must run first. It loads the values from an XmlRobocopyConfig and reads the autostart flag from
 * the file system. MakeConfig writes the two stored values back, and AutostartLink rewrites the
 * link and then refreshes the flag from disk.
 */
using De.Selveria.ZRobocopy.Xml.Config;
using log4net;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;

using static De.Selveria.ZRobocopy.Gui.Config.Context.NodeType;

namespace De.Selveria.ZRobocopy.Gui.Config.Context
{
    public class CtxGlobal : CtxNode
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Path of ZRobocopy.lnk in the Startup folder. It is null until Initialize sets it, so
        /// AutostartLink depends on Initialize having run.
        /// </summary>
        private string _autostartFile;

        private string _GlobalRobocopyParams;

        public string GlobalRobocopyParams
        {
            get
            {
                return _GlobalRobocopyParams;
            }

            set
            {
                if (value != _GlobalRobocopyParams)
                {
                    _GlobalRobocopyParams = value;
                    OnPropertyChanged("GlobalRobocopyParams");
                }
            }
        }

        private bool _autostartRegister;

        private int _maxLogEntries;

        public int LogEntriesMax { get { return 150; } }
        public int LogEntriesMin { get { return 10; } }

        public int MaxLogEntries
        {
            get
            {
                return _maxLogEntries;
            }

            set
            {
                if (value != _maxLogEntries)
                {
                    // Values out of range are clamped, not rejected: 5 is stored as 10 and 200 as
                    // 150.
                    if (value < LogEntriesMin) value = LogEntriesMin;
                    if (value > LogEntriesMax) value = LogEntriesMax;
                    _maxLogEntries = value;
                    OnPropertyChanged("MaxLogEntries");
                }
            }
        }

        public bool AutostartRegister
        {
            get
            {
                return _autostartRegister;
            }
            set
            {
                if (value != _autostartRegister)
                {
                    _autostartRegister = value;
                    OnPropertyChanged("AutostartRegister");
                }
            }
        }

        public CtxGlobal() { }

        public void Initialize(UCConfigGlobal editor, CtxNode parent, XmlRobocopyConfig xmlRobocopyConfig)
        {
            NodeInitialize(editor, parent, NodeType.GlobalConfig);
            Editor = editor;
            Name = "Global";
            IsSelected = true;
            if (xmlRobocopyConfig == null) throw new ArgumentNullException(nameof(xmlRobocopyConfig));
            _autostartFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "ZRobocopy.lnk");
            // This sets the field and not the property, so no change notification is raised during
            // setup. The flag only says whether the file exists.
            _autostartRegister = File.Exists(_autostartFile);
            MaxLogEntries = xmlRobocopyConfig.MaxLogEntries;
            GlobalRobocopyParams= xmlRobocopyConfig.RobocopyStdParams;
        }

        [DllImport("kernel32.dll", EntryPoint = "CreateSymbolicLinkW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateSymbolicLink([In] string lpSymlinkFileName, [In] string lpTargetFileName, [In] int dwFlags);

        /// <summary>
        /// Autostart is not written back because Initialize reads it from the link file each time.
        /// </summary>
        public XmlRobocopyConfig MakeConfig()
        {
            return new XmlRobocopyConfig
            {
                RobocopyStdParams = GlobalRobocopyParams,
                MaxLogEntries = _maxLogEntries
            };
        }

        /// <summary>
        /// This is async void so click handlers can start it without awaiting. All failures are
        /// caught here, logged and shown, because an exception leaving an async void method would
        /// not reach the caller.
        /// </summary>
        public async void AutostartLink(bool register)
        {
            try
            {
                File.Delete(_autostartFile);
                if (register)
                {
                    string myFile = Assembly.GetEntryAssembly().Location;
                    CreateSymbolicLink(_autostartFile, myFile, 0);
                    // ConfigureAwait(true) resumes on the captured UI context, so the property
                    // update and any MessageBox run there.
                    await MakeLinkUac(_autostartFile, myFile).ConfigureAwait(true);
                }
                // Reading the flag from disk makes it false after unregistering.
                AutostartRegister = File.Exists(_autostartFile);
            }
            catch (Exception ex)
            {
                log.Error("Error create link " + _autostartFile, ex);
                MessageBox.Show(ex.Message, "Error create Link", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes a shell shortcut through the late-bound WScript.Shell COM object on a thread-pool
        /// thread. Its working directory is the target's folder.
        /// </summary>
        private Task MakeLinkUac(string linkFile, string targetFile)
        {
            return Task.Run(() =>
            {
                string targetDir = Path.GetDirectoryName(targetFile);

                Type t = Type.GetTypeFromProgID("WScript.Shell");
                dynamic shell = Activator.CreateInstance(t);
                var lnk = shell.CreateShortcut(linkFile);
                lnk.TargetPath = targetFile;
                lnk.WorkingDirectory = targetDir;
                lnk.Save();
            });
        }
    }
}
