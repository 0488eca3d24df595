using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Framework.Common.Hierarchy;
using Framework.Interfaces.Hierarchy;
using Framework.Interfaces.NodeStore;

namespace Framework.Common.Calculation.Requests
{
    /// <summary>
    /// The Request Builder creates a DataRequest object to populate itself.
    /// </summary>
    public class HierarchyRollupRequestBuilder : HierarchyRequestBuilderBase
    { 
        /// <summary>
        /// Every column name that gets a child list is pushed here exactly once. Popping builds the
        /// columns in reverse order of registration.
        /// </summary>
        private readonly Stack<string> _calculatedColumnStack = new Stack<string>();
        /// <summary>
        /// Holds device display names that are not hidden under a meter, plus meter column names.
        /// It is read when flagging device and calculated columns as top-level.
        /// </summary>
        private readonly IList<string> _topLevelChildren = new List<string>();
        /// <summary>
        /// Maps a parent column name to (child column name, weight) pairs. Weights are kept as
        /// invariant-culture strings for the expression builder.
        /// </summary>
        private readonly Dictionary<string, List<Tuple<string, string>>> _parentChildMap = new Dictionary<string, List<Tuple<string, string>>>();
        /// <summary>
        /// Keyed by view node Context, so a context seen again reuses its column name and does not
        /// advance _nodeCounter again.
        /// </summary>
        private readonly Dictionary<string, string> _viewNodeColumnNames = new Dictionary<string, string>();

        /// <summary>
        /// Shared suffix counter for virtual node columns and non-root node columns. It only grows,
        /// which keeps generated names unique within one builder.
        /// </summary>
        private int _nodeCounter;
        private IHierarchyNavigator _navigator;

        protected override void CreateHierarchyNodeRequest(IHierarchyNavigator navigator)
        {
            // Kept so the ProcessNode callback, which receives only the visit argument, can query
            // devices and meters.
            _navigator = navigator;

            var visitor = new HierarchyNodeVisitor(navigator, ProcessNode);
            visitor.VisitNodes(ViewNode);

            // Second build the calculated columns
            CreateCalculatedColumns();
        }

        private void CreateCalculatedColumns()
        {
            while (_calculatedColumnStack.Count > 0)
            {
                var columnName = _calculatedColumnStack.Pop();
                var childFormulae = GetChildColumnList(columnName);
                var builder = new HierarchyRollupExpressionBuilder { Aggregation = AggregationType };

                foreach (var dev in childFormulae)
                {
                    // Each child enters the expression by its alias together with its weight
                    // string.
                    var alias = RequestColumn.GetColumnAlias(dev.Item1);
                    builder.Add(alias, dev.Item2);
                }

                var expression = builder.GetExpression();
                var calcRc = new CalculatedRequestColumn(columnName, expression);
                if (_topLevelChildren.Contains(columnName))
                {
                    calcRc.IsTopLevelChild = true;
                }

                Request.AddRequestColumn(calcRc);
            }
        }

        /// <summary>
        /// Parse the node tree and create data requests for node devices. Except for one special case for topLevelChildren (described below),
        /// node devices are not added to the request.Instead the included RequestColumns have an associated Aliased name that refers to the node device.
        ///
        /// The structure is generally:
        /// CalculatedRequestColumn FacilityA =  ((NodeA(Meter1)+NodeA(Meter2))/2) + ((NodeB(Meter3)+NodeE(Meter3Bis))/2)
        ///
        /// Where NodeA(Meter1) is not actually passed into the request as a DeviceRequestColumn, nor is it queried from the database. Instead
        /// FacilityA is propagated with data from Meter1 manually, by setting the first and last data points to a value derived from the general
        /// request context (a Topic in this case). In contrast, FacilityA is a calculated request column, which will be handled by the query service
        /// which retrieves the necessary data from the database.
        ///
        /// Specific exceptions:
        /// There are a couple of cases where we want to add a normal data request column to a DataRequest rather than a CalculatedRequestColumn. The
        /// list of such device names is topLevelChildren and the conditions where we want to add the normal request column are:
        /// 1. The devices are immediatly available so that we do not need to do any recursion into the node tree and...
        /// 2. We do not need to do aggregation if it is specified.
        /// 3. Also in the case of a VirtualNode with one device, a rollup makes no sense, so we want to treat the device as if it were actually a node,
        /// not as we normally deal with NodeDevices by constructing alias'ed RequestColumns.
        /// </summary>
        /// <param name="argument">HierarchyVisitArgument containing the information about the current ViewNode</param>
        private void ProcessNode(HierarchyVisitArgument argument)
        {
            var columnName = CreateNodeColumn(argument.ViewNode);

            var nodeDevices = _navigator.GetNodeDevices(argument.ViewNode.Node, argument.ViewNode.EffectiveTime);

            if (nodeDevices.Any())
            {
                // Get the Meters for ViewNode and dein. These meters' node devices will not be recorded in this column.
                // Find any meters that may be in current list of node devices and add only those to _topLevelChildren
                var nodeMeters = _navigator.GetNodeMeters(argument.ViewNode.Node, argument.ViewNode.EffectiveTime);

                // Devices are compared as their ToString() forms, both here and for the meter
                // devices below.
                var deviceNames = nodeDevices.Select(d => d.ToString()).ToList();

                IList<string> hiddenChildren = new List<string>();

                // Devices that belong to a node meter are hidden. They are counted under the
                // meter's own column instead of as top-level children.
                nodeMeters.SelectMany(nm => nm.NodeDevices.Select(nd => nd.ToString()))
                          .ToList()
                          .ForEach(dn => { hiddenChildren.Add(dn); });

                // This must run before CreateDeviceRequestColumns, which reads _topLevelChildren
                // to flag top-level device columns.
                deviceNames.Except(hiddenChildren).ToList().ForEach(_topLevelChildren.Add);

                var deviceList = CreateDeviceRequestColumns(nodeDevices);
                AddChildColumns(columnName, deviceList);

                foreach (var nodeMeter in nodeMeters)
                {
                    // Each meter gets its own virtual column, even if two meters share a node
                    // name, because of the counter suffix.
                    var meterColumnName = CreateVirtualNodeColumn(nodeMeter.Node);
                    _topLevelChildren.Add(meterColumnName);

                    var meterDeviceList = CreateDeviceRequestColumns(nodeMeter.NodeDevices);
                    AddChildColumns(meterColumnName, meterDeviceList);
                }

                //Finish node visiting if node is handled
                argument.FinishBranch = true;
            }

            // The parent link is added whether or not the node had devices, so every visited node
            // feeds its parent's rollup.
            var parent = GetParentViewNode(argument);
            if (parent != null)
            {
                var parentName = GetColumnName(parent);
                AddNodeToParentColumn(parentName, columnName);
            }
        }

