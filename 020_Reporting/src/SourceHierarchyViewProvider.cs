/*
 * Builds a tree of data sources as parent–child rows. GetData reads every source from
 * dbo.spDAL_GetSourceInfo and drops sources outside the calling user's teams. From the rest it
 * adds, in order, top-level nodes for each distinct value of the column chosen by HierarchyId
 * (none in the flat case), then a node per multi-circuit source name, then one leaf per source.
 * Each leaf goes under the longest matching multi-circuit prefix, or else under its top-level
 * node. m_TopLevelGrouping and m_MultiCircuitGrouping carry the generated ids from the grouping
 * pass to the leaf pass, so the grouping nodes must be added first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using Framework.Interfaces.DataSourceDrivers;
using Framework.Interfaces.Teams;

using ValreNex.Data;
using ValreNex.Reporting.View.Platform;

namespace ValreNex.Reporting.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class SourceHierarchyViewProvider : ViewProviderBase
    {
        const string c_OtherParentNodeDisplayText = "Other";
        const string c_SourceGroupNameColumnName = "SourceGroupName";
        const string c_SourceIdColumnName = "SourceID";
        const string c_SourceNameColumnName = "SourceName";
        const string c_DataSourceDeviceRepresentationColumnName = "DataSourceDeviceRepresentation";
        const string c_SourceSiteColumnName = "Site";
        const string c_SourceTypeColumnName = "SourceType";

        /// <summary>
        /// Set from the HierarchyId argument. Before GetData runs it must be NoGrouping, Group,
        /// Site or Type, or the alias AllDevices, because it indexes GetFilterColumnNames.
        /// </summary>
        private string m_HierarchyId;
        /// <summary>
        /// While null, no team filtering is applied.
        /// </summary>
        private string m_UserId;

        public IMultiCircuitTypeReader MultiCircuitTypeReader { get; set; }

        private readonly SourceHierarchySchema m_TableSchema = new SourceHierarchySchema();
        /// <summary>
        /// Maps each top-level group value, including the empty string, to its generated node id;
        /// rebuilt on every hierarchy build.
        /// </summary>
        private Dictionary<string, string> m_TopLevelGrouping = new Dictionary<string, string>();
        /// <summary>
        /// Maps each multi-circuit source name to its generated node id; the leaf pass reads it for
        /// prefix matching.
        /// </summary>
        private Dictionary<string, string> m_MultiCircuitGrouping = new Dictionary<string, string>();

        public SourceHierarchyViewProvider()
        {
            // The default constructor reads multi-circuit types through the XML-file reader; the
            // other constructor takes a reader from the caller.
            MultiCircuitTypeReader = new XMLFileMultiCircuitTypeReader();
        }

        public SourceHierarchyViewProvider(IMultiCircuitTypeReader multiCircuitTypeReader)
        {
            MultiCircuitTypeReader = multiCircuitTypeReader;
        }

        #region Properties

        public override string Name
        {
            get { return "ReportView_SourceHierarchy"; }
        }

        protected override ITableSchema TableSchema
        {
            get { return m_TableSchema; }
        }

        #endregion

        #region Methods

        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            if (argument.ArgumentName == "HierarchyId")
            {
                DeserializeHierarchyIdArgument(argument);
            }
        }

        /// <summary>
        /// Captures UserId before the base class runs. When the argument is absent, m_UserId keeps
        /// whatever an earlier call on this instance stored.
        /// </summary>
        public  override DataTable GetData(ArgumentEnvelopeCollection arguments)
        {
            if(arguments.Contains("UserId"))
            {
                m_UserId = arguments.FirstOrDefault(a => a.ArgumentName == "UserId")?.ArgumentData;
            }

            return base.GetData(arguments);
        }

        protected override DataTable GetData()
        {
            DataTable dataTable = GetRawData();
            // Filtering happens before the tree is built, so grouping nodes are derived only from
            // sources that remain.
            dataTable = FilterSourcesByTeam(dataTable);
            DataTable hierarchyTable = CreateSourceHierarchy(dataTable);

            return hierarchyTable;
        }

        private DataTable FilterSourcesByTeam(DataTable dataTable)
        {
            if (m_UserId == null)
            {
                return dataTable;
            }
            
            // Find streams, devices, generators, services that the current user has access to
            IEnumerable<DsdDevice> devices;
            using (var appMods = new AppModsService())
            {
                IEnumerable<long> managedResources;
                using(var teamService = appMods.Get<ITeamService>())
                {
                    // Team ids are collected into a list so they can be checked for the global
                    // team and then passed to GetResourcesForTeams.
                    IEnumerable<Guid> teams = teamService.GetTeams(m_UserId).Select(t => t.Id).ToList();
                    
                    // If team mode is disabled or user has permission for the global team they have access all devices and can return
                    bool teamModeEnabled = teamService.TeamModeEnabled;
                    if (!teamModeEnabled || teams.Contains(TeamResource.GlobalTeamId))
                    {
                        return dataTable;
                    }
                    
                    // Only devices that the user's teams are ResponsibleFor count; their ids are
                    // converted to long for the data-source map lookup.
                    managedResources = teamService.GetResourcesForTeams(teams, CommonRelationshipType.ResponsibleFor, CommonResourceType.Device).ToInt64();
                }
                
                // Get all Devices the user has access to from the CMDM 
                devices = appMods.Get<IDataSourceMapService>().GetMappedDevicesFromStandardIds(managedResources);
            }

            // Filter so only devices the user has access to are displayed in the Source Hierarchy
            var dataSourceDeviceRepresentations = devices.Select(d => d.DataSourceDeviceRepresentation).ToList();
            // Rows are copied to an array first, because removing from Rows while enumerating it
            // would throw.
            DataRow[] allRows = new DataRow[dataTable.Rows.Count];
            dataTable.Rows.CopyTo(allRows, 0);
            foreach (DataRow row in allRows)
            {
                // A row stays only if its DataSourceDeviceRepresentation text equals one of the
                // mapped devices' representations; a DBNull value becomes an empty string.
                var dataSourceDeviceRep = row[c_DataSourceDeviceRepresentationColumnName].ToString();
                if (!dataSourceDeviceRepresentations.Contains(dataSourceDeviceRep))
                    dataTable.Rows.Remove(row);
            }
            return dataTable;
        }


        public override string[] GetArgumentNames()
        {
            var argumentNames = new string[]
            {
                "HierarchyId"
            };

            return argumentNames;
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }   

        #endregion

        #region Protected Methods

        protected override bool ValidateDataTable(DataTable dataTable)
        {
            return true;
        }

        #endregion

        #region Private Methods

        private DataTable CreateSourceHierarchy(DataTable rawData)
        {
            DataTable hierarchyTable = TableGenerator.CreateNewTable(new SourceHierarchySchema());
            // Both maps are cleared so a repeated build on the same instance starts empty;
            // Dictionary.Add would reject keys left from an earlier build.
            m_TopLevelGrouping.Clear();
            m_MultiCircuitGrouping.Clear();
            // Looking up an id that is not one of the four keys throws. For NoGrouping the
            // SourceName column is returned but never read, since a flat tree skips top-level
            // lookups.
            string topLevelGroupingColumn = GetFilterColumnNames()[m_HierarchyId];
            AddGroupingNodes(topLevelGroupingColumn, rawData, hierarchyTable);
            AddSourceNodes(topLevelGroupingColumn, rawData, hierarchyTable);
            return hierarchyTable;
        }

        private void AddGroupingNodes(string topLevelGroupingColumn, DataTable rawData, DataTable outputTable)
        {
            // Flat tree: multi-circuit nodes go straight to the root with a null parent and are
            // drawn from every row.
            if (IsFlatTree())
            {
                AddMultiCircuitGroupingNodes(null, null, null, rawData, outputTable);
                return;
            }

            // Add top-level grouping of nodes
            List<string> topLevelParentGroupings = GetParentNodeNamesList(rawData);
            // Each top-level node is added before its multi-circuit children, whose query is
            // limited to rows carrying that top-level value.
            foreach (string topLevelGroup in topLevelParentGroupings)
            {
                string topLevelGroupingId = AddTopLevelGroupingNode(topLevelGroup, outputTable);
                AddMultiCircuitGroupingNodes(topLevelGroupingColumn, topLevelGroup, topLevelGroupingId, rawData, outputTable);
            }
        }

        private void AddMultiCircuitGroupingNodes(string topLevelGroupingColumn, string topLeveGroupingValue, string topLevelGroupingId, DataTable rawData, DataTable outputTable)
        {
            List<string> multiCircuitGroupings = GetMultiCircuitGrouping(rawData, topLevelGroupingColumn, topLeveGroupingValue);

            foreach (string group in multiCircuitGroupings)
            {
                string groupingNodeId = GenerateGroupingNodeId(group);
                AddNodeRowToTable(outputTable, groupingNodeId, group, null, topLevelGroupingId);
                // Recording the id here lets AddSourceNodes later re-parent matching sources under
                // this node.
                m_MultiCircuitGrouping.Add(group, groupingNodeId);
            }
        }

        private void AddSourceNodes(string topLevelGroupingColumn, DataTable rawData, DataTable outputTable)
        {
            // Add the actual source content nodes
            foreach (DataRow row in rawData.Rows)
            {
                // The parent defaults to the top-level node, or null in a flat tree; a matching
                // multi-circuit node takes precedence.
                string parentNodeId = GetTopLevelGroupingNodeId(row, topLevelGroupingColumn);

                string multiCicuitGroupingNodeId = GetMultiCicuitGroupingNodeId(row);
                if (multiCicuitGroupingNodeId != null)
                {
                    parentNodeId = multiCicuitGroupingNodeId;
                }

                AddSourceNode(row, parentNodeId, outputTable);
            }
        }

        private string AddTopLevelGroupingNode(string topLevelGroup, DataTable outputTable)
        {
            string topLevelGroupingId = GenerateGroupingNodeId(topLevelGroup);

            string topLevelDisplayText = topLevelGroup;
            // Rows with an empty or DBNull grouping value land under a node shown as Other. The
            // map key stays the empty string, so the leaf pass can still find that node.
            if (topLevelDisplayText.Equals(string.Empty))
            {
                topLevelDisplayText = c_OtherParentNodeDisplayText;
            }

            AddNodeRowToTable(outputTable, topLevelGroupingId, topLevelDisplayText, null, null);
            m_TopLevelGrouping.Add(topLevelGroup, topLevelGroupingId);
            return topLevelGroupingId;
        }

        private void AddSourceNode(DataRow sourceRow, string parentId, DataTable outputTable)
        {
            // The source id serves as both node id and item value; grouping nodes get a null item
            // value instead.
            string nodeID = sourceRow[c_SourceIdColumnName].ToString();
            string nodeDisplayText = sourceRow[c_SourceNameColumnName].ToString();
            string nodeItemValue = sourceRow[c_SourceIdColumnName].ToString();

            AddNodeRowToTable(outputTable, nodeID, nodeDisplayText, nodeItemValue, parentId);
        }

        private void AddNodeRowToTable(DataTable hierarchyTable, string nodeID, string nodeDisplayText, string nodeItemValue, string parentNodeId)
        {
            DataRow row = hierarchyTable.NewRow();
            row[HierarchyTableColumns.BeadId] = nodeID;
            row[HierarchyTableColumns.ItemDisplayText] = nodeDisplayText;
            row[HierarchyTableColumns.ItemValue] = nodeItemValue;
            row[HierarchyTableColumns.ParentBeadId] = parentNodeId;
            hierarchyTable.Rows.Add(row);
        }

        private string GetTopLevelGroupingNodeId(DataRow sourceRow, string topLevelGroupingColumn)
        {
            string topLevelGroupingNodeId = null;

            if (!IsFlatTree())
            {
                // DataRow returns DBNull rather than null for a missing value, and
                // DBNull.ToString() is empty, which matches the empty-string key added for the
                // Other node.
                string sourceTopLevelGroup = sourceRow[topLevelGroupingColumn] != null ? sourceRow[topLevelGroupingColumn].ToString() : null;
                topLevelGroupingNodeId = m_TopLevelGrouping[sourceTopLevelGroup];
            }

            return topLevelGroupingNodeId;
        }

        private string GetMultiCicuitGroupingNodeId(DataRow sourceRow)
        {
            string sourceName = sourceRow[c_SourceNameColumnName] != null ? sourceRow[c_SourceNameColumnName].ToString() : string.Empty;

            // Does a case-insensitive prefix match against every multi-circuit name from all
            // top-level groups, longest name first. Example: with groups Main and Main Feed, a
            // source named main feed 2 matches both and goes under Main Feed. A multi-circuit
            // source matches its own name, so it sits under its own grouping node; when nothing
            // matches, the result is null.
            return (from multiCircuitGroup in m_MultiCircuitGrouping
                    where sourceName.StartsWith(multiCircuitGroup.Key, StringComparison.CurrentCultureIgnoreCase)
                    orderby multiCircuitGroup.Key.Length descending
                    select multiCircuitGroup.Value).FirstOrDefault();
        }

        /// <summary>
        /// The id is the negated string hash, so the same text yields the same id within one
        /// process; a hash of 12345 gives "-12345".
        /// </summary>
        private string GenerateGroupingNodeId(string nodeDisplayText)
        {
            // Use a unique id that could not be matched in the sources table
            return (nodeDisplayText.GetHashCode() * -1).ToString();
        }

        private void DeserializeHierarchyIdArgument(ArgumentEnvelope argument)
        {
            m_HierarchyId = Serializer.Deserialize<string>(argument.ArgumentData);

            // Backwards compatibility, AllDevices was the old setting, now it is named NoGrouping
            if (m_HierarchyId == "AllDevices")
            {
                m_HierarchyId = "NoGrouping";
            }
        }

        private Dictionary<string, string> GetFilterColumnNames()
        {
            var dictionary = new Dictionary<string, string>();
            dictionary.Add("NoGrouping", c_SourceNameColumnName);
            dictionary.Add("Group", c_SourceGroupNameColumnName);
            dictionary.Add("Site", c_SourceSiteColumnName);
            dictionary.Add("Type", c_SourceTypeColumnName);
            return dictionary;
        }

        private List<string> GetParentNodeNamesList(DataTable dt)
        {
            // Distinct values come from DefaultView.ToTable with distinct set. They are then
            // sorted with the default string comparison, which fixes the order of the top-level
            // nodes.
            string filterColumn = GetFilterColumnNames()[m_HierarchyId];

            DataView view = dt.DefaultView;
            DataTable distinctValues = view.ToTable(true, new string[] { filterColumn });
            List<string> groupList = new List<string>();

            foreach (DataRow row in distinctValues.Rows)
            {
                groupList.Add(row[0].ToString());
            }
            groupList.Sort();
            return groupList;
        }

        /// <summary>
        /// Always get all sources, no filtering at the DB level.
        /// </summary>
        private DataTable GetRawData()
        {
            // @SourceIDs is sent as DBNull; narrowing by user happens in memory in
            // FilterSourcesByTeam.
            var parameters = new System.Data.SqlClient.SqlParameter[]
            {
                new System.Data.SqlClient.SqlParameter("@SourceIDs", System.DBNull.Value)
            };

            var collection = new ParameterCollection(parameters);
            DataTable resultTable = DataAccess.ExecuteTableProcedure("Configuration", "dbo.spDAL_GetSourceInfo", collection);
            
            return resultTable;
        }

        private bool IsFlatTree()
        {
            return m_HierarchyId == "NoGrouping";
        }

        private List<string> GetMultiCircuitGrouping(DataTable rawData, string topLevelGroupingColumn, string topLevelGroupingValue)
        {
            List<string> multiCircuitGroupings = null;

            List<string> types = MultiCircuitTypeReader.GetAllMultiCircuitTypes();
            // With no multi-circuit types configured, an empty list is returned and no grouping
            // nodes are created, so every source hangs off its top-level node or the root.
            if (types != null && types.Count > 0)
            {
                // SourceType values are compared as objects against the type strings, so a row
                // matches only when its value equals one of them exactly.
                IQueryable<DataRow> query = rawData.AsEnumerable().Where(row => ((IEnumerable<object>)types).Contains(row[c_SourceTypeColumnName])).AsQueryable();

                if (!string.IsNullOrEmpty(topLevelGroupingColumn))
                {
                    // This filter is applied only when a grouping column is given; the flat-tree
                    // call passes null and keeps every multi-circuit row.
                    query = query.Where(row => row[topLevelGroupingColumn].ToString() == topLevelGroupingValue);
                }

                // Distinct names become node labels, so two multi-circuit sources with the same
                // name share one node.
                multiCircuitGroupings = query.Select(row => row[c_SourceNameColumnName].ToString()).Distinct().ToList();
            }
            else
            {
                multiCircuitGroupings = new List<string>();
            }

            return multiCircuitGroupings;
        }

        #endregion
    }
}
