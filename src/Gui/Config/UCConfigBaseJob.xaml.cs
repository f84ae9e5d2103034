/*
 * Event handlers for a job editor control that let the user pick source and target folders with a
 * folder browser, and the programs to run before and after the job with a file dialog. Each
 * handler seeds the dialog from the current value on the DataContext. It writes the choice back
 * only when the dialog returns OK. If the DataContext is not a CtxJobBase, the handler does
 * nothing.
 */
using De.Selveria.ZRobocopy.Gui.Config.Context;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace De.Selveria.ZRobocopy.Gui.Config
{
    /// <summary>
    /// Interaction logic for UCConfigBaseJob.xaml
    /// </summary>
    public partial class UCConfigBaseJob : UserControl
    {
        /// <summary>
        /// Two filter entries, batch, command and exe files first, then all files; the filter and
        /// the title are shared by the StartBefore and StartAfter pickers.
        /// </summary>
        private const string FileDialogFilter = "Executable (*.bat;*.cmd;*.exe)|*.bat;*.cmd;*.exe| All files(*.*) | *.* ";
        private const string FileDialogTitle = "Please select a executable";

        public UCConfigBaseJob()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the link's absolute URI with Process.Start; marking the event handled keeps the
        /// hyperlink from also navigating on its own.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        private void BtnSelectTargetFolder_Click(object sender, RoutedEventArgs e)
        {
            using (var dlgFolder = new System.Windows.Forms.FolderBrowserDialog())
            {
                var ctxMy = DataContext as CtxJobBase;
                if (ctxMy != null)
                {
                    // Seeding the path opens the browser at the current folder; on cancel
                    // TargetDir keeps its value.
                    dlgFolder.SelectedPath = ctxMy.TargetDir;
                    if (dlgFolder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        ctxMy.TargetDir = dlgFolder.SelectedPath;
                    }
                }
            }
        }

        private void BtnSelectSourceFolder_Click(object sender, RoutedEventArgs e)
        {
            using (var dlgFolder = new System.Windows.Forms.FolderBrowserDialog())
            {
                var ctxMy = DataContext as CtxJobBase;
                if (ctxMy != null)
                {
                    // Same flow as the target folder handler, applied to SourceDir.
                    dlgFolder.SelectedPath = ctxMy.SourceDir;
                    if (dlgFolder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        ctxMy.SourceDir = dlgFolder.SelectedPath;
                    }
                }
            }
        }

        private void BtnSelectStartBefore_Click(object sender, RoutedEventArgs e)
        {
            var ctxMy = DataContext as CtxJobBase;
            if (ctxMy != null)
            {
                using (var dlgFile = new System.Windows.Forms.OpenFileDialog())
                {
                    dlgFile.Filter = FileDialogFilter;
                    // The dialog opens in the folder of the current StartBefore path and
                    // preselects that file.
                    dlgFile.InitialDirectory = Path.GetDirectoryName(ctxMy.StartBefore);
                    dlgFile.FileName = ctxMy.StartBefore;
                    dlgFile.Title = FileDialogTitle;

                    if (System.Windows.Forms.DialogResult.OK == dlgFile.ShowDialog())
                    {
                        ctxMy.StartBefore = dlgFile.FileName;
                    }
                }
            }
        }

        private void BtnSelectStartAfter_Click(object sender, RoutedEventArgs e)
        {
            var ctxMy = DataContext as CtxJobBase;
            if (ctxMy != null)
            {
                using (var dlgFile = new System.Windows.Forms.OpenFileDialog())
                {
                    dlgFile.Filter = FileDialogFilter;
                    // Mirrors the StartBefore handler, reading and writing StartAfter instead.
                    dlgFile.InitialDirectory = Path.GetDirectoryName(ctxMy.StartAfter);
                    dlgFile.FileName = ctxMy.StartAfter;
                    dlgFile.Title = FileDialogTitle;

                    if (System.Windows.Forms.DialogResult.OK == dlgFile.ShowDialog())
                    {
                        ctxMy.StartAfter = dlgFile.FileName;
                    }
                }
            }
        }
    }
}
