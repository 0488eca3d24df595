namespace Framework.Interfaces.Hierarchy
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using Interfaces.NodeStore;
    using Interfaces.Time;

    /// <summary>
    /// Represents a node in a <see cref="HierarchyView"/>.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://application-modules.com/power/services/2012/01/Hierarchy", Name = "HierarchyViewNode")]
    public class HierarchyViewNode
    {
        #region Fields
        /// <summary>
        /// Null means the children were never loaded, which is different from an empty list.
        /// </summary>
        private Collection<HierarchyViewNode> _children;

        /// <summary>
        /// Kept together with _children by the ChildrenPopulated setter.
        /// </summary>
        private bool _childrenPopulated;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="HierarchyViewNode"/> class.
        /// </summary>
        public HierarchyViewNode()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HierarchyViewNode"/> class by copying another instance.
        /// </summary>
        /// <param name="node">Instance of <see cref="HierarchyViewNode"/> to copy.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="node"/> is <see langword="null"/></exception>
        public HierarchyViewNode(HierarchyViewNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            DisplayName = node.DisplayName;
            ViewName = node.ViewName;
            // Strings and EffectiveTime are assigned, not cloned. Node goes through its own copy
            // constructor.
            Context = node.Context;
            EffectiveTime = node.EffectiveTime;

            Node = new Node(node.Node);

            if (node.Children != null)
            {
                // Setting the flag first creates the empty collection that the loop adds to. A
                // null source leaves the copy unpopulated.
                ChildrenPopulated = true;
                foreach (HierarchyViewNode child in node.Children)
                {
                    // Recursive, so the whole subtree is copied.
                    Children.Add(new HierarchyViewNode(child));
                }
            }
        }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        [DataMember(Name = "DisplayName", Order = 0)]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the name of the view.
        /// </summary>
        [DataMember(Name = "ViewName", Order = 0)]
        public string ViewName { get; set; }

        /// <summary>
        /// Gets or sets the associated <see cref="Node"/>.
        /// </summary>
        [DataMember(Name = "Node", Order = 0)]
        public Node Node { get; set; }

        /// <summary>
        /// Gets or sets the context for this view.
        /// </summary>
        [DataMember(Name = "Context", Order = 0)]
        public string Context { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="TimeInterval"/> associated with this node.
        /// </summary>
        [DataMember(Name = "EffectiveTime", Order = 0)]
        public TimeInterval EffectiveTime { get; set; }

        /// <summary>
        /// Gets if the children of this view node are populated.
        /// </summary>
        [DataMember(Name = "ChidrenPopulated", Order = 0)]
        public bool ChildrenPopulated 
        {
            get
            {
                return _childrenPopulated;
            }

            set
            {
                // Setting true guarantees a non-null collection. Setting false throws away any
                // loaded children. Children carries no Order, so the data contract serializer
                // assigns it before the Order = 0 members. A false flag read afterwards drops the
                // list just deserialized.
                _childrenPopulated = value;
                if (_childrenPopulated && _children == null)
                {
                    _children = new Collection<HierarchyViewNode>();
                }
                
                if (!_childrenPopulated && _children != null)
                {
                    _children = null;
                }
            }
        }

        /// <summary>
        /// Gets children of this view node.
        /// </summary>
        /// <remarks>
        /// If this property is <see langword="null"/>, the children have not
        /// been populated. Use the <see cref="ChildrenPopulated"/> boolean to determine
        /// if the children have been populated.
        /// </remarks>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Required to use the existing serialization method.")]
        [DataMember(Name = "Children")]
        public Collection<HierarchyViewNode> Children 
        {
            get
            {
                return _children;
            }

            set
            {
                // Assigning here leaves ChildrenPopulated unchanged. Callers must keep the two
                // consistent.
                _children = value;
            }
        }

        /// <summary>
        /// Returns a string representation of this instance.
        /// </summary>
        /// <returns>A string representation of this instance.</returns>
        public override string ToString()
        {
            // Placeholder keeps ToString non-null for unnamed nodes.
            return DisplayName ?? "<not named>";
        }

        /// <summary>
        /// Adds a child to this instance.
        /// </summary>
        /// <param name="hierarchyViewNode">Child to add.</param>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="hierarchyViewNode"/> is <see langword="null"/>.</exception>
        public void AddChild(HierarchyViewNode hierarchyViewNode)
        {
            if (hierarchyViewNode == null)
            {
                throw new ArgumentNullException("hierarchyViewNode");
            }

            // Creates the list even when the flag was false, so the first child can be added to an
            // unpopulated node.
            if (_children == null)
            {
                _children = new Collection<HierarchyViewNode>();
            }

            _children.Add(hierarchyViewNode);

            // Set after the add: the setter only creates a list when it is null, so the child just
            // added is kept.
            ChildrenPopulated = true;
        }
    }
}
