/*
 * Supplies one column's time series by rolling up a hierarchy view node. RetrieveColumnData
 * validates the node and builds a fresh nested DataRequest through HierarchyRollupRequestBuilder.
 * It runs that request, then copies the request's timestamp and node-value columns into this
 * column's own result table. The nested request's logical device columns set AllDevicesHaveData,
 * and its data integrity results are merged into the parent request.
 */
using System;
using System.Data;
using System.Linq;
using Framework.Common.Calculation.Validation;
using Framework.Common.Exceptions;
using Framework.Interfaces.CommonDataStructures;
using Framework.Interfaces.Hierarchy;

namespace Framework.Common.Calculation.Requests
{
    public class HierarchyNodeRequestColumn : RequestColumn
    {
        private HierarchyRollupRequestBuilder _builder;
        /// <summary>
        /// Throws rather than returning null, so reading the nested request before
        /// CreateDataRequest, or after a builder that produced none, fails with a clear message.
        /// </summary>
        private DataRequest Request
        {
            get
            {
                if (_builder == null)
                {
                    throw new InvalidOperationException("Node Request Builder is not initialized.");
                }

                if (_builder.Request == null)
                {
                    throw new InvalidOperationException(
                        "Node Request Builder returned a null Data Request.");
                }

                return _builder.Request;
            }
        }

        public override string TimestampUtcColumnName
        {
            get
            {
                return UtcTimestampColumnName;
            }
        }

        #region Data Members

        private const string UtcTimestampColumnName = "TimestampUtc";

        public HierarchyViewNode ViewNode { get; set; }

        public long TopicId { get; set; }

        public bool ForceNoncumulative { get; set; }

        /// <summary>
        /// Set only by RetrieveColumnData. All returns true on an empty sequence, so a rollup with
        /// no logical device columns reports true.
        /// </summary>
        public bool AllDevicesHaveData { get; private set; }

        #endregion Data Members

        #region Constructors

        public HierarchyNodeRequestColumn(string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName))
            {
                throw new ArgumentNullException(nameof(displayName));
            }

            DisplayName = displayName;
        }

        #endregion

        #region Overrides

        public override ColumnType RequestColumnType
        {
            get { return ColumnType.Data; }
        }

        protected override void RetrieveColumnData()
        {
            if (ViewNode == null || ViewNode.Node == null)
            {
                throw new ModuleException("The view node property is not valid.");
            }

            // Order matters: the builder must exist before Request is read, and both the result
            // conversion and the integrity merge need the request to have been performed.
            CreateDataRequest();

            Request.PerformRequest();

            AllDevicesHaveData = Request.AllRequestColumns.OfType<LogicalDeviceRequestColumn>().All(rc => rc.HasData);

            ConvertResultTable();

            // Merge the data integrity results from the node child request to the parent request.
            foreach (var key in Request.DataIntegrityResults)
            {
                // Keys already in the parent are kept, so when two child requests report the same
                // key, the first one merged wins.
                if (!ParentRequest.DataIntegrityResults.ContainsKey(key.Key))
                {
                    ParentRequest.DataIntegrityResults.Add(key.Key, key.Value);
                }
            }
        }
        #endregion

        private void ConvertResultTable()
        {
            ResultTable = DataRequest.BuildEmptyTimestampValueTable();
            if (DataIntegrityChecksEnabled)
            {
                ResultTable.Columns.Add(new DataColumn(UtcTimestampColumnName, typeof(DateTime)));
            }
            ResultTable.BeginLoadData();

            var timestampColumnIndex = Request.ResultTable.Columns.IndexOf("Timestamp");
            var valueColumnIndex = Request.ResultTable.Columns.IndexOf(_builder.NodeDataColumnName);
            if (timestampColumnIndex < 0 || valueColumnIndex < 0)
            {
                throw new ModuleException("The data request results are invalid.");
            }

            foreach (DataRow row in Request.ResultTable.Rows)
            {
                if (DataIntegrityChecksEnabled)
                {
                    // The timestamp is read back as a DateTime and treated as time in this
                    // column's zone; for example, 09:00 in a zone at UTC+2 becomes 07:00 UTC.
                    var timestampUtc = TimeZoneInfo.ConvertTimeToUtc(Convert.ToDateTime(row[timestampColumnIndex]),
                        TimeZone);
                    var values = new[]
                    {
                        row[timestampColumnIndex],
                        row[valueColumnIndex],
                        timestampUtc
                    };
                    // Rows are added by position, so each array must follow the column order:
                    // timestamp, value, then the UTC column appended above.
                    ResultTable.Rows.Add(values);
                }
                else
                {
                    var values = new[]
                    {
                        row[timestampColumnIndex],
                        row[valueColumnIndex]
                    };
                    ResultTable.Rows.Add(values);
                }
            }
            ResultTable.EndLoadData();
        }

        private void CreateDataRequest()
        {
            // A new builder is created on each call, so each retrieval rebuilds the nested
            // request. The integrity flag is set before CreateRequest runs.
            _builder = new HierarchyRollupRequestBuilder
            {
                DataIntegrityChecksEnabled = DataIntegrityChecksEnabled
            };
            _builder.CreateRequest(ViewNode, TopicId, TimeRangeStart, TimeRangeEnd, TimeZone, ForceNoncumulative);
        }
    }
}
