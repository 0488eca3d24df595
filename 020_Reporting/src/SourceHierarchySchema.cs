/*
 * Defines the four string columns of a parent–child tree table named ReportView_SourceHierarchy: a
 * node id, its parent's id, display text and item value. SourceHierarchyViewProvider fills this
 * table, using these same HierarchyTableColumns names as its row keys.
 */
using System.Collections.Generic;
using ValreNex.Data;
using ValreNex.Controls.Business;

namespace ValreNex.Reporting.View.Provider
{
    public class SourceHierarchySchema : TableSchemaBase
    {
        /// <summary>
        /// These are public instance fields rather than constants; their values are copied from
        /// HierarchyTableColumns when each schema object is created.
        /// </summary>
        public string c_BeadIdColumn = HierarchyTableColumns.BeadId;
        public string c_ParentBeadIdColumn = HierarchyTableColumns.ParentBeadId;
        public string c_DisplayTextColumn = HierarchyTableColumns.ItemDisplayText;
        public string c_ItemValueColumn = HierarchyTableColumns.ItemValue;

        public override string TableName
        {
            get { return "ReportView_SourceHierarchy"; }
        }

        protected override ColumnGenerator[] GetColumnList()
        {
            List<ColumnGenerator> list = new List<ColumnGenerator>();
            list.Add(new StringColumnGenerator(this.c_BeadIdColumn));
            list.Add(new StringColumnGenerator(this.c_ParentBeadIdColumn));
            list.Add(new StringColumnGenerator(this.c_DisplayTextColumn));
            list.Add(new StringColumnGenerator(this.c_ItemValueColumn));

            return list.ToArray();
        }
    }
}
