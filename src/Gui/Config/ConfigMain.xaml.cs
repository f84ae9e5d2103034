// ReSharper disable UnusedMember.Global
// ReSharper disable UnusedMember.Local
// ReSharper disable MemberCanBeMadeStatic.Local

using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using De.Selveria.ZRobocopy.Gui.Config.Context;
using log4net;

namespace De.Selveria.ZRobocopy.Gui.Config
{
    /// <summary>
    /// Interaction logic for ConfigMain.xaml
    /// </summary>
    public partial class ConfigMain
    {
        /// <summary>
        /// Logging object
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // **************************************************************************************
        //  Member attributes
        // **************************************************************************************

        /// <summary>
        /// The main ViewModel of the config dialog
        /// </summary>
        private readonly CtxConfigMain _ctxMain;

        /// <summary>
        /// Storyboard for the fade animation
        /// </summary>
        private readonly Storyboard _storyCurrentFade;

        /// <summary>
        /// Storyboard for the fade animation
        /// </summary>
        private readonly Storyboard _storyNewFade;

        /// <summary>
        /// Fade in animation to fade in next configuration contorles
        /// </summary>
        private readonly DoubleAnimation _fadeIn;

        /// <summary>
        /// Fade out animation to fade in next configuration contorles
        /// </summary>
        private readonly DoubleAnimation _fadeOut;

        /// <summary>
        /// current visible child of the Grid_EditorContent control
        /// </summary>
        private FrameworkElement _currentPage;

        // **************************************************************************************
        //  Initialization routines
        // **************************************************************************************
        /// <summary>
        /// Create, initialize the config dialog
        /// </summary>
        /// <param name="configurationFile"></param>
        public ConfigMain(string configurationFile)
        {
            // The DataContext is read right after InitializeComponent, so the markup must set it
            // to a CtxConfigMain. With any other type, `as` yields null and the Initialize call
            // below throws.
            InitializeComponent();

            _ctxMain = DataContext as CtxConfigMain;

            // start helper VM handling
            _ctxMain.Initialize(this, configurationFile);

            // Create a storyboard to contain the animation.
            _storyCurrentFade = new Storyboard();
            // The two storyboards are kept apart so that the fade-out of the old page and the
            // fade-in of the new one can be stopped on their own. Only the fade-out raises
            // Completed.
            _storyNewFade = new Storyboard();

            // Create a DoubleAnimation to fade the not selected option control
            _fadeIn = new DoubleAnimation
            {
                From = 0.0,
                To = 1.0,
                Duration = TimeSpan.FromSeconds(1)
            };

            // Create a DoubleAnimation to fade the not selected option control
            _fadeOut = new DoubleAnimation
            {
                From = 1.0,
                To = 0.0,
                Duration = TimeSpan.FromSeconds(1)
            };

            // Each storyboard holds exactly one animation, so Begin and Stop on a storyboard act
            // on that single fade.
            _storyNewFade.Children.Add(_fadeIn);
            _storyCurrentFade.Children.Add(_fadeOut);

            // Only the end of the fade-out matters, because that is when the faded page leaves the
            // grid.
            _storyCurrentFade.Completed += StoryCurrentFade_Completed;

            // Configure the animation's target.
            Storyboard.SetTargetProperty(_fadeIn, new PropertyPath(UIElement.OpacityProperty));
            // The animated property is fixed once here. ShowPage only swaps the target elements on
            // each page switch.
            Storyboard.SetTargetProperty(_fadeOut, new PropertyPath(UIElement.OpacityProperty));
        }

        /// <summary>
        /// If the current fading out seems to be completed, remove the faded element from Gui
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StoryCurrentFade_Completed(object sender, EventArgs e)
        {
            // get obj name
            var obj = (UIElement)Storyboard.GetTarget(_storyCurrentFade);

            // remove if still exist
            if (Grid_EditorContent.Children.Contains(obj))
                Grid_EditorContent.Children.Remove(obj);
        }


