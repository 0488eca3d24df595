using System.Collections.Generic;
using System.ServiceModel;
using Framework.Interfaces.Faults;
using Framework.Interfaces.NodeStore;
using Framework.Interfaces.Time;

namespace Framework.Interfaces.Hierarchy
{
    /// <summary>
    /// WCF service contract for interacting with the hierarchy service
    /// </summary>
    [ServiceContract(Namespace = NamespaceInfo.NamespaceV1, Name = "HierarchyNavigator")]
    public interface IHierarchyNavigator
    {
        /// <summary>
        /// Get the root nodes by specifying the hierarchy view
        /// </summary>
        /// <param name="viewName">Name of the hierarchy view</param>
        /// <returns>The root nodes of the hierarchy</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        ICollection<HierarchyViewNode> GetRootNodesForAllTime(string viewName);

        /// <summary>
        /// Get the root nodes at a specific interval in time by specifying the hierarchy view
        /// </summary>
        /// <param name="viewName">Name of the hierarchy view</param>
        /// <param name="effectiveTime">The hierarchy at this time interval</param>
        /// <returns>The root nodes of the hierarchy at a specific interval in time</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        ICollection<HierarchyViewNode> GetRootNodes(string viewName, TimeInterval effectiveTime);

        /// <summary>
        /// Get the child nodes of a provided node.
        /// </summary>
        /// <param name="parentViewNode">The node to find children for</param>
        /// <returns>All the children nodes of the parent node</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        ICollection<HierarchyViewNode> GetChildNodes(HierarchyViewNode parentViewNode);

        /// <summary>
        /// Get the devices asocciated with this node during the requested interval
        /// </summary>
        /// <param name="node">The node for which child devices are requested</param>
        /// <param name="effectiveInterval">the interval for which child devices are requested</param>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        IEnumerable<NodeDevice> GetNodeDevices(Node node, TimeInterval effectiveInterval);


        /// <summary>
        /// Get the meters asocciated with this node during the requested interval
        /// </summary>
        /// <param name="node">The node for which child meters are requested</param>
        /// <param name="effectiveInterval">the interval for which child meters are requested</param>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        IEnumerable<NodeMeter> GetNodeMeters(Node node, TimeInterval effectiveInterval);

        /// <summary>
        /// Retrieve node information from a collection of hierarchy view contexts.  All hierarchy
        /// view contexts will be retrieved for all times.
        /// </summary>
        /// <param name="hierarchyViewNodeContextList">The list of hierarchy view contexts to retrieve</param>
        /// <returns>A HierarchyViewNode for each hierarchy view context provided.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        ICollection<HierarchyViewNode> GetNodesFromContext(IEnumerable<string> hierarchyViewNodeContextList);

        /// <summary>
        /// Get the node at the specified interval
        /// </summary>
        /// <param name="node"> The node for which to retrieve the version at a specific time</param>
        /// <returns>The node at the specified interval</returns>
        [OperationContract]
        [FaultContract(typeof (SystemFault))]
        [FaultContract(typeof (BusinessFault))]
        HierarchyViewNode GetViewNodeForInterval(HierarchyViewNode node, TimeInterval effectiveInterval);

        /// <summary>
        /// Get the hierarchy tree of display nodes by specifying the hierarchy view.
        /// </summary>
        /// <param name="viewName">Name of the hierarchy view</param>
        /// <returns>The root nodes of the hierarchy properly nested to reflect the hierarchy</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        IEnumerable<DisplayNode> GetNodeTreeForAllTime(string viewName);

        /// <summary>
        /// Get the hierarchy tree of display nodes by specifying the hierarchy view filtered by authorizations
        /// </summary>
        /// <param name="viewName">Name of the hierarchy view</param>
        /// <param name="authorizationIdentityId">The identifier of the identty that authorization should be checked against</param>
        /// <returns>The root nodes of the hierarchy properly nested to reflect the hierarchy</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        IEnumerable<DisplayNode> GetNodeTreeFilteredForAllTime(string viewName, string authorizationIdentityId);

        /// <summary>
        /// Get the hierarchy tree of display nodes by specifying the hierarchy view filtered by authorizations
        /// </summary>
        /// <param name="viewName">Name of the hierarchy view</param>
        /// <param name="authorizationIdentityId">The identifier of the identty that authorization should be checked against</param>
        /// <returns>The root nodes of the hierarchy properly nested to reflect the hierarchy</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        IEnumerable<DisplayNode> GetNodeTreeFilteredForAllTimeWithTopicInformation(string viewName, string authorizationIdentityId);


        /// <summary>
        /// Get the hierarchy tree of display nodes by specifying the hierarchy view
        /// at the specified time
        /// </summary>
        /// <param name="viewName">Name of the hierarchy view</param>
        /// <param name="effectiveInterval">The effective interval to get the hierarchy view for</param>
        /// <returns>The root nodes of the hierarchy at the specified interval properly nested to reflect the hierarchy</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        IEnumerable<DisplayNode> GetNodeTree(string viewName, TimeInterval effectiveInterval);

        /// <summary>
        /// Get the hierarchy tree of display nodes filtered by authorizations
        /// by specifying the hierarchy view
        /// at the specified time
        /// </summary>
        /// <param name="viewName">Name of the hierarchy view</param>
        /// <param name="authorizationIdentityId">The identifier of the identty that authorization should be checked against</param>
        /// <param name="effectiveInterval">The effective interval to get the hierarchy view for</param>
        /// <returns>The root nodes of the hierarchy at the specified interval properly nested to reflect the hierarchy</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        IEnumerable<DisplayNode> GetNodeTreeFiltered(string viewName, string authorizationIdentityId, TimeInterval effectiveInterval);

        /// <summary>
        /// Get the hierarchy tree of display nodes filtered by authorizations
        /// by specifying the hierarchy view
        /// at the specified time
        /// </summary>
        /// <param name="viewName">Name of the hierarchy view</param>
        /// <param name="authorizationIdentityId">The identifier of the identty that authorization should be checked against</param>
        /// <param name="effectiveInterval">The effective interval to get the hierarchy view for</param>
        /// <returns>The root nodes of the hierarchy at the specified interval properly nested to reflect the hierarchy</returns>
        [OperationContract]
        [FaultContract(typeof (SystemFault))]
        [FaultContract(typeof (BusinessFault))]
        IEnumerable<DisplayNode> GetNodeTreeFilteredWithTopicInformation(string viewName, string authorizationIdentityId, TimeInterval effectiveInterval);


        /// <summary>
        /// Retrieve node information and all its children.
        /// </summary>
        /// <param name="context">The hierarchy view context to retrieve</param>
        /// <returns>A HierarchyViewNode for the hierarchy view context provided.</returns>
        /// <remarks>In addition to the hierarchy view node, the node will have its children populated at each level</remarks>
        [OperationContract]
        [FaultContract(typeof (SystemFault))]
        [FaultContract(typeof (BusinessFault))]
        HierarchyViewNode GetHierarchyViewNodeWithChildren(string context);
    }
}
