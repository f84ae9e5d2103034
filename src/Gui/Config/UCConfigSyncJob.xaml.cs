/*
 * Code-behind for a sync job editor. It initializes the CtxJobSync from its XAML DataContext with
 * the parent node, the global context and the job's XML config. Its delete button removes the job
 * through the tree root.
 */
using De.Selveria.ZRobocopy.Gui.Config.Context;
using De.Selveria.ZRobocopy.Xml.Config;
using System.Windows;
using System.Windows.Controls;

namespace De.Selveria.ZRobocopy.Gui.Config
{
    /// <summary>
    /// Interaction logic for UCConfigSyncJob.xaml
    /// </summary>
    public partial class UCConfigSyncJob : UserControl
    {
        private readonly CtxJobSync _context;

        public UCConfigSyncJob(CtxNode parent, CtxGlobal globalCtx, XmlJobConfig jobConfig)
        {
            InitializeComponent();
            _context = DataContext as CtxJobSync;
            _context.Initialize(this, parent, globalCtx, jobConfig);
        }

        #region Delete Button

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Delete does nothing unless the DataContext is a CtxJobBase, and it also does nothing
            // when GetRoot returns null.
            CtxJobBase job = DataContext as CtxJobBase;
            if (job != null)
            {
                job.GetRoot(null)?.DeleteJob(job);
            }
        }

        #endregion Delete Button
    }
}
