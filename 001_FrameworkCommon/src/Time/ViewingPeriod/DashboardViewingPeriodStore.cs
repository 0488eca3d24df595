/*
 * Loads viewing period configuration from one stored procedure that returns four result sets in a
 * fixed order: date lists, their entries, entry formulas and entry aggregations. Each read step
 * fills or links into two dictionaries keyed by database id. Lists must therefore be read before
 * entries, and entries before formulas and aggregations. Both maps live on the instance and are
 * not cleared between calls. GetViewingPeriods returns the list objects with their entries
 * attached.
 */
using System;
using System.Collections.Generic;
using Framework.Common.DataAccess;
using Framework.Common.Exceptions;
using Framework.Common.Factory;
using Framework.Interfaces.Time;

namespace Framework.Common.Time.ViewingPeriod
{
  [FactoryProductionTarget(typeof(IViewingPeriodStore))]
  public class DashboardViewingPeriodStore : IViewingPeriodStore
  {
    #region Private Members

    private readonly Dictionary<int, ViewingPeriodDateList> _dateListMap = new Dictionary<int, ViewingPeriodDateList>();

    private readonly Dictionary<int, ViewingPeriodDateListEntry> _dateListEntryMap = new Dictionary<int, ViewingPeriodDateListEntry>();

    #endregion

    #region Implementation of IViewingPeriodStore

    public IEnumerable<ViewingPeriodDateList> GetViewingPeriods()
    {
      var q = new Query()
      {
        CommandText = "Dashboard.GetViewingPeriodConfiguration",
        StorageIdentifier = "ApplicationFramework"
      };

      using (var reader = ObjectFactory.Resolve<IQueryExecutor>().GetDataReader(q))
      {
        ReadDateLists(reader);

        // A missing result set stops the load with ModuleException; rows already read stay in the
        // maps.
        if (!reader.NextResult())
        {
          throw new ModuleException("Could not load viewing period configuration: missing data for date list entries.");
        }

        ReadDateListEntries(reader);

        if (!reader.NextResult())
        {
          throw new ModuleException("Could not load viewing period configuration: missing data for date list formulas.");
        }

        ReadDateListFormulas(reader);

        if (!reader.NextResult())
        {
          throw new ModuleException("Could not load viewing period configuration: missing data for date list aggregations.");
        }

        ReadDateListAggregations(reader);
      }

      return _dateListMap.Values;
    }

    private void ReadDateLists(System.Data.IDataReader reader)
    {
      while (reader.Read())
      {
        int i = 0;
        // Column 0 is the list id and column 1 its name. A repeated id makes Dictionary.Add throw.
        var dateListIdAndName = new { Id = reader.GetInt32(i++), Name = reader.GetString(i) };
        var dateList = new ViewingPeriodDateList { Name = dateListIdAndName.Name };
        _dateListMap.Add(dateListIdAndName.Id, dateList);
      }
    }

    private void ReadDateListEntries(System.Data.IDataReader reader)
    {
      while (reader.Read())
      {
        int i = 0;
        // Columns 0 to 3 are key, name, resource class name and minimum refresh seconds; column 4
        // is the owning list id.
        var dateListEntry = new ViewingPeriodDateListEntry { Key = reader.GetInt32(i++), Name = reader.GetString(i++), ResourceClassName = reader.GetString(i++), MinimumRefreshSeconds = reader.GetInt32(i++) };
        var dateListId = reader.GetInt32(i);
        _dateListEntryMap.Add(dateListEntry.Key, dateListEntry);
        // The indexer throws KeyNotFoundException when an entry names a list that was not in the
        // first result set.
        _dateListMap[dateListId].Entries.Add(dateListEntry);
      }
    }

    private void ReadDateListFormulas(System.Data.IDataReader reader)
    {
      while (reader.Read())
      {
        int i = 0;
        var dateListEntryId = reader.GetInt32(i++);
        var formula = reader.GetNullableFieldValue(i, String.Empty);
        // Column 0 links the formula to an entry read in the previous set; an unknown entry id
        // throws KeyNotFoundException.
        _dateListEntryMap[dateListEntryId].Formulas.Add(formula);
      }
    }

    private void ReadDateListAggregations(System.Data.IDataReader reader)
    {
      while (reader.Read())
      {
        int i = 0;
        var dateListEntryId = reader.GetInt32(i++);
        // After the entry id come key, name, default-selection flag, resource class name, and a
        // double sort order in column 5.
        var aggregation = new ViewingPeriodAggregation { Key = reader.GetInt32(i++), Name = reader.GetString(i++), IsDefaultSelection = reader.GetBoolean(i++), ResourceClassName = reader.GetString(i++), SortOrder = reader.GetDouble(i) };
        _dateListEntryMap[dateListEntryId].AllowedAggregations.Add(aggregation);
      }
    }

    #endregion
  }
}
