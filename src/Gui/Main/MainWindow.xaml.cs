/*
 * Main window of a tray application. The constructor creates the tray icon, takes the
 * CtxMainWindow that the XAML sets as DataContext, hides itself and hands the startup arguments to
 * that context. Closing only hides the window, so the program keeps running in the tray; Exit is
 * the path that stops ZRobocopy and shuts the application down. Button and menu handlers forward
 * to the data context.
 */
using H.NotifyIcon;
using MahApps.Metro.Controls;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using De.Selveria.ZRobocopy.Gui.Main.Context;
using De.Selveria.ZRobocopy.Gui.RunJob;
using De.Selveria.ZRobocopy.Gui.TrayBallon;
using De.Selveria.ZRobocopy.Robo.Jobs;

namespace De.Selveria.ZRobocopy.Gui.Main
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow, IDisposable
    {

        #region Members

        private readonly CtxMainWindow _dataContext;

        #endregion Members

        #region Constructor

        public MainWindow(string[] args)
        {
            InitializeComponent();
            // Creates the tray icon right away, because the window starts hidden and the tray is
            // its only visible surface.
            NotifyIcon.ForceCreate(false);
            // Relies on the XAML setting a CtxMainWindow as DataContext; any other type makes the
            // Initialize call fail.
            _dataContext = DataContext as CtxMainWindow;
            Visibility = Visibility.Hidden;
            _dataContext.Initialize(this, args);

        }
        #endregion Constructor

        #region Methods
        private void Wb_RobocopyHelp_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Opens the link in the default external handler and cancels, so the embedded help
            // view never leaves its page.
            System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
            e.Cancel = true;
        }
        public void ShowError(RobocopyLogEntry entry)
        {
            // Marshals to the UI thread, so job code on other threads can report errors; the
            // balloon fades in and closes after 4000 ms.
            Dispatcher.Invoke(() =>
            {
                TrayBalloon content = new TrayBalloon { LoggerEntry = entry };
                NotifyIcon.ShowCustomBalloon(content, PopupAnimation.Fade, 4000);
            });

        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }
            // Cancelling turns every close request into a hide, leaving the tray icon and jobs
            // running.
            e.Cancel = true;
            Hide();
            _dataContext.ShowTrayHiddenRun();           
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            _dataContext.ClearLogEntries();
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            _dataContext.RefreshLogEntries();
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }


        protected virtual void Dispose(bool disposing)
        {
            _dataContext?.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion Methods

        #region Tray Menu Click
        private void MniShowLog_Click(object sender, RoutedEventArgs e)
        {
            _dataContext.OpenLog();
        }

        /// <summary>
        /// Reloads the log before showing, so the list is current when the window appears; Activate
        /// brings it to the front.
        /// </summary>
        private void MniShowZRobocopy_Click(object sender, RoutedEventArgs e)
        {
            _dataContext.RefreshLogEntries();
            Application.Current?.MainWindow?.Show();
            Application.Current?.MainWindow?.Activate();
        }

        private void MniUploadAll_Click(object sender, RoutedEventArgs e)
        {
            _dataContext.ZRobocopy.UploadAll();
        }

        private void MniExit_Click(object sender, RoutedEventArgs e)
        {
            Exit();
        }
        #endregion Tray Menu Click

        #region Log Menu Click

        private void MniRunJob_Click(object sender, RoutedEventArgs e)
        {
            // Only a CtxJobItem passed as CommandParameter opens the dialog; anything else is
            // ignored.
            CtxJobItem ctx = ((MenuItem)sender)?.CommandParameter as CtxJobItem;
            if (ctx != null)
            {
                // Owned by this window and modal, so the main window stays blocked until the run
                // dialog closes.
                Window dlg = new RunJobDialog(_dataContext.ZRobocopy, ctx.JobName) { Owner = this };
                dlg.ShowDialog();
            }
        }
        #endregion Log Menu Click



        private void BtnAbout_Click(object sender, RoutedEventArgs e)
        {
            _dataContext.ShowInfoModal(this);
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://sourceforge.net/p/zrobocopy/wiki/Home/");
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        private void BtnConfiguration_Click(object sender, RoutedEventArgs e)
        {
            // Restarts ZRobocopy only when the configuration dialog reports true, so the new
            // settings take effect.
            if (_dataContext.ShowConfigModal(this))
            {
                _dataContext.RestartZRobocopy();
            }

        }

        private void MetroWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only on becoming visible, not on hiding.
            if ((bool)e.NewValue)
            {
                _dataContext.WindowOnShown();
            }
        }

        public void Exit()
        {
            // Stops the jobs before shutdown, since closing the window alone only hides it.
            _dataContext.ZRobocopy.Stop();
            Application.Current.Shutdown();
        }
    }

}
