/*
 * Lets view models raise PropertyChanged so bound views refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace De.Selveria.ZRobocopy.Gui.Helper
{
    /// <summary>
    /// Base class for all view models
    /// </summary>
    public class ContextBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Called without an argument, the calling member's name fills propertyName, so setters
        /// pass nothing.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
