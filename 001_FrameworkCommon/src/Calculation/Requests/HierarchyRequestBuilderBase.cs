/*
 * Builds a DataRequest for a hierarchy view node over a time range. A CreateRequest overload
 * checks its input, stores the topic and sets the aggregation type from it, resolves the view node
 * valid for the interval, and passes the navigator to the derived class's
 * CreateHierarchyNodeRequest. Derived classes add device columns through
 * CreateDeviceRequestColumn, which reuses columns by alias and, for a master topic, swaps in the
 * device's highest-priority available topic and records the pair for auditing. Request, Topic,
 * ViewNode and the flags are replaced on each CreateRequest call, so columns can only be added
 * once Request exists.
 */
using System;
using System.Linq;

namespace Framework.Common.Calculation.Requests
{
    using ClientServices;
    using Framework.Interfaces.CommonDataStructures;
    using Framework.Interfaces.Hierarchy;
    using Framework.Interfaces.NodeStore;
    using Framework.Interfaces.Time;

    public abstract class HierarchyRequestBuilderBase
    {
        private const string LOCATION = "HierarchyDataProviders";
        private const string LogLocation = "MeasurementEquivalency";

        /// <summary>
        /// Collects device/topic pairs while columns are added; only the topic-id overload of
        /// CreateRequest writes them out.
        /// </summary>
        private readonly TopicEquivalencyAuditTrailLogger _auditTrailLogger = new TopicEquivalencyAuditTrailLogger();
        protected AggregationType AggregationType { get; private set; }
        protected HierarchyViewNode ViewNode { get; private set; }
        /// <summary>
        /// When true, every device column added is non-cumulative, whatever the topic says.
        /// </summary>
        protected bool ForceNoncumulative { get; private set; }

        public DataRequest Request { get; private set; }

        /// <summary>
        /// Copied onto each new Request, so it must be set before CreateRequest to take effect.
        /// </summary>
        public bool DataIntegrityChecksEnabled { get; set; }

        protected TopicInformation Topic { get; set; }


