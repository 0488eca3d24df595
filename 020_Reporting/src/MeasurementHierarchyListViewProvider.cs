/*
 * Produces the list of measurement hierarchies that reporting views offer for selection. GetData
 * reads every hierarchy from the Configuration database. BuildHierarchyList then turns each
 * hierarchy into two rows: an all-measurements entry under its own ID and a logged-measurements
 * entry under the negated ID. It finishes with one fixed equivalency entry whose ID is 99. Display
 * texts come from culture-specific format strings, loaded lazily and kept per instance, while
 * IsFilteredHierarchy and GetDatabaseHierarchyId decode the signed IDs again for callers such as
 * MeasurementHierarchyViewProvider.
 */
using System;
using System.ComponentModel.Composition;
using System.Data;
using System.Text;
using ValreNex.Culture.MeasurementTranslation;
using ValreNex.Data;
using ValreNex.Reporting.Aggregation;
using ValreNex.Reporting.Data;
using ValreNex.Reporting.View.Exceptions;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Processor;
using ValreNex.Utilities.Cache;
using System.Globalization;
using ValreNex.Controls.Business;

namespace ValreNex.Reporting.View.Provider
{
  [Export(typeof(IViewProvider))]
  public class MeasurementHierarchyListViewProvider : ViewProviderBase
  {
    /// <summary>
    /// Column names in the result of dbo.spDAL_GetMeasurementHierarchies; the ID column must
    /// convert to Int32.
    /// </summary>
    private const string c_HierarchyTableIdColumn = "HierarchyID";
    private const string c_HierarchyTableNameColumn = "HierarchyName";

    /// <summary>
    /// Filled on first read by the format properties below; null means the string has not been
    /// loaded yet for this instance.
    /// </summary>
    private string m_AllMeasurementHierarchyFormat;
    private string m_MeasurementEquivalencyHierarchyFormat;
    private string m_LoggedMeasurementHierarchyFormat;

    private readonly MeasurementHierarchyListSchema m_TableSchema = new MeasurementHierarchyListSchema();

    public MeasurementHierarchyListViewProvider()
      : base()
    {
    }


    /// <summary>
    /// Format string with one placeholder that receives the localized hierarchy name.
    /// </summary>
    protected string AllMeasurementHierarchyFormat
    {
      get
      {
        if (m_AllMeasurementHierarchyFormat == null)
        {
          m_AllMeasurementHierarchyFormat = ControlDisplay.GetAllMeasurementHierarchyFormatString(uiCulture);
        }

        return m_AllMeasurementHierarchyFormat;
      }
    }


    protected string MeasurementEquivalencyHierarchyFormat
    {
      get
      {
        if (m_MeasurementEquivalencyHierarchyFormat == null)
        {
          m_MeasurementEquivalencyHierarchyFormat = ControlDisplay.GetMeasurementEquivalencyHierarchyFormatString(uiCulture);
        }

        return m_MeasurementEquivalencyHierarchyFormat;
      }
    }


    protected string LoggedMeasurementHierarchyFormat
    {
      get
      {
        if (m_LoggedMeasurementHierarchyFormat == null)
        {
          m_LoggedMeasurementHierarchyFormat = ControlDisplay.GetLoggedMeasurementHierarchyFormatString(uiCulture);
        }

        return m_LoggedMeasurementHierarchyFormat;
      }
    }


    public override string Name
    {
      get { return "ReportView_MeasurementHierarchyList"; }
    }


    protected override ITableSchema TableSchema
    {
      get { return m_TableSchema; }
    }


    protected override DataTable GetData()
    {
      DataTable rawData = GetRawData();
      DataTable result = BuildHierarchyList(rawData);

      return result;
    }


    /// <summary>
    /// Example: a source row with ID 3 and name Default yields row "3" with the all-measurements
    /// text and IsDefault false, then row "-3" with the logged text and IsDefault true. An empty
    /// input still yields the single equivalency row.
    /// </summary>
    protected DataTable BuildHierarchyList(DataTable hierarchyData)
    {
      DataTable result = GetSampleDataTable();

      foreach (DataRow hierarchyRow in hierarchyData.Rows)
      {
        int hierarchyID = Convert.ToInt32(hierarchyRow[c_HierarchyTableIdColumn]);
        string hierarchyName = hierarchyRow[c_HierarchyTableNameColumn].ToString();
        string localizedHierarchyName = ControlDisplay.GetString(hierarchyName, uiCulture);
        bool isDefaultHierarchy = IsDefaultHierarchy(hierarchyName);

        AddAllMeasurementHierarchy(result, hierarchyID, localizedHierarchyName, hierarchyName);        
        AddLoggedMeasurementHierarchy(result, hierarchyID, localizedHierarchyName, isDefaultHierarchy, hierarchyName);        
      }

      // Fixed entry whose ID string "99" is the value MeasurementHierarchyViewProvider.GetRawData
      // checks to load the simple hierarchy instead of querying by ID; it is never marked default.
      AddHierarchyListRow(result, Convert.ToInt32("99"), MeasurementEquivalencyHierarchyFormat, false, "Simple");

      return result;
    }


