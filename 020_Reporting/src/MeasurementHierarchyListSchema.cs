/*
 * Defines the ReportView_MeasurementHierarchyList table with four columns, taking their names from
 * HierarchyTableColumns: list id, display text, an is-default flag and list name.
 */
using System.Collections.Generic;
using ValreNex.Controls.Business;
using ValreNex.Data;

namespace ValreNex.Reporting.View.Provider
{
    public class MeasurementHierarchyListSchema : TableSchemaBase
    {
        #region Public Properties

        public override string TableName
        {
            get { return "ReportView_MeasurementHierarchyList"; }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Column order follows the array: three string columns, plus one bool column in third
        /// place for the default flag.
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            // Instantiate the list of column definition generators.
            var rtn = new List<ColumnGenerator>(new ColumnGenerator[] 
			{
				new StringColumnGenerator(HierarchyTableColumns.HierarchyListId),
				new StringColumnGenerator(HierarchyTableColumns.HierarchyListDisplay),
				new ColumnGenerator(HierarchyTableColumns.HierarchyIsDefault, typeof(bool)),
				new StringColumnGenerator(HierarchyTableColumns.HierarchyListName)
			});

            return rtn.ToArray();
        }

        #endregion
    }
}
