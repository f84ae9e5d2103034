/*
 * Code-behind for the job log list, whose row selection sets the console text on the window's
 * context.
 */
using De.Selveria.ZRobocopy.Gui.Main.Context;
using System.Windows;
using System.Windows.Controls;

namespace De.Selveria.ZRobocopy.Gui.Main
{
    /// <summary>
    /// Interaction logic for UcJobLogListView.xaml
    /// </summary>
    public partial class JobLogListView : UserControl
    {
        public JobLogListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only a selected row holding a CtxLogItem counts; the DataContext must be a
        /// CtxMainWindow, whose ConsoleOutput then shows that entry's console log.
        /// </summary>
        internal void LvLogEntriesSelect(object sender, RoutedEventArgs e)
        {
            if (sender is ListViewItem row && row.IsSelected && row.Content is CtxLogItem item)
            {
                CtxMainWindow ctx = (CtxMainWindow)DataContext;
                ctx.ConsoleOutput = item.ConsoleOutput;
            }

        }





    }
}
