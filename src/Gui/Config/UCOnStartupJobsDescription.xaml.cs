/*
 * Code-behind for the description page of the on-startup jobs group. It gets a CtxNode from its
 * XAML DataContext and registers it in the tree with the given parent and node type.
 */
using De.Selveria.ZRobocopy.Gui.Config.Context;
using System.Windows.Controls;

namespace De.Selveria.ZRobocopy.Gui.Config
{
    /// <summary>
    /// Interaction logic for UCOnStartupJobsDescription.xaml
    /// </summary>
    public partial class UCOnStartupJobsDescription : UserControl
    {
        private CtxNode _context;

        public CtxNode MyContext
        {
            get { return _context; }
        }

        public UCOnStartupJobsDescription(CtxNode parent, NodeType nodeType)
        {
            InitializeComponent();
            _context = DataContext as CtxNode;
            // NodeInitialize needs the DataContext to be a CtxNode. Otherwise _context is null and
            // this call throws.
            _context.NodeInitialize(this, parent, nodeType);
        }
    }
}
