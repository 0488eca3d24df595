/*
 * Defines the table that MeasurementHierarchyViewProvider fills: four string columns for a tree of
 * nodes, with names taken from HierarchyTableColumns.
 */
using System.Collections.Generic;
using System.Linq;
using ValreNex.Data;
using ValreNex.Controls.Business;

namespace ValreNex.Reporting.View.Provider
{
  public class MeasurementHierarchySchema : TableSchemaBase
  {
    public static readonly string c_BeadIdColumn = HierarchyTableColumns.BeadId;
    public static readonly string c_ParentBeadIdColumn = HierarchyTableColumns.ParentBeadId;
    public static readonly string c_DisplayTextColumn = HierarchyTableColumns.ItemDisplayText;
    public static readonly string c_ItemValueColumn = HierarchyTableColumns.ItemValue;

    
    /// <summary>
    /// Same name as MeasurementHierarchyViewProvider.Name.
    /// </summary>
    public override string TableName
    {
      get { return "ReportView_MeasurementHierarchy"; }
    }
       
    
    /// <summary>
    /// Order matters, because MeasurementHierarchyViewProvider adds rows as positional arrays of
    /// bead ID, parent bead ID, display text and item value.
    /// </summary>
    protected override ColumnGenerator[] GetColumnList()
    {
      List<ColumnGenerator> columns = new List<ColumnGenerator>();

      columns.Add(new StringColumnGenerator(c_BeadIdColumn));
      columns.Add(new StringColumnGenerator(c_ParentBeadIdColumn));
      columns.Add(new StringColumnGenerator(c_DisplayTextColumn));
      columns.Add(new StringColumnGenerator(c_ItemValueColumn));

      return columns.ToArray();
    }
  }
}
