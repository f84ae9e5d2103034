using System.Windows.Controls;
using De.Selveria.ZRobocopy.Robo.Jobs;

namespace De.Selveria.ZRobocopy.Gui.TrayBallon
{
    /// <summary>
    /// Tray balloon that shows a log entry
    /// </summary>
    public partial class TrayBalloon : UserControl
    {
        public TrayBalloon()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The log entry to show
        /// </summary>
        public RobocopyLogEntry LoggerEntry
        {
            // The entry is the DataContext, so the XAML binds to its members. Any other
            // DataContext reads back as null.
            get => DataContext as RobocopyLogEntry;
            set => DataContext = value;
        }
    }
}
