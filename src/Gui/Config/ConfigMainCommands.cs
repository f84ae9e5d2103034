using System.Windows.Input;

namespace De.Selveria.ZRobocopy.Gui.Config
{
    /// <summary>
    /// Action commands for the config dialog
    /// </summary>
    public static class ConfigMainCommands
    {
        /// <summary>
        /// Add new sync or job
        /// </summary>
        public static readonly RoutedUICommand AddJob 
            = new RoutedUICommand ( "Add a new job", "AddJob", typeof(ConfigMain));
    }
}
