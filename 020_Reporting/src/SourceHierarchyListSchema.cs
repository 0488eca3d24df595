/*
 * Describes the table that lists the available source groupings, named
 * ReportView_SourceHierarchyList. Each row holds an id string, a display string and a boolean that
 * marks the default choice.
 */
using System.Collections.Generic;
using ValreNex.Data;
using ValreNex.Controls.Business;

namespace ValreNex.Reporting.View.Provider
{
    public class SourceHierarchyListSchema: TableSchemaBase
    {
        public override string TableName
        {
            get { return "ReportView_SourceHierarchyList"; }
        }

        protected override ColumnGenerator[] GetColumnList()
        {
            List<ColumnGenerator> list = new List<ColumnGenerator>();
            list.Add(new StringColumnGenerator(HierarchyTableColumns.HierarchyListId));
            list.Add(new StringColumnGenerator(HierarchyTableColumns.HierarchyListDisplay));
            // Typed as bool, unlike the two string columns, because the provider writes true or
            // false into it.
            list.Add(new ColumnGenerator(HierarchyTableColumns.HierarchyIsDefault, typeof(bool)));

            return list.ToArray();
        }
    }
}
