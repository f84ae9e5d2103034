/*
 * Code-behind for the global settings editor. It takes its CtxGlobal from the DataContext created
 * by the XAML and initializes it with the parent node and loaded config. The register and
 * unregister buttons both call AutostartLink. Hyperlinks open in the system's default handler.
 */
using De.Selveria.ZRobocopy.Gui.Config.Context;
using De.Selveria.ZRobocopy.Xml.Config;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace De.Selveria.ZRobocopy.Gui.Config
{
    /// <summary>
    /// Interaction logic for UCConfigGlobal.xaml
    /// </summary>
    public partial class UCConfigGlobal : UserControl
    {
        private readonly CtxGlobal _context;

        public CtxGlobal MyContext
        {
            get { return _context; }
        }

        public UCConfigGlobal(CtxNode parent, XmlRobocopyConfig xmlRobocopyConfig)
        {
            InitializeComponent();
            // The cast yields null if the XAML DataContext is not a CtxGlobal, and the next call
            // would then throw.
            _context = DataContext as CtxGlobal;
            _context.Initialize(this, parent, xmlRobocopyConfig);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            // Marking the event handled stops the hyperlink from also navigating inside WPF.
            e.Handled = true;
        }

        private void BtnRegister_Click(object sender, RoutedEventArgs e)
        {
            _context.AutostartLink(true);
        }

        private void BtnUnregister_Click(object sender, RoutedEventArgs e)
        {
            _context.AutostartLink(false);
        }
    }
}
