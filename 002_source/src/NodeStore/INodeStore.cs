using System;
using System.Collections.Generic;
using System.ServiceModel;
using Framework.Interfaces.Faults;
using Framework.Interfaces.Time;

namespace Framework.Interfaces.NodeStore
{
    /// <summary>
    /// Name and Namespace identify this contract on the wire, so changing either breaks clients
    /// built against the current values. Every operation declares SystemFault and BusinessFault, so
    /// clients see FaultException&lt;SystemFault&gt; or FaultException&lt;BusinessFault&gt; for
    /// declared faults. GetNodesByType takes no interval, while GetNodesByTypeAndInterval and
    /// GetNodesById both take an effective TimeInterval. AddNode and AddNodes return Node values,
    /// so take identifiers from the result rather than from the nodes sent. DeleteNode takes a
    /// single point in time rather than an interval, and DeleteAll takes no filter.
    /// </summary>
    [ServiceContract(Namespace = NamespaceInfo.NamespaceV1, Name = "NodeStoreService")]
    public interface INodeStore
    {
        /// <summary>
        /// Get nodes specified by a query
        /// </summary>
        /// <param name="query">The query containing search parameters</param>
        /// <returns>The nodes and their associated relations and attributes specified by the query</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        NodeStoreQueryResult GetNodesByQuery(NodeStoreQuery query);

        /// <summary>
        /// Get nodes specified by a node type
        /// </summary>
        /// <param name="nodeTypeRef">The reference to the requested node type</param>
        /// <returns>The nodes only from the requested node type</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        IEnumerable<Node> GetNodesByType(string nodeTypeRef);

        /// <summary>
        /// Get nodes from the service by a node type during given time interval
        /// </summary>
        /// <param name="nodeTypeRef">The reference to the requested node type</param>
        /// <param name="effectiveInterval">Time interval during which we are looking for nodes .</param>
        /// <returns>The nodes only from the requested node type</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        IEnumerable<Node> GetNodesByTypeAndInterval(string nodeTypeRef, TimeInterval effectiveInterval);

        /// <summary>
        /// Gets nodes for the nodeType list from the service by ids and time interval.
        /// </summary>
        /// <param name="nodeIds">The list of ids of nodes</param>
        /// <param name="effectiveInterval">Time interval during which we are looking for nodes .</param>
        /// <returns>Nodes for the list of ids</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        IEnumerable<Node> GetNodesById(IEnumerable<string> nodeIds, TimeInterval effectiveInterval);

        /// <summary>
        /// Add a node with relations and attributes to the store .
        /// </summary>
        /// <param name="node">The object to be added.</param>
        /// <returns>The identifier of the object being added. May be original or auto-increment.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        Node AddNode(Node node);

        /// <summary>
        /// Add nodes with relations and attributes to the store.
        /// </summary>
        /// <param name="nodes">The object to be added.</param>
        /// <returns>The identifiers of the objects being added. May be original or auto-increment.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        IEnumerable<Node> AddNodes(IEnumerable<Node> nodes);

        /// <summary>
        /// Delete a node from the node store .
        /// </summary>
        /// <param name="node">The node to delete</param>
        /// <param name="atTime">The point in time when the change occurs</param>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void DeleteNode(Node node, DateTimeOffset atTime);

        /// <summary>
        /// Delete all the nodes
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void DeleteAll();
    }
}
