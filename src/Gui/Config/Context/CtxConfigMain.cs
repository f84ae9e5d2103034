/*
 * Builds the configuration tree behind the settings window and saves it back to disk. Initialize
 * loads an XmlRobocopyConfig from the file, creates the global settings control and the two
 * category controls, and adds one job control for each loaded job. Jobs are later added or removed
 * on the tree itself. SaveConfig rebuilds the XML from the global context plus every CtxJobBase in
 * the tree. Initialize must run before any other member, since they all use the fields it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using log4net;
using System.IO;
using System.Xml.Serialization;
using De.Selveria.ZRobocopy.Xml.Config;
using static De.Selveria.ZRobocopy.Gui.Config.Context.NodeType;

namespace De.Selveria.ZRobocopy.Gui.Config.Context
{
    public class CtxConfigMain : CtxNode
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private CtxGlobal _ctxGlobal;
        private string _configurationFile;
        private XmlRobocopyConfig _xmlRobocopyConfig;
        private CtxNode _ctxOnStartupJobs;
        private CtxNode _ctxSyncJobs;

        public CtxConfigMain() { }

        public void Initialize(ConfigMain configMain, string configurationFile)
        {
            NodeInitialize(configMain, null, Root);
            _configurationFile = configurationFile ?? throw new ArgumentNullException(nameof(configurationFile));

            // A missing file is not an error: editing starts from an empty configuration, and
            // SaveConfig later creates the file at this path.
            if (!File.Exists(_configurationFile))
            {
                _xmlRobocopyConfig = new XmlRobocopyConfig();
            }
            else
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(XmlRobocopyConfig));
                    using (var reader = new StreamReader(_configurationFile))
                    using (var xmlReader = XmlReader.Create(reader))
                    {
                        _xmlRobocopyConfig = (XmlRobocopyConfig)serializer.Deserialize(xmlReader);
                        reader.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Any read or parse failure is logged and shown, then replaced by an empty
                    // configuration, so a later SaveConfig writes that over the unreadable file.
                    log.Error("Can't read configuration " + _configurationFile, ex);
                    System.Windows.MessageBox.Show("Can't read configuration " + _configurationFile + "\n see logfile for more info.", "ZRobocopy");
                    _xmlRobocopyConfig = new XmlRobocopyConfig();
                }
            }

            // The global context is built first because every job control below receives it.
            UCConfigGlobal ucGlobal = new UCConfigGlobal(this, _xmlRobocopyConfig);
            _ctxGlobal = ucGlobal.MyContext;

            UCOnStartupJobsDescription ucOnStartupJobsDescription = new UCOnStartupJobsDescription(this, TopicOnStartupJobs);
            _ctxOnStartupJobs = ucOnStartupJobsDescription.MyContext;
            _ctxOnStartupJobs.Name = "On Startup Jobs";

            UCSyncJobsDescription ucSyncJobsDescription = new UCSyncJobsDescription(this, TopicSyncJobs);
            _ctxSyncJobs = ucSyncJobsDescription.MyContext;
            _ctxSyncJobs.Name = "Sync Jobs";

            // Jobs are sorted into the two categories by Type; a job of any other type gets no
            // control and so is left out of the next save.
            foreach (XmlJobConfig xmlJobConfig in _xmlRobocopyConfig.Jobs)
            {
                if (xmlJobConfig.Type == SyncType.OnStartup)
                {
                    _ = new UCConfigOnStartupJob(_ctxOnStartupJobs, _ctxGlobal, xmlJobConfig);
                }
                if (xmlJobConfig.Type == SyncType.Sync)
                {
                    _ = new UCConfigSyncJob(_ctxSyncJobs, _ctxGlobal, xmlJobConfig);
                }
            }
        }

        /// <summary>
        /// Returns "NewJob", or else the first free "NewJob_N" counting from 0; with NewJob and
        /// NewJob_0 taken it returns NewJob_1. Names are checked against every node in the tree,
        /// category nodes included.
        /// </summary>
        public string GetNewJobName()
        {
            string newName = "NewJob";
            List<CtxNode> list = new List<CtxNode>();
            GetAllNodes(this, list);
            int ix = 0;
            while (list.Exists(item => item.Name == newName))
            {
                newName = String.Format("NewJob_{0}", ix);
                ix++;
            }
            return newName;
        }

        public void SaveConfig()
        {
            // The global context supplies the base document, and jobs are appended in the
            // depth-first order produced by GetAllNodes.
            XmlRobocopyConfig config = _ctxGlobal.MakeConfig();
            List<CtxNode> list = new List<CtxNode>();
            GetAllNodes(this, list);
            foreach (var item in list)
            {
                if (item is CtxJobBase jobBase)
                {
                    config.Jobs.Add(jobBase.MakeJobConfig());
                }
            }

            XmlSerializer serializer = new XmlSerializer(typeof(XmlRobocopyConfig));
            // The existing file is overwritten, and serialization or I/O exceptions are not caught
            // here.
            using (var writer = new StreamWriter(_configurationFile))
            using (var xmlWriter = XmlWriter.Create(writer))
            {
                serializer.Serialize(xmlWriter, config);
                xmlWriter.Close();
            }
        }

        /// <summary>
        /// Creates a Sync job with a unique name and SyncIntervalMin of 5, handing it to a new
        /// control with the Sync Jobs category as parent; the control reference itself is
        /// discarded.
        /// </summary>
        public void AddNewSyncJob()
        {
            XmlJobConfig xml = new XmlJobConfig
            {
                Name = GetNewJobName(),
                SyncIntervalMin = 5,
                Type = SyncType.Sync
            };
            _ = new UCConfigSyncJob(_ctxSyncJobs, _ctxGlobal, xml);
        }

        /// <summary>
        /// Counterpart of AddNewSyncJob for an OnStartup job with OnStartupDelayMin of 15, under
        /// the On Startup Jobs category.
        /// </summary>
        public void AddNewOnStartupJob()
        {
            XmlJobConfig xml = new XmlJobConfig()
            {
                Name = GetNewJobName(),
                OnStartupDelayMin = 15,
                Type = SyncType.OnStartup
            };
            _ = new UCConfigOnStartupJob(_ctxOnStartupJobs, _ctxGlobal, xml);
        }

        /// <summary>
        /// Appends every descendant of root, but not root itself, in pre-order depth-first order; a
        /// null root or null Items adds nothing. The ToArray copy keeps the loop off the live
        /// collection.
        /// </summary>
        private void GetAllNodes(CtxNode root, List<CtxNode> list)
        {
            var collection = root?.Items?.ToArray<CtxNode>();

            if (collection != null)
            {
                foreach (var item in collection)
                {
                    list.Add(item);
                    if (item.Items != null)
                    {
                        GetAllNodes(item, list);
                    }
                }
            }
        }

        /// <summary>
        /// A null job, or one without a parent, is ignored; otherwise the job is only taken out of
        /// its parent's Items.
        /// </summary>
        public void DeleteJob(CtxJobBase job)
        {
            if (job?.Parent != null)
            {
                job.Parent.Items.Remove(job);
            }
        }
    }
}
