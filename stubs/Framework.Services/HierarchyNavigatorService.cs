// Stands in for the product's hierarchy navigator service (IHierarchyNavigator), which is not in this tree: it serves the
// view nodes, node devices and node meters that the test or example gives it.
namespace Framework.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Framework.Interfaces.Hierarchy;
    using Framework.Interfaces.NodeStore;
    using Framework.Interfaces.Time;

    /// <summary>
    /// The hierarchy navigator operations that Framework.Common calls. A view node is known by its context;
    /// its children, devices and meters are those added for it.
    /// </summary>
    public class HierarchyNavigatorService : IHierarchyNavigator
    {
        private readonly Dictionary<string, List<HierarchyViewNode>> _children = new Dictionary<string, List<HierarchyViewNode>>();
        private readonly Dictionary<string, List<NodeDevice>> _devices = new Dictionary<string, List<NodeDevice>>();
        private readonly Dictionary<string, List<NodeMeter>> _meters = new Dictionary<string, List<NodeMeter>>();

        /// <summary>Adds child view nodes under the view node of the given context.</summary>
        public void AddChildren(string parentContext, params HierarchyViewNode[] children)
        {
            Get(_children, parentContext).AddRange(children);
        }

        /// <summary>Adds devices to the node of the given id.</summary>
        public void AddDevices(string nodeId, params NodeDevice[] devices)
        {
            Get(_devices, nodeId).AddRange(devices);
        }

        /// <summary>Adds meters (virtual nodes with their own devices) to the node of the given id.</summary>
        public void AddMeters(string nodeId, params NodeMeter[] meters)
        {
            Get(_meters, nodeId).AddRange(meters);
        }

        /// <summary>The view node, for the interval, with its children not populated.</summary>
        public HierarchyViewNode GetViewNodeForInterval(HierarchyViewNode node, TimeInterval effectiveInterval)
        {
            return Copy(node, effectiveInterval);
        }

        /// <summary>The children added for the view node, for the view node's interval.</summary>
        public ICollection<HierarchyViewNode> GetChildNodes(HierarchyViewNode parentViewNode)
        {
            return Get(_children, parentViewNode.Context).Select(child => Copy(child, parentViewNode.EffectiveTime)).ToList();
        }

        public IEnumerable<NodeDevice> GetNodeDevices(Node node, TimeInterval effectiveInterval)
        {
            return Get(_devices, node.Id).ToList();
        }

        public IEnumerable<NodeMeter> GetNodeMeters(Node node, TimeInterval effectiveInterval)
        {
            return Get(_meters, node.Id).ToList();
        }

        private static HierarchyViewNode Copy(HierarchyViewNode node, TimeInterval effectiveInterval)
        {
            return new HierarchyViewNode
            {
                DisplayName = node.DisplayName,
                ViewName = node.ViewName,
                Context = node.Context,
                Node = node.Node,
                EffectiveTime = effectiveInterval
            };
        }

        private static List<T> Get<T>(Dictionary<string, List<T>> map, string key)
        {
            List<T> list;
            if (!map.TryGetValue(key, out list))
            {
                list = new List<T>();
                map.Add(key, list);
            }

            return list;
        }

        public ICollection<HierarchyViewNode> GetRootNodesForAllTime(string viewName) { throw new NotSupportedException(); }

        public ICollection<HierarchyViewNode> GetRootNodes(string viewName, TimeInterval effectiveTime) { throw new NotSupportedException(); }

        public ICollection<HierarchyViewNode> GetNodesFromContext(IEnumerable<string> hierarchyViewNodeContextList) { throw new NotSupportedException(); }

        public IEnumerable<DisplayNode> GetNodeTreeForAllTime(string viewName) { throw new NotSupportedException(); }

        public IEnumerable<DisplayNode> GetNodeTreeFilteredForAllTime(string viewName, string authorizationIdentityId) { throw new NotSupportedException(); }

        public IEnumerable<DisplayNode> GetNodeTreeFilteredForAllTimeWithTopicInformation(string viewName, string authorizationIdentityId) { throw new NotSupportedException(); }

        public IEnumerable<DisplayNode> GetNodeTree(string viewName, TimeInterval effectiveInterval) { throw new NotSupportedException(); }

        public IEnumerable<DisplayNode> GetNodeTreeFiltered(string viewName, string authorizationIdentityId, TimeInterval effectiveInterval) { throw new NotSupportedException(); }

        public IEnumerable<DisplayNode> GetNodeTreeFilteredWithTopicInformation(string viewName, string authorizationIdentityId, TimeInterval effectiveInterval) { throw new NotSupportedException(); }

        public HierarchyViewNode GetHierarchyViewNodeWithChildren(string context) { throw new NotSupportedException(); }
    }
}
