/*
 * Code-behind for the description page of the sync jobs group. It binds a CtxNode from the XAML
 * DataContext into the tree under the given parent with the given node type.
 */
using De.Selveria.ZRobocopy.Gui.Config.Context;
using System.Windows.Controls;

namespace De.Selveria.ZRobocopy.Gui.Config
{
    /// <summary>
    /// Interaction logic for UCSyncJobsDescription.xaml
    /// </summary>
    public partial class UCSyncJobsDescription : UserControl
    {
        private CtxNode _context;

        public CtxNode MyContext
        {
            get { return _context; }
        }

        public UCSyncJobsDescription(CtxNode parent, NodeType nodeType)
        {
            InitializeComponent();
            _context = DataContext as CtxNode;
            // If the DataContext is not a CtxNode, the cast leaves _context null and this line
            // throws.
            _context.NodeInitialize(this, parent, nodeType);
        }
    }
}
