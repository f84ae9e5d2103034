/*
 * Defines the node kinds of the configuration tree and the base node that every tree entry derives
 * from. A node carries a caption, an editor element, expand and select flags and a collection of
 * children. NodeInitialize attaches a node by adding it to its parent's Items, so the tree is
 * built from the children upward. GetRoot follows Parent links to the nearest CtxConfigMain.
 */
namespace De.Selveria.ZRobocopy.Gui.Config.Context
{
    using System.Collections.ObjectModel;
    using System.Windows;

    /// <summary>
    /// Kinds of tree entry. NodeInitialize stores the kind on the node.
    /// </summary>
    public enum NodeType
    {
        GlobalConfig,
        TopicSyncJobs,
        TopicOnStartupJobs,
        JobOnStartup,
        JobSync,
        Root
    }

    public class CtxNode : Helper.ContextBase
    {
        private string _caption;
        private FrameworkElement _editor;
        private bool _isExpanded;
        private CtxNode _parent;
        private NodeType _nodeType;
        private bool _isSelected;


        #region Properties

        /// <summary>
        /// The caption shown for the node, backed by _caption.
        /// </summary>
        public string Name
        {
            get
            {
                return _caption;
            }
            set
            {
                if (value == _caption)
                {
                    return;
                }

                _caption = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public FrameworkElement Editor
        {
            get
            {
                return _editor;
            }
            // Raises no change notice, unlike the other setters.
            set
            {
                if (_editor == value)
                {
                    return;
                }

                _editor = value;
            }
        }

        public ObservableCollection<CtxNode> Items { get; } = new ObservableCollection<CtxNode>();

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                if (_isExpanded == value)
                {
                    return;
                }

                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set 
            {
                if(_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }


        /// <summary>
        /// Assigns without an equality check and raises no notice.
        /// </summary>
        public NodeType NodeType
        {
            get
            {
                return _nodeType;
            }
            set
            {
                _nodeType = value;
            }
        }

        /// <summary>
        /// Read-only. Only NodeInitialize sets it.
        /// </summary>
        public CtxNode Parent
        {
            get
            {
                return _parent;
            }
        }

        #endregion

        public CtxNode()
            : base()
        {
        }

        /// <summary>
        /// Recursive walk that starts at this node, or at the node passed in. The node itself
        /// counts if it is a CtxConfigMain. The walk returns null when no ancestor is one.
        /// </summary>
        public CtxConfigMain GetRoot(CtxNode node = null)
        {
            if(node == null)
            {
                node = this; 
            }

            if(node is CtxConfigMain result)
            {
                return result;
            }

            if (node.Parent != null)
            {
                return GetRoot(node.Parent);
            }

            return null;
        }

        public void NodeInitialize(FrameworkElement editor, CtxNode parent, NodeType nodeType)
        {
            _parent = parent;
            _editor = editor;
            _nodeType = nodeType;
            // Goes through the setter, so the tree view is told to expand the node.
            IsExpanded = true;

            if (_parent != null)
            {
                // A node with a null parent stays detached, as a tree root would.
                _parent.Items.Add(this);
            }
        }
    }
}
