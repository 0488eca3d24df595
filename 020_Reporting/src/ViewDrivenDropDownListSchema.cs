/*
 * Defines a two-column table of display text and value for drop-down lists. Both column names come
 * from ViewDrivenDropDownListTableColumns, so the control side and this schema use the same names.
 */
using System.Collections.Generic;
using System.Data;
using ValreNex.Controls.Business;
using ValreNex.Data;

namespace ValreNex.Reporting.View.Provider
{
  public class ViewDrivenDropDownListSchema : TableSchemaBase
  {
    public static readonly string TextColumn = ViewDrivenDropDownListTableColumns.TextColumn;
    public static readonly string ValueColumn = ViewDrivenDropDownListTableColumns.ValueColumn;

    #region ITableSchema Members

    protected override ColumnGenerator[] GetColumnList()
    {
      var result = new List<ColumnGenerator>
                     {
                       new StringColumnGenerator(TextColumn),
                       new StringColumnGenerator(ValueColumn)
                     };
      return result.ToArray();
    }

    public override string TableName
    {
      get { return "ReportView_ViewDrivenDropDownList"; }
    }

    /// <summary>
    /// Builds an empty table straight from GetColumnList, in its order, without needing a provider.
    /// The table name literal repeats TableName, so the two must change together.
    /// </summary>
    public static DataTable BuildNewTable()
    {
      var schema = new ViewDrivenDropDownListSchema();
      var result = new DataTable("ReportView_ViewDrivenDropDownList");
      foreach(ColumnGenerator col in schema.GetColumnList())
      {
        result.Columns.Add(col.Name, col.ColumnType);
      }
      return result;
    }

    #endregion

  }
}
