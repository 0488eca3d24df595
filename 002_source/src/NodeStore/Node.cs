using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Framework.Interfaces.Time;

namespace Framework.Interfaces.NodeStore
{
    /// <summary>
    /// Represents a query retult from the data source.
    /// </summary>
    public class NodeStoreQueryResult
    {
        /// <summary>
        /// The resulting sorted nodes
        /// </summary>
        public IEnumerable<Node> OrderedNodes { get; set; }

        /// <summary>
        /// total number of nodes
        /// </summary>
        public int TotalNodes { get; set; }
    }

    /// <summary>
    /// Encapsulates a query for nodes from the node store.
    /// </summary>
    public class NodeStoreQuery
    {
        /// <summary>
        /// Initializes an instance of the <see cref="NodeStoreQuery"/> in an all-time range.
        /// </summary>
        public NodeStoreQuery()
        {
            // Defaults cover every time, ascending order and no node type filter. StringFilters
            // and BooleanFilters are left null, so readers of a fresh query see null rather than
            // an empty dictionary.
            TimeRange = NodeTime.AllTime;
            SortAscending = true;
            NodeTypes = new List<string>();
        }

        /// <summary>
        /// Gets or sets the list of nodes that should be returned by this query. This filter is
        /// applied prior to other filter parameters.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public System.Collections.Generic.IList<string> NodeTypes { get; set; }
        
        /// <summary>
        /// Gets or sets the time range this query is restricted to.  This filter is uses a logical
        /// OR against attribute times, so a node that has an attribute in range will count as being in range.
        /// </summary>
        public TimeInterval TimeRange { get; set; }

        /// <summary>
        /// Gets or sets the start node index used for paging.
        /// </summary>
        public int OrderedStartNodeIndex { get; set; }

        /// <summary>
        /// Gets or sets the number of nodes requested
        /// </summary>
        public int RequestedNodeCount { get; set; }

        /// <summary>
        /// Gets or sets the node attribute to use when sorting the query results.
        /// </summary>
        public string SortAttribute { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the sorted nodes are to be in ascending order.
        /// </summary>
        public bool SortAscending { get; set; }

        /// <summary>
        /// Gets or sets a list of string node filters to use for library searching.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public System.Collections.Generic.Dictionary<string, string> StringFilters { get; set; }

        /// <summary>
        /// Gets or sets a list of boolean node filters to use for library searching.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public System.Collections.Generic.Dictionary<string, bool> BooleanFilters { get; set; }
    }

    /// <summary>
    /// Represents a node graph.
    /// </summary>
    [DataContract(
        Namespace = "http://application-modules.com/power/services/2012/01/NodeStore",
        Name = "Node")]
    public class Node
    {
        /// <summary>
        /// DataContractSerializer does not run constructors or field initializers, so this list can
        /// be null after deserialization; the Attributes getter creates a new one in that case.
        /// </summary>
        private ICollection<NodeProperty> _attributes = new List<NodeProperty>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Node"/> class with no attributes and no id.
        /// </summary>
        public Node()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Node"/> class with the specified id.
        /// </summary>
        /// <param name="nodeId">the id of the node for this instance.</param>
        public Node(string nodeId)
        {
            Id = nodeId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Node"/> class that is a copy of the provided node.
        /// Updates to the returned instance will not affect the original instance.
        /// </summary>
        /// <param name="original">The original instance to copy attributes from.</param>
        public Node(Node original)
        {
            // A null source throws instead of producing an empty node.
            if (original == null) throw new System.ArgumentNullException(nameof(original));
            Id = original.Id;
            // EffectiveInterval is copied only when present; otherwise the copy keeps null rather
            // than sharing or inventing an interval.
            if (original.EffectiveInterval != null) EffectiveInterval = new TimeInterval(original.EffectiveInterval);
            _attributes = new List<NodeProperty>();
            // Each attribute goes through the NodeProperty copy constructor instead of being added
            // by reference. This is what keeps attribute edits on the copy away from the original.
            foreach (var node in original.Attributes)
                Attributes.Add(new NodeProperty(node));
        }

        /// <summary>
        /// Gets the unique identifier for this node.
        /// </summary>
        [DataMember(Name = "Id", Order = 0)]
        public string Id { get; set; }

        /// <summary>
        /// Gets the collection of attributes for this node.
        /// </summary>
        [DataMember(Name = "Attributes", Order = 0)]
        public ICollection<NodeProperty> Attributes => _attributes ?? (_attributes = new List<NodeProperty>());

        /// <summary>
        /// Gets a <see cref="TimeInterval"/> that defines the local effective period of this
        /// node's attribute set.  This comes from the node tree alone, timestamps on the attributes etc. does not factor into this time value.
        /// </summary>
        [DataMember(Name = "EffectiveInterval", Order = 0)]
        public TimeInterval EffectiveInterval { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            // A node with a null Id still prints, as "<unidentified>", so logging a partly built
            // node does not throw.
            return Id ?? "<unidentified>";
        }
    }
}