        /// <summary>
        /// Gets the column name which should be used when an input of this node or any upstream
        /// node is required by a descendant on the hierarchy tree. This can be the actual name
        /// of a data column if there is an exact match, or an indication that the data is
        /// temporary and should be deleted when the calculation is done executed.
        /// </summary>
        public string NodeDataColumnName
        {
            get { return GetNodeDataColumnName(ViewNode); }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="HierarchyRequestBuilderBase" /> class.
        /// </summary>
        protected HierarchyRequestBuilderBase()
        {
            // Sum is the default until CreateRequest reads the topic's device aggregation method.
            AggregationType = AggregationType.Sum;
        }

        public void CreateRequest(HierarchyViewNode viewNode, long topicId, DateTime startTime, DateTime endTime, TimeZoneInfo timeZone)
        {
           CreateRequest(viewNode, topicId, startTime, endTime, timeZone, false);
        }

        public void CreateRequest(HierarchyViewNode viewNode, long topicId, DateTime startTime, DateTime endTime, TimeZoneInfo timeZone, Boolean forceNoncumulative)
        {
            // Resolves the id to topic information, then runs the full build; the audit trail is
            // logged only after the derived class has added its columns.
            var topicInfo = TopicInformationFactory.GetTopicInformation(topicId);
            CreateRequest(viewNode, topicInfo, startTime, endTime, timeZone, forceNoncumulative);
            
            _auditTrailLogger.LogAuditTrail(LOCATION);
        }

        public void CreateRequest(HierarchyViewNode viewNode, TopicInformation topicInfo, DateTime startTime, DateTime endTime, TimeZoneInfo timeZone)
        {
            CreateRequest(viewNode, topicInfo, startTime, endTime, timeZone, false);
        }

        public void CreateRequest(HierarchyViewNode viewNode, TopicInformation topicInfo, DateTime startTime, DateTime endTime, TimeZoneInfo timeZone, Boolean forceNoncumulative)
        {
            // A view node without an underlying Node is rejected here, like a null view node.
            if (viewNode == null || viewNode.Node == null)
            {
                throw new ArgumentNullException("viewNode");
            }

            if (topicInfo == null)
            {
                throw new ArgumentNullException("topicInfo");
            }

            Topic = topicInfo;
            ForceNoncumulative = forceNoncumulative;

            // A fresh Request per call drops any columns from a previous build on this instance.
            Request = new DataRequest(startTime, endTime, timeZone);
            Request.DataIntegrityChecksEnabled = DataIntegrityChecksEnabled;

            var timeInterval = new TimeInterval(startTime, endTime, timeZone, false, true);

            // Only the Average method maps to Average; every other method falls back to Sum.
            if (Topic.GetDeviceAggregationMethod() == AggregationMethod.Average)
            {
                AggregationType = AggregationType.Average;
            }
            else
            {
                AggregationType = AggregationType.Sum;
            }

            using (ServiceFactory serviceFactory = new ServiceFactory())
            {
                IHierarchyNavigator navigator = serviceFactory.ResolveService<IHierarchyNavigator>();
                // The view node passed in is replaced by the one the navigator returns for this
                // interval, and that one is what NodeDataColumnName and the derived class see.
                ViewNode = navigator.GetViewNodeForInterval(viewNode, timeInterval);
                CreateHierarchyNodeRequest(navigator);
            }
        }

        /// <summary>
        /// Gets the specified view node's data column name.
        /// </summary>
        /// <param name="viewNode">The specified view node</param>
        /// <returns>The view node's data column name</returns>
        public static string GetNodeDataColumnName(HierarchyViewNode viewNode)
        {
            if (viewNode == null)
            {
                throw new ArgumentNullException("viewNode");
            }

            // Unlike CreateRequest, a missing Node gives ArgumentException rather than
            // ArgumentNullException.
            if (viewNode.Node == null)
            {
                throw new ArgumentException("The Node associated with this View Node is null", "viewNode");
            }

            // Note the node's display name takes precedence over its node id.
            string nodeDataColumnName = RequestColumn.GetNormalizedDisplayName((!string.IsNullOrEmpty(viewNode.DisplayName))
                                                                                         ? viewNode.DisplayName
                                                                                         : viewNode.Node.Id);
            return nodeDataColumnName;
        }


        /// <summary>
        /// Retrieves a hierarchy node to determine what data is required for
        /// its calculation, and creates the DataRequest object for it and its children
        /// </summary>
        /// <param name="navigator"></param>
        protected abstract void CreateHierarchyNodeRequest(IHierarchyNavigator navigator);


        /// <summary>
        /// Treats the device as a top-level child of the node.
        /// </summary>
        protected string CreateDeviceRequestColumn(NodeDevice nodeDevice)
        {
            return CreateDeviceRequestColumn(nodeDevice, true);
        }

        protected string CreateDeviceRequestColumn(NodeDevice nodeDevice, bool isTopLevelChild)
        {
            if (nodeDevice == null)
            {
                throw new ArgumentNullException("nodeDevice");
            }

            // The device's ToString text names the column and is returned whether or not a new
            // column is added.
            var displayName = GetDeviceColumnDisplayName(nodeDevice);

            // A device already present by alias is not added again, so a repeated device keeps the
            // settings of its first column, including IsTopLevelChild.
            if (!IsExistingRequestColumn(displayName))
            {
                TopicInformation topicInfo = this.Topic;

                // For a master topic, the lookup may find a higher-priority topic available for
                // this device; if it finds none, the master topic itself is requested.
                if (topicInfo.IsMasterTopic())
                {
                    long? highestPriorityTopicID = Factory.ObjectFactory.Resolve<Framework.Common.ClientServices.ITopicEquivalencyLookup>().GetHighestPriorityAvailableTopic(nodeDevice.DeviceId, topicInfo.TopicId);

                    if (highestPriorityTopicID.HasValue == true)
                    {
                        topicInfo = TopicInformationFactory.GetTopicInformation(highestPriorityTopicID.Value);
                        // The substitution is recorded so LogAuditTrail can report which topic
                        // served each device.
                        _auditTrailLogger.AddDeviceTopicPair(nodeDevice.DeviceId, topicInfo.TopicId);
                    }
                }

                var logicalDeviceRequestColumn = new LogicalDeviceRequestColumn(displayName)
                                                 {
                                                     IsCumulative = (!ForceNoncumulative) && (topicInfo.IsCumulative()),
                                                     TopicId = topicInfo.TopicId,
                                                     LogicalDeviceId = nodeDevice.DeviceId,
                                                     Weight = nodeDevice.Weight,
                                                     IsTopLevelChild = isTopLevelChild
                                                 };
                // The column joins the request before its time range is set; both times are filled
                // in on the same object straight after.
                Request.AddRequestColumn(logicalDeviceRequestColumn);

                // Convert the UTC times (from the DeviceIntervalPeriod entity) to the Request Time Zone
                logicalDeviceRequestColumn.TimeRangeStart = TimeZoneInfo.ConvertTimeFromUtc(nodeDevice.EffectiveInterval.Start.UtcDateTime, Request.DefaultTimeZone);
                logicalDeviceRequestColumn.TimeRangeEnd = TimeZoneInfo.ConvertTimeFromUtc(nodeDevice.EffectiveInterval.End.UtcDateTime, Request.DefaultTimeZone);
            }

            return displayName;
        }

        protected bool IsExistingRequestColumn(string displayName)
        {
            // Matching is on the alias derived from the display name, not on the raw name.
            var columnAlias = RequestColumn.GetColumnAlias(displayName);
            return Request.AllRequestColumns.Any(rc => rc.ColumnAlias == columnAlias);
        }

        protected static string GetDeviceColumnDisplayName(NodeDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }
            return device.ToString();
        }
    }
}
