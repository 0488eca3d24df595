/*
 * Builds the measurement tree for one hierarchy as rows of parent and child nodes with localized
 * display text. The HierarchyId, ItemFilter and Preferences arguments are deserialized into fields
 * before GetData runs. GetData loads raw node rows, either the simple hierarchy for ID "99" or a
 * procedure result cached for 15 minutes per database hierarchy ID. When an item filter is present
 * it also fetches the set of logged measurements, and measurements outside that set are dropped.
 * Each kept row becomes a MeasurementNode that localizes its name and unit; repeated node IDs are
 * skipped, and folders left without children are pruned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Diagnostics;
using System.Linq;
using ValreNex.Culture.MeasurementTranslation;
using ValreNex.Data;
using ValreNex.Reporting.Aggregation;
using ValreNex.Reporting.Data;
using ValreNex.Reporting.View.Exceptions;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Processor;
using ValreNex.Utilities;
using ValreNex.Utilities.Cache;
using ValreNex.Controls.Business;

namespace ValreNex.Reporting.View.Provider
{
  [Export(typeof(IViewProvider))]
  public class MeasurementHierarchyViewProvider : ViewProviderBase
  {
    /// <summary>
    /// Column names of the node rows returned by dbo.spDAL_GetMeasurementHierarchyNodes or the
    /// simple hierarchy load.
    /// </summary>
    private const string c_NodeIdColumn = "NodeID";
    private const string c_NodeDisplayNameColumn = "NodeDisplayName";
    private const string c_NodeParentIdColumn = "ParentID";
    private const string c_NodeMeasurementIdColumn = "MeasurementID";
    private const string c_NodeMeasurementPrefixColumn = "MeasurementPrefix";
    private const string c_NodeMeasurementUnitColumn = "MeasurementUnit";
    private const string c_MeasurementEngineeringName = "MeasurementEngineeringName";
    private const string c_MeasurementDescriptiveNameColumn = "MeasurementDescriptiveName";

    /// <summary>
    /// Raw HierarchyId argument; it may carry a negative sign from the list provider and is
    /// converted by DatabaseHierarchyId.
    /// </summary>
    private string m_HierarchyId;
    /// <summary>
    /// Source control IDs from the ItemFilter argument; a null or empty list means no filtering.
    /// </summary>
    private List<string> m_SourceControlIdFilter;
    private bool m_UseEngineerinNames;
    /// <summary>
    /// Null whenever no filter applies, which makes IncludeMeasurement accept every measurement.
    /// </summary>
    private HashSet<string> m_LoggedMeasurements;

    private readonly MeasurementHierarchySchema m_TableSchema = new MeasurementHierarchySchema();
    private readonly Dictionary<object, object> m_ExistingNodes = new Dictionary<object, object>(); //< track all added nodes to prevent duplicates

    /// <summary>
    /// Also used as the cache group and as the prefix of trace entries in Log.
    /// </summary>
    private const string c_MeasurementListGroupCacheKey = "MeasurementHierarchyViewProvider";
    private readonly TimeSpan c_MeasurementResultCacheTimeout = TimeSpan.FromMinutes(15);      

    public MeasurementHierarchyViewProvider()
      : base()
    {
    }


    public override string Name
    {
      get { return "ReportView_MeasurementHierarchy"; }
    }
    

    protected override ITableSchema TableSchema
    {
      get { return m_TableSchema; }
    }


    /// <summary>
    /// Unknown argument names and a null envelope are ignored; each known argument throws
    /// ArgumentDeserializationException when its data does not deserialize to the expected type.
    /// </summary>
    protected override void DeserializeViewArgument(ArgumentEnvelope argument)
    {
      if (argument != null)
      {
        switch (argument.ArgumentName)
        {
          case "HierarchyId":
            {
              DeserializeHierarchyIdArgument(argument);
              break;
            }
          case "ItemFilter":
            {
              DeserializeItemFilterArgument(argument);
              break;
            }
          case "Preferences":
            {
              DeserializePreferencesArgument(argument);
              break;
            }
        }
      }
    }


    private void DeserializeHierarchyIdArgument(ArgumentEnvelope argument)
    {            
      if (!Serializer.TryDeserialize<string>(argument.ArgumentData, out m_HierarchyId))
      {
        throw new ArgumentDeserializationException("HierarchyId", typeof(string));
      }
    }


    private void DeserializeItemFilterArgument(ArgumentEnvelope argument)
    {
      Log("Item Filter is{0}", argument.ArgumentData);

      string[] channelFilter = null;

      if (!Serializer.TryDeserialize<string[]>(argument.ArgumentData, out channelFilter))
      {
        throw new ArgumentDeserializationException("ItemFilter", typeof(IList<string>));
      }

      m_SourceControlIdFilter = new List<string>(channelFilter);
    }


    private void DeserializePreferencesArgument(ArgumentEnvelope argument)
    {
      if (!Serializer.TryDeserialize<bool>(argument.ArgumentData, out m_UseEngineerinNames))
      {
        throw new ArgumentDeserializationException("Preferences", typeof(bool));
      }
    }


    /// <summary>
    /// Order matters: the logged set must exist before BuildHierarchyTable calls IncludeRow.
    /// </summary>
    protected override DataTable GetData()
    {
      DataTable allData = GetRawData();

      BuildLoggedMeasurementDictionary();

      DataTable result = BuildHierarchyTable(allData);

      return result;
    }

    
    public override string[] GetArgumentNames()
    {
      string[] result = new string[] { "HierarchyId", "ItemFilter", "Preferences" };
      return result;
    }


    protected override PlatformDataAccess GetPlatformDataAccessInstance()
    {
      PlatformDataAccess result = PlatformDataAccessFactory.GetInstance();
      return result;
    }


    protected override bool ValidateDataTable(DataTable dataTable)
    {
      return true;
    }


    /// <summary>
    /// Reset first so a set fetched on an earlier call cannot filter a later unfiltered request.
    /// </summary>
    private void BuildLoggedMeasurementDictionary()
    {
      m_LoggedMeasurements = null;

      if (IsFilteredHierarchy)
      {
        m_LoggedMeasurements = DataAccess.GetLoggedMeasurements(m_SourceControlIdFilter.ToArray());
      }
    }
    

    /// <summary>
    /// Clears the duplicate tracking so each build starts with no known node IDs.
    /// </summary>
    private DataTable BuildHierarchyTable(DataTable allData)
    {
      m_ExistingNodes.Clear(); //< track all added nodes to prevent duplicates

      DataTable result = GetSampleDataTable();

      bool isFilteredHierarchy = IsFilteredHierarchy;

      System.Globalization.CultureInfo uiCulture = CreateUiCulture();

      foreach (DataRow row in allData.Rows)
      {
        // Folder rows always pass here; folders left empty by the filter are removed afterwards.
        if (!isFilteredHierarchy || IncludeRow(row))
        {
          AddHierarchyRow(result, row, uiCulture);
        }
      }
      
      // Each pass deletes only folders that have no children at that moment, so nested empty
      // folders need several passes. Example: folder A holds folder B, which held one filtered-out
      // measurement; pass one deletes B, pass two deletes A, pass three deletes nothing and stops
      // the loop.
      for (int i = 100; i > 0; i--)  //< 100 is arbitraty count
      {
        if (!RemoveEmptyParents(result))
        {
          break;
        }
      }

      return result;
    }


    /// <summary>
    /// Returns true when at least one folder was deleted, telling the caller to run another pass.
    /// </summary>
    private static bool RemoveEmptyParents(DataTable filtered)
    {
      bool removed = false;
      //
      // Look for the folders that are empty and delete it
      //
      string expr = string.Format("IsNull([{0}], 'Parent') = 'Parent'", MeasurementHierarchySchema.c_ItemValueColumn);
      // A row counts as a folder when its item value is null; CurrentRows leaves out rows already
      // deleted.
      DataRow[] parentRows = filtered.Select(expr, string.Empty, DataViewRowState.CurrentRows);

      foreach (DataRow parentRow in parentRows)
      {
        object beadId = parentRow[MeasurementHierarchySchema.c_BeadIdColumn];
        string findExpr = string.Format("[{0}] = '{1}'", MeasurementHierarchySchema.c_ParentBeadIdColumn, beadId);
        DataRow[] childRows = filtered.Select(findExpr);

        if (childRows == null || childRows.Length < 1)
        {
          parentRow.Delete();

          removed = true;
        }
      }

      return removed;
    }


    /// <summary>
    /// Localization problems are reported before the duplicate check, so a skipped duplicate can
    /// still log them. The first row with a given node ID wins, and later ones only post an
    /// INFORMATION diagnostic.
    /// </summary>
    private void AddHierarchyRow(DataTable hierarchyTable, DataRow row, System.Globalization.CultureInfo uiCulture)
    {
      MeasurementNode node = new MeasurementNode(row, m_UseEngineerinNames, uiCulture);

      CheckForAndLogLocalizationErrors(node);

      if (CheckForDuplicateNodes(node))
      {
        hierarchyTable.Rows.Add(new object[]{node.BeadId, node.ParentBeadId, node.DisplayTextLocalized, node.ItemValue});
      }
      else
      {
        string message = string.Format("A measurement node with ID={0} already exists. The following entry was not added to the hierarchy: {1}.", node.BeadId, node);
        ViewMessageHandlerArgs args = new ViewMessageHandlerArgs("INFORMATION", message, "Diagnostic");
        PostMessage(args);
      }        
    }
    
    
    private void CheckForAndLogLocalizationErrors(MeasurementNode node)
    {
      if (node.IsMeasurementNode && !node.MeasurementNameLocalized)
      {      
        LogMissingMeasurementDisplayText(node);        
      }

      if (node.IsMeasurementNode && !node.UnitNameLocalized)
      {
        LogMissingUnitDisplayText(node);
      }
    }



    /// <summary>
    /// Static, so each missing text is reported once for the life of the process across all
    /// instances, not once per request.
    /// </summary>
    private static List<string> m_LoggedMissingMeasurementList = new List<string>();
    private static List<string> m_LoggedMissingUnitList = new List<string>();

      

    private void LogMissingMeasurementDisplayText(MeasurementNode node)
    {
      string displayPreferenceString = GetDisplayPreferenceString();

      // Key combines preference and measurement ID, so the same measurement is reported again
      // under the other naming preference.
      string key = string.Format("{0}{1}", displayPreferenceString, node.ItemValue);
      if (!m_LoggedMissingMeasurementList.Contains(key))            
      {
        string errorDescription = string.Format("No {0} display text found for measurement '{1}' (ID: {2}, Parent Node ID: {3}).", 
          displayPreferenceString, node.ItemDisplayText, node.ItemValue, node.ParentBeadId);
        
        PostError(errorDescription, null);

        m_LoggedMissingMeasurementList.Add(key);
      }
    }


    private void LogMissingUnitDisplayText(MeasurementNode node)
    {
      // Prefix and unit keys are joined without a separator.
      string key = string.Format("{0}{1}", node.PrefixKey, node.UnitKey);

      if (!m_LoggedMissingUnitList.Contains(key))
      {
        string errorDescription = string.Format("No unit display text found for prefix key '{0}', unit key '{1}'.", 
          node.PrefixKey, node.UnitKey);
        
        PostError(errorDescription, null);

        m_LoggedMissingUnitList.Add(key);
      }      
    }


    private string GetDisplayPreferenceString()
    {
      string displayPreferenceString = "Descriptive";

      if (m_UseEngineerinNames)
      {
        displayPreferenceString = "Engineering";
      }
      return displayPreferenceString;
    }


    /// <summary>
    /// Wraps one node row. For measurement nodes the constructor resolves the localized name and
    /// unit at once, and the properties below only combine those stored results.
    /// </summary>
    private class MeasurementNode
    {
      public MeasurementNode(DataRow measurementHierarchyNodeRow, bool useEngineeringNames, System.Globalization.CultureInfo uiCulture)
      {
        m_UseEngineeringNames = useEngineeringNames;
        // Starts true; GetLocalizedMeasurementName or GetLocalizedUnit may clear it, and that
        // order matters because GetLocalizedUnit runs second.
        m_UnitRequired = true;
        _UICulture = uiCulture;

        BeadId = measurementHierarchyNodeRow[c_NodeIdColumn];
        ParentBeadId = measurementHierarchyNodeRow[c_NodeParentIdColumn];
        ItemDisplayText = measurementHierarchyNodeRow[c_NodeDisplayNameColumn];
        ItemValue = measurementHierarchyNodeRow[c_NodeMeasurementIdColumn];
        // Optional columns go through NullIfDBNull, and later code tests them against null.
        PrefixKey = DatabaseTools.NullIfDBNull(measurementHierarchyNodeRow[c_NodeMeasurementPrefixColumn]);
        UnitKey = DatabaseTools.NullIfDBNull(measurementHierarchyNodeRow[c_NodeMeasurementUnitColumn]);
        EngineeringDisplayText = DatabaseTools.NullIfDBNull(measurementHierarchyNodeRow[c_MeasurementEngineeringName]);
        DescriptiveDisplayText = DatabaseTools.NullIfDBNull(measurementHierarchyNodeRow[c_MeasurementDescriptiveNameColumn]);

        if (IsMeasurementNode)
        {
          m_LocalizedMeasurementName = GetLocalizedMeasurementName();
          m_LocalizedUnit = GetLocalizedUnit();
        }
      }


      public object DisplayTextLocalized
      {
        get 
        {
          object displayText = IsMeasurementNode ? GetLocalizedMeasurementDisplayText() : GetLocalizedGroupName();

          return displayText;
        }
      }


      public bool MeasurementNameLocalized
      {
        get
        {
          return m_LocalizedMeasurementName != null && m_LocalizedMeasurementName.ToString() != string.Empty;
        }
      }


      /// <summary>
      /// True when no unit is needed, or when a non-empty localized unit was found.
      /// </summary>
      public bool UnitNameLocalized
      {
        get 
        { 
          return !m_UnitRequired || (m_UnitRequired && m_LocalizedUnit != null && m_LocalizedUnit.ToString() != string.Empty); 
        }
      }


      /// <summary>
      /// Falls back to the raw display name. A unit is appended only when the name was localized;
      /// for example, a name "Flow" with unit "L/min" gives "Flow (L/min)".
      /// </summary>
      private object GetLocalizedMeasurementDisplayText()
      {
        string measurementName = ItemDisplayText.ToString();

        if (MeasurementNameLocalized)
        {
          measurementName = m_LocalizedMeasurementName.ToString();
        }
        
        if (MeasurementNameLocalized && m_UnitRequired && m_LocalizedUnit != null && m_LocalizedUnit.ToString() != string.Empty)
        {
          measurementName = string.Format("{0} ({1})", measurementName, m_LocalizedUnit);
        }
        
        return measurementName;
      }


      /// <summary>
      /// The measurement ID must convert to Int32. IDs below 10000, such as 42, use the common
      /// display catalog; 10000 and above, such as 10023, use names stored on the row.
      /// </summary>
      private object GetLocalizedMeasurementName()
      {
        object localizedMeasurementName = null;

        int id = Convert.ToInt32(ItemValue);

        if (id < 10000)
        {
          localizedMeasurementName = GetCommonMeasurementName(id);
        }
        else
        {           
          localizedMeasurementName = GetCustomMeasurementName();
        }

        return localizedMeasurementName;
      }


      private object GetCommonMeasurementName(int measurementId) 
      {
        return MeasurementDisplay.GetDisplayString(measurementId, _UICulture, m_UseEngineeringNames);
      }


      /// <summary>
      /// Engineering text is used only when preferred and present, otherwise descriptive text. If
      /// neither exists, the raw display text is looked up through IonNames and the unit is no
      /// longer required.
      /// </summary>
      private object GetCustomMeasurementName()
      {
        object result = null;

        if (m_UseEngineeringNames && EngineeringDisplayText != null)
        {
          result = EngineeringDisplayText;
        }
        else if(DescriptiveDisplayText != null)
        {
          result = DescriptiveDisplayText;
        }
        
        if (result == null)
        {
          result = IonNames.GetDisplayString(ItemDisplayText.ToString(), _UICulture);
          m_UnitRequired = false;
        }

        return result;
      }


      /// <summary>
      /// Starts from the URI-unescaped unit key and replaces it with the localized short name when
      /// one is found. A missing unit key clears the unit requirement, so UnitNameLocalized stays
      /// true.
      /// </summary>
      private object GetLocalizedUnit()
      {
        object unitName = null;

        if (UnitKey != null)
        {
          unitName = Uri.UnescapeDataString(UnitKey.ToString());
          string localizedUnitName = MeasurementLocalizer.LocalizeUnitShortName(UnitKey as string, PrefixKey as string);
          if (!string.IsNullOrEmpty(localizedUnitName))
          {
            unitName = localizedUnitName;
          }
        }
        else
        {
          m_UnitRequired = false;
        }

        return unitName;
      }


      /// <summary>
      /// Uses the localized group name when one exists, otherwise the raw display text.
      /// </summary>
      private object GetLocalizedGroupName()
      {
        string groupName = MeasurementGroupDisplay.GetDisplayString((string)ItemDisplayText, _UICulture);

        if (!string.IsNullOrEmpty(groupName))
        {
          return groupName;
        }

        return ItemDisplayText;
      }


      /// <summary>
      /// A node is a measurement when it has a measurement ID; folders have none.
      /// </summary>
      public bool IsMeasurementNode
      {
        get { return (ItemValue != DBNull.Value && ItemValue != null); }
      }      

      
      /// <summary>
      /// Used in the duplicate-node diagnostic message.
      /// </summary>
      public override string ToString()
      {
        string result = string.Format("NodeID={0};ParentID={1};MeasurementID={2};Text={3}", 
          BeadId, ParentBeadId, ItemValue, ItemDisplayText);

        return result;
      }


      private bool m_UseEngineeringNames;
      private bool m_UnitRequired;
      private object m_LocalizedMeasurementName;
      private object m_LocalizedUnit;
      private System.Globalization.CultureInfo _UICulture;

      public readonly object BeadId;
      public readonly object ParentBeadId;
      public readonly object ItemDisplayText;
      public readonly object ItemValue;
      public readonly object PrefixKey;
      public readonly object UnitKey;
      public readonly object EngineeringDisplayText;
      public readonly object DescriptiveDisplayText;
    }


    /// <summary>
    /// Records the node ID on first sight, so only the first occurrence returns true.
    /// </summary>
    private bool CheckForDuplicateNodes(MeasurementNode node) //< track all added nodes to prevent duplicates
    {
      bool result = !m_ExistingNodes.ContainsKey(node.BeadId);

      if (result)
      {
        m_ExistingNodes.Add(node.BeadId, null);
      }

      return result;
    }


    /// <summary>
    /// Rows without a measurement ID are always included.
    /// </summary>
    private bool IncludeRow(DataRow row)
    {
      bool include = true;

      if (!row.IsNull(c_NodeMeasurementIdColumn))
      {
        string controlMeasurementId = row[c_NodeMeasurementIdColumn].ToString();

        include = IncludeMeasurement(controlMeasurementId);
      }

      return include;
    }


    /// <summary>
    /// Compares the string form of the measurement ID against the logged set.
    /// </summary>
    protected bool IncludeMeasurement(string controlMeasurementId)
    {
      bool includeMeasurement = true;

      if (m_LoggedMeasurements != null)
      {
        includeMeasurement = m_LoggedMeasurements.Contains(controlMeasurementId);
      }

      return includeMeasurement;
    }


    private DataTable GetRawData()
    {
      // ID "99" matches the equivalency entry of MeasurementHierarchyListViewProvider; this path
      // is never cached.
      if (m_HierarchyId == "99")
      {
        return DataAccess.LoadSimpleMeasurementHierarchy();
      }
      else
      {
        // Attempt to fetch the hierarchy from the cache.
        string result = DatabaseHierarchyId.ToString();
        // The cache key is the unsigned database ID, so the filtered and unfiltered variants of
        // one hierarchy share an entry.
        DataTable cachedHierarchy = CacheProvider.Fetch(c_MeasurementListGroupCacheKey, result) as DataTable;

        if (cachedHierarchy == null)
        {
          // This hierarchy wasn't stored in the cache. Retreive it from the database.
          ParameterCollection parameters = new ParameterCollection();
          parameters.AddInputParameter("@HierarchyId", DatabaseHierarchyId);

          cachedHierarchy = DataAccess.ExecuteTableProcedure("Configuration", "dbo.spDAL_GetMeasurementHierarchyNodes", parameters);

          // Cache the retrieved hierarchy.
          CacheProvider.Cache(c_MeasurementListGroupCacheKey, result, new CacheValue(cachedHierarchy, c_MeasurementResultCacheTimeout));
        }

        return cachedHierarchy;
      }
    }


    /// <summary>
    /// Depends only on the item filter, not on the sign of the hierarchy ID.
    /// </summary>
    protected bool IsFilteredHierarchy
    {
      get { return (m_SourceControlIdFilter != null && m_SourceControlIdFilter.Count > 0); }
    }


    /// <summary>
    /// Example: "-7" gives 7, and non-numeric text gives 0; without a HierarchyId argument
    /// DBNull.Value is passed to the procedure.
    /// </summary>
    protected object DatabaseHierarchyId
    {
      get
      {
        object result;

        if (m_HierarchyId != null)
        {
          MeasurementHierarchyListViewProvider viewProvider = new MeasurementHierarchyListViewProvider();
          result = viewProvider.GetDatabaseHierarchyId(m_HierarchyId);
        }
        else
        {
          result = DBNull.Value;
        }

        return result;
      }
    }


    /// <summary>
    /// Writes the formatted message to Trace, prefixed with the provider key in brackets.
    /// </summary>
    private void Log(string format, params object[] args)
    {
      string message = string.Format(format, args);
      string entry = string.Format("[{0}]{1}", c_MeasurementListGroupCacheKey, message);

      Trace.WriteLine(entry);
    }     
  }
}
