/*
 * Serves a fixed drop-down list of three example entries, each using the same string as both its
 * text and its value. It ignores every argument it receives but still reports the argument names
 * from ViewDrivenDropDownListViewDefinition, and it creates its schema lazily on first access.
 */
using System;
using System.ComponentModel.Composition;
using System.Data;
using ValreNex.Configuration;
using ValreNex.Data;
using ValreNex.Reporting.View.Definition;
using ValreNex.Reporting.View.Factory;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.ViewArguments;

namespace ValreNex.Reporting.View.Provider
{
    /// <summary>
    /// Provides a table of key-value pairs that can be used to populate a drop
    /// down control on a view.
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class ViewDrivenDropDownListViewProvider : ViewProviderBase
    {

    private ITableSchema InternalTableSchema {get;set;}

    public override string Name
    {
      get { return "ReportView_ViewDrivenDropDownList"; }
    }

    protected override void DeserializeViewArgument(ArgumentEnvelope argument)
    {
    }

    /// <summary>
    /// Any failure while adding rows is rethrown as a general Exception, with the original
    /// exception kept as the inner exception.
    /// </summary>
    protected override DataTable GetData()
    {
      DataTable returnDataTable = GetSampleDataTable();
      try
      {
        AddRowToTable(returnDataTable, "ExampleData #1 From ViewDrivenDropDownListViewProvider");
        AddRowToTable(returnDataTable, "ExampleData #2 From ViewDrivenDropDownListViewProvider");
        AddRowToTable(returnDataTable, "ExampleData #3 From ViewDrivenDropDownListViewProvider");
      }
      catch (Exception ex)
      {
        throw new Exception("Caught exception in ViewDrivenDropDownListViewProvider.GetData()", ex);
      }
      return returnDataTable;
    }

    protected override PlatformDataAccess GetPlatformDataAccessInstance()
    {
      return PlatformDataAccessFactory.GetInstance();
    }

    public override string[] GetArgumentNames()
    {
      return ViewDrivenDropDownListViewDefinition.ArgumentNames;
    }

    protected override ITableSchema TableSchema
    {
      // The null-coalescing assignment creates the schema on the first read and returns that same
      // cached instance on every later read.
      get { return InternalTableSchema ?? (InternalTableSchema = new ViewDrivenDropDownListSchema()); }
    }

    /// <summary>
    /// Cells are set by column name, so this relies on the table from GetSampleDataTable having
    /// both schema columns; the text and the value are always the same string.
    /// </summary>
    private static void AddRowToTable(DataTable returnDataTable, string displayString)
    {
      DataRow newRow = returnDataTable.NewRow();
      newRow[ViewDrivenDropDownListSchema.TextColumn] = displayString;
      newRow[ViewDrivenDropDownListSchema.ValueColumn] = displayString;
      returnDataTable.Rows.Add(newRow);
    }

  }
}
