using System.Windows.Controls;

namespace De.Selveria.ZRobocopy.Gui.TrayBallon
{
    /// <summary>
    /// Tray balloon that says ZRobocopy runs hidden in the system tray
    /// </summary>
    public partial class TrayBalloonStartup : UserControl
    {
        public TrayBalloonStartup()
        {
            // Only the markup is loaded; no DataContext is set here.
            InitializeComponent();
        }
    }
}