    private void AddMeasurementEquivalencyHierarchy(DataTable hierarchyList, int hierarchyID, string hierarchyName)
    {
      AddHierarchyListRow(hierarchyList, hierarchyID, MeasurementEquivalencyHierarchyFormat, false, hierarchyName);
    }


    /// <summary>
    /// Exact, case-sensitive match; only the logged row of the matching hierarchy gets the default
    /// flag.
    /// </summary>
    protected virtual bool IsDefaultHierarchy(string name)
    {
      return "Default".Equals(name);
    }


    private void AddLoggedMeasurementHierarchy(DataTable hierarchyList, int hierarchyID, string localizedHierarchyName, bool isDefaultHierarchy, string hierarchyName)
    {
      string displayText = string.Format(LoggedMeasurementHierarchyFormat, localizedHierarchyName);
      int loggedHierarchyID = GetFilteredHierarchyId(hierarchyID);

      AddHierarchyListRow(hierarchyList, loggedHierarchyID, displayText, isDefaultHierarchy, hierarchyName);
    }


    /// <summary>
    /// Example: 3 becomes -3. The sign alone marks the filtered variant, and GetDatabaseHierarchyId
    /// recovers 3 with Math.Abs, so an override must stay reversible that way.
    /// </summary>
    protected virtual int GetFilteredHierarchyId(int allMeasurementsHierarchyId)
    {
      return allMeasurementsHierarchyId * -1; // a negative number indicates the filtered hierarchy
    }


    protected void AddAllMeasurementHierarchy(DataTable hierarchyList, int hierarchyID, string localizedHierarchyName, string hierarchyName)
    {
      string displayText = string.Format(AllMeasurementHierarchyFormat, localizedHierarchyName);

      AddHierarchyListRow(hierarchyList, hierarchyID, displayText, false, hierarchyName);     
    }


    /// <summary>
    /// Values are positional (ID as string, display text, default flag, raw hierarchy name) and
    /// must follow the column order of the table from GetSampleDataTable.
    /// </summary>
    protected virtual void AddHierarchyListRow(DataTable hierarchyList, int hierarchyID, string displayText, bool isDefault, string hierarchyName)
    {
      hierarchyList.Rows.Add(new object[] { hierarchyID.ToString(), displayText, isDefault, hierarchyName });
    }


    public override string[] GetArgumentNames()
    {
      string[] result = new string[] { };

      return result;
    }


    protected override PlatformDataAccess GetPlatformDataAccessInstance()
    {
      PlatformDataAccess result = PlatformDataAccessFactory.GetInstance();

      return result;
    }


    /// <summary>
    /// Non-numeric input and zero give false; "-3" gives true.
    /// </summary>
    public bool IsFilteredHierarchy(string hierarchyID)
    {
      bool result = false;
      int test;

      if (Int32.TryParse(hierarchyID, out test))
      {
        result = (test < 0);
      }

      return result;
    }


    /// <summary>
    /// Strips the filtered sign, so "-3" and "3" both give 3. When parsing fails, TryParse leaves 0
    /// in result and 0 is returned.
    /// </summary>
    public int GetDatabaseHierarchyId(string hierarchyId)
    {
      int result = 0;

      if (Int32.TryParse(hierarchyId, out result))
      {
        result = Math.Abs(result);
      }

      return result;
    }


    /// <summary>
    /// No arguments are read, matching the empty list from GetArgumentNames.
    /// </summary>
    protected override void DeserializeViewArgument(ArgumentEnvelope argument)
    {      
    }
  
    
    protected override bool ValidateDataTable(DataTable dataTable)
    {
      return true;
    }
    

    private DataTable GetRawData()
    {
      // Called without parameters, so every hierarchy the procedure returns is listed.
      DataTable result = DataAccess.ExecuteTableProcedure("Configuration", "dbo.spDAL_GetMeasurementHierarchies", null);
      return result;
    }
    

    /// <summary>
    /// Static, so the culture is created once and shared by every instance and by the lazy format
    /// lookups.
    /// </summary>
    private static CultureInfo uiCulture = CreateUiCulture();
  }
}