        private static HierarchyViewNode GetParentViewNode(HierarchyVisitArgument argument)
        {
            // The current node is last in CurrentPath, so the parent sits at count - 2. The root,
            // with a path of one, has no parent.
            var pathCount = argument.CurrentPath.Count();
            if (pathCount < 2)
            {
                return null;
            }

            return argument.CurrentPath[pathCount - 2];
        }

        private string CreateVirtualNodeColumn(Node node)
        {
            var nodeName = NodeSchema.GetNodeName(node);

            // For example, node name "X" with the counter at 3 gives "X_3" and leaves the counter
            // at 4.
            nodeName = $"{nodeName}_{_nodeCounter++}";

            // Called only for its side effect of registering the name and scheduling it as a
            // calculated column.
            GetChildColumnList(nodeName);

            return nodeName;
        }

        private string CreateNodeColumn(HierarchyViewNode viewNode)
        {
            var nodeName = GetColumnName(viewNode);

            // Registers the node's column even if no children are ever added to it.
            GetChildColumnList(nodeName);

            return nodeName;
        }

        private void AddChildColumns(string parentColumnName, IEnumerable<Tuple<string, string>> childColumnNamesToAdd)
        {
            GetChildColumnList(parentColumnName).AddRange(childColumnNamesToAdd);
        }

        private void AddNodeToParentColumn(string parentColumnName, string childColumnName)
        {
            // An empty parent name means there is no parent column, so nothing is linked.
            if (string.IsNullOrWhiteSpace(parentColumnName))
            {
                return;
            }

            // A nested node column always enters its parent with weight "1". Only device entries
            // carry their own weight.
            GetChildColumnList(parentColumnName).Add(new Tuple<string, string>(childColumnName, "1"));
        }

        private List<Tuple<string, string>> GetChildColumnList(string parentColumnName)
        {
            List<Tuple<string, string>> childColumns;

            // The first lookup of a name both creates its list and pushes it onto the stack. Later
            // lookups of the same name push nothing.
            if (!_parentChildMap.TryGetValue(parentColumnName, out childColumns))
            {
                childColumns = new List<Tuple<string, string>>();
                _parentChildMap.Add(parentColumnName, childColumns);
                _calculatedColumnStack.Push(parentColumnName);
            }

            return childColumns;
        }

        private IEnumerable<Tuple<string, string>> CreateDeviceRequestColumns(IEnumerable<NodeDevice> devices)
        {
            var deviceList = new List<Tuple<string, string>>();

            foreach (var device in devices)
            {
                var deviceDisplayName = GetDeviceColumnDisplayName(device);
                var isTopLevelChild = _topLevelChildren.Contains(deviceDisplayName);

                var childValueColumnName = CreateDeviceRequestColumn(device, isTopLevelChild);

                // Invariant culture keeps the decimal point fixed, so 0.5 becomes "0.5" and never
                // "0,5" under a comma-decimal thread culture.
                deviceList.Add(new Tuple<string, string>(childValueColumnName, device.Weight.ToString(CultureInfo.InvariantCulture)));
            }

            return deviceList;
        }

        private string GetColumnName(HierarchyViewNode viewNode)
        {
            var key = viewNode.Context;
            string deviceColumnName;
            if (!_viewNodeColumnNames.TryGetValue(key, out deviceColumnName))
            {
                deviceColumnName = GetRequestColumnName(viewNode);
                _viewNodeColumnNames.Add(key, deviceColumnName);
            }

            return deviceColumnName;
        }

        private string GetRequestColumnName(HierarchyViewNode viewNode)
        {
            var columnName = GetNodeDataColumnName(viewNode);

            // Only the root view node keeps the plain column name. Every other node gets an "_n"
            // suffix.
            if (viewNode.Context != ViewNode.Context)
            {
                columnName = $"{columnName}_{_nodeCounter++}";
            }

            return columnName;
        }

        protected static string GetDeviceColumnAliasName(NodeDevice device)
        {
            return RequestColumn.GetColumnAlias(GetDeviceColumnDisplayName(device));
        }
    }
}