        // **************************************************************************************
        //  Logic routiens
        // **************************************************************************************
        /// <summary>
        /// Show the page object with a fade effect
        /// </summary>
        /// <param name="page"></param>
        private void ShowPage(FrameworkElement page)
        {
            // refresh old binding
            if (page != null)
            {
                // Setting the DataContext to null and back makes every binding on the page re-read
                // its source, so a reused editor page shows current values.
                var context = page.DataContext;
                page.DataContext = null;
                page.DataContext = context;
            }

            // stop possible animation activities
            _storyNewFade.Stop();
            // Both branches stop the running fade-out before its target changes. If there is a
            // current page, it also leaves the grid right here.
            if (_currentPage != null)
            {
                _storyCurrentFade.Stop();
                Grid_EditorContent.Children.Remove(_currentPage);
            }
            else
            {
                _storyCurrentFade.Stop();
            }

            // Backup & Set new control as the visible
            var oldPage = _currentPage;
            _currentPage = page;
            if (page != null)
            {
                // The opacity starts at 0 before the page joins the grid, so the page does not
                // flash at full opacity before the fade-in begins.
                _currentPage.Opacity = 0.0;
                Grid_EditorContent.Children.Add(page);
            }

            // set the fade in and out object
            Storyboard.SetTarget(_fadeOut, oldPage);
            // The storyboards are reused, so only their targets are set on each switch. A null
            // page clears the fade-in target.
            Storyboard.SetTarget(_fadeIn, page);

            // start fade animation in parallel if state is old
            if (oldPage != null) _storyCurrentFade.Begin();
            // The fade-in starts even when there was no previous page, so the first page fades in
            // alone.
            _storyNewFade.Begin();

            _currentPage = page;
        }


        // **************************************************************************************
        //  Event routines
        // **************************************************************************************

        /// <summary>
        /// (test) Command ist allways executable
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Command_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // These commands are always enabled. The Executed handlers check the parameter type
            // themselves and ignore anything that does not match.
            e.CanExecute = true;
        }


        /// <summary>
        /// If another node to edit is selected, display it
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TV_Config_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Selecting an item that is not a CtxNode keeps the current page. A node whose Editor
            // is null removes the current page without showing a new one.
            if (e.NewValue is CtxNode node) ShowPage(node.Editor);
        }

        /// <summary>
        /// Add a new job to the config if the class supports it
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddJob_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Only the two job topic nodes add jobs. Other node types and other parameters do
            // nothing.
            if (e.Parameter is CtxNode node)
                if (node.NodeType == NodeType.TopicOnStartupJobs)
                {
                    _ctxMain.AddNewOnStartupJob();
                }
                else if (node.NodeType == NodeType.TopicSyncJobs)
                {
                    _ctxMain.AddNewSyncJob();
                }
        }

        /// <summary>
        /// Delete an exist job from the config
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteJob_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Only a CtxJobBase parameter is deleted. Any other parameter is a no-op.
            if (e.Parameter is CtxJobBase job)
            {
                _ctxMain.DeleteJob(job);
            }
        }


        /// <summary>
        /// Cancel the config dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="re"></param>
        private void Btn_cancel_Click(object sender, RoutedEventArgs re)
        {
            // discard the changes - don't save it to the config
            DialogResult = false;
            // A false DialogResult makes ShowDialog return false to the caller, so the
            // configuration is not treated as changed.
            Close();
        }

        /// <summary>
        /// Close the config dialog and save the settings to the configuration file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="re"></param>
        private void Btn_Save_Click(object sender, RoutedEventArgs re)
        {
            // DialogResult is set only after SaveConfig returns. If it throws, the dialog stays
            // open with the edits, and the error is logged and shown to the user.
            try
            {
                _ctxMain.SaveConfig();
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                log.Error("Can't save configuration!", ex);
                MessageBox.Show("Can't save configuration!\n" + ex.Message, "ZRobocopy");
            }
        }
    }
}
