using System.Diagnostics;
using System.Windows.Navigation;
using De.Selveria.ZRobocopy.Gui.Info.Context;
using De.Selveria.ZRobocopy.Robo;

namespace De.Selveria.ZRobocopy.Gui.Info
{
    /// <summary>
    /// Interaction logic for InfoWindow.xaml
    /// </summary>
    public partial class InfoWindow
    {
        public InfoWindow(ZRobocopyRoot zRobocopyRoot)
        {
            InitializeComponent();

            (DataContext as CtxInfo).Initialize(zRobocopyRoot);
        }

        /// <summary>
        /// Event handler for the link to the project page 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
