/*
 * Lists the four ways the source tree can be grouped, one row per grouping with its localized
 * display text, and flags one row as the default. The default comes from comparing the number of
 * sources in the Configuration database with the Reporting/DefaultGroupingThreshold setting. The
 * ids written here are the same keys SourceHierarchyViewProvider accepts as its HierarchyId
 * argument.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Globalization;

using ValreNex.Configuration;
using ValreNex.Culture.MeasurementTranslation;
using ValreNex.Data;
using ValreNex.Controls.Business;
using ValreNex.Reporting.View.Platform;

namespace ValreNex.Reporting.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class SourceHierarchyListViewProvider : ViewProviderBase
    {
        /// <summary>
        /// These four values serve both as the row ids and as the keys passed to ControlDisplay for
        /// display text.
        /// </summary>
        public const string c_NoGrouping = "NoGrouping";
        public const string c_GroupNameGrouping = "Group";
        public const string c_DeviceSiteGrouping = "Site";
        public const string c_DeviceTypeGrouping = "Type";

        private readonly SourceHierarchyListSchema m_TableSchema = new SourceHierarchyListSchema();

        public SourceHierarchyListViewProvider()
        {
        }

        #region Properties

        public override string Name
        {
            get { return "ReportView_SourceHierarchyList"; }
        }

        private static CultureInfo uiCulture = CreateUiCulture();

        protected override ITableSchema TableSchema
        {
            get { return m_TableSchema; }
        }

        #endregion

        #region Methods

        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            //no args
        }

        protected override DataTable GetData()
        {
            // The table is built from a new schema instance rather than from the TableSchema
            // field; both describe the same columns.
            DataTable hierarchyTable = TableGenerator.CreateNewTable(new SourceHierarchyListSchema());
            string defaultGroupingValue = DetermineDefaultGrouping();
            Dictionary<string, string> groupings = GetGroupings();
            foreach (KeyValuePair<string, string> grouping in groupings)
            {
                DataRow row = hierarchyTable.NewRow();
                row[HierarchyTableColumns.HierarchyListId] = grouping.Key;
                row[HierarchyTableColumns.HierarchyListDisplay] = grouping.Value;
                // Exactly one row gets true, because the default is always one of the four keys
                // added by GetGroupings.
                if (grouping.Key == defaultGroupingValue)
                {
                    row[HierarchyTableColumns.HierarchyIsDefault] = true;
                }
                else
                {
                    row[HierarchyTableColumns.HierarchyIsDefault] = false;
                }
                hierarchyTable.Rows.Add(row);
            }
            return hierarchyTable;
        }

        public override string[] GetArgumentNames()
        {
            var argumentNames = new string[]
            {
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

        private string DetermineDefaultGrouping()
        {
            string defaultGroupingValue;
            // The scalar is unboxed straight to int, so the procedure must return an integer; a
            // null result would make the cast throw.
            int count = (int)DataAccess.ExecuteScalarProcedure("Configuration",
                                                               "spDAL_GetSourceCount",
                                                               new ParameterCollection());
            var configurator = new Configurator();
            int defaultThreshold = configurator.GetInt32("Reporting", "DefaultGroupingThreshold");

            // Example: with a threshold of 50, 30 sources give NoGrouping, and 50 or more give
            // Group.
            if (count < defaultThreshold)
            {
                defaultGroupingValue = c_NoGrouping;
            }
            else
            {
                defaultGroupingValue = c_GroupNameGrouping;
            }
            return defaultGroupingValue;

        }

        private Dictionary<string, string> GetGroupings()
        {
            var groupings = new Dictionary<string, string>();
            // Every display string is looked up with the shared static uiCulture, so all rows use
            // one culture.
            string noGroupingDisplay = ControlDisplay.GetDisplayString(c_NoGrouping, uiCulture);
            string groupNameGroupingDisplay = ControlDisplay.GetDisplayString(c_GroupNameGrouping, uiCulture);
            string deviceSiteGroupingDisplay = ControlDisplay.GetDisplayString(c_DeviceSiteGrouping, uiCulture);
            string deviceTypeGroupingDisplay = ControlDisplay.GetDisplayString(c_DeviceTypeGrouping, uiCulture);

            groupings.Add(c_NoGrouping, noGroupingDisplay);
            groupings.Add(c_GroupNameGrouping, groupNameGroupingDisplay);
            groupings.Add(c_DeviceSiteGrouping, deviceSiteGroupingDisplay);
            groupings.Add(c_DeviceTypeGrouping, deviceTypeGroupingDisplay);

            return groupings;
        }


        #endregion
    }
}
