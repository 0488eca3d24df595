/*
 * Supplies localized generic, standard and daylight names for time zones, cached per language code
 * in a static dictionary shared by every instance. On the first request for a language, names come
 * from a stored procedure on the ION_Network connection. Any system time zone the database lacks
 * is then added with its own TimeZoneInfo names. GetNames maps IANA ids to Windows ids when the
 * mapped id is cached, and falls back to the id itself when nothing matches. One static lock
 * guards the cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Framework.Common.DataAccess;
using Framework.Common.Factory;
using Framework.Interfaces.Time;
using TimeZoneConverter;

namespace Framework.Common.Time
{
  [FactoryProductionTarget(typeof(IWindowsTimeZones), Lifetime = FactoryTargetLifetime.Singleton, UseDefaultConstructor = true)]
  public class WindowsTimeZones : IWindowsTimeZones
  {
    #region Private Members

    private static readonly IDictionary<string, IDictionary<string, TimeZoneNameTriple>> TimeZoneNames = new Dictionary<string, IDictionary<string, TimeZoneNameTriple>>();

    private static readonly object NameLock = new object();

    #endregion

    #region IWindowsTimeZones Members
    public TimeZoneNameTriple GetNames(string windowsTimeZoneId, string languageCode)
    {
      // The lock covers both load and lookup, so two threads asking for a new language do not both
      // load it. LoadNamesFromDatabase takes the same lock again, which Monitor allows for the
      // thread that already holds it.
      lock (NameLock)
      {
        if (TimeZoneNames.ContainsKey(languageCode) == false)
        {
          LoadNamesFromDatabase(languageCode);
        }

        // An empty name set for the language is treated as a failure and raises
        // TimeZoneNotFoundException.
        if (TimeZoneNames.ContainsKey(languageCode) == false || TimeZoneNames[languageCode].Any() == false)
        {
          throw new TimeZoneNotFoundException("Could not initialize the list of time zones.");
        }

        // On a system with IANA time zone ids, the names are looked up under the Windows id
        string mappedId;
        // The mapped id is used only if the cache holds it, so an id stored under its own name
        // still matches.
        if (TZConvert.TryIanaToWindows(windowsTimeZoneId, out mappedId) && TimeZoneNames[languageCode].ContainsKey(mappedId))
        {
          windowsTimeZoneId = mappedId;
        }

        if (TimeZoneNames[languageCode].ContainsKey(windowsTimeZoneId))
        {
          return TimeZoneNames[languageCode][windowsTimeZoneId];
        }

        // An unknown id returns a new triple with the id in all three names instead of throwing.
        return new TimeZoneNameTriple() { GenericName = windowsTimeZoneId, StandardName = windowsTimeZoneId, DaylightName = windowsTimeZoneId };
      }
    }

    private static void LoadNamesFromDatabase(string languageCode)
    {
      lock (NameLock)
      {
        // This check makes the method do nothing for a language that is already cached.
        if (TimeZoneNames.ContainsKey(languageCode))
        {
          return;
        }

        var timeZones = new Dictionary<string, TimeZoneNameTriple>();
        
        //get time zone configuration from ION_NETWORK DB
        using (var timeZoneConfigurationTable = new DataTable { Locale = CultureInfo.InvariantCulture })
        {
          var storageConfiguration = new SwcoreStorageConfiguration();
          using (var connection = storageConfiguration.GetConnection("ION_Network"))
          using (var command = new System.Data.SqlClient.SqlCommand("spTZ_GetWindowsTimeZoneNames", connection))
          {
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.AddWithValue("@LanguageCode", languageCode);
            using (var adapter = new System.Data.SqlClient.SqlDataAdapter(command))
            {
              adapter.Fill(timeZoneConfigurationTable);
            }
          }

          foreach (DataRow row in timeZoneConfigurationTable.Rows)
          {
            // Only the first row for each WindowsTimeZoneId is kept. Later duplicates are skipped
            // instead of making Add throw.
            if (timeZones.ContainsKey((string) row["WindowsTimeZoneId"]) == false)
            {
              timeZones.Add((string) row["WindowsTimeZoneId"],
                            new TimeZoneNameTriple { GenericName = (string) row["GenericName"], StandardName = (string) row["StandardName"], DaylightName = (string) row["DaylightName"] });
            }
          }
        }

        //Add the system time zones that the database doesn't list
        foreach (var timeZone in TimeZoneInfo.GetSystemTimeZones())
        {
          // Database names take precedence: a system zone is added only when its id is missing,
          // and its StandardName also fills GenericName.
          if (timeZones.ContainsKey(timeZone.Id) == false)
          {
            timeZones.Add(timeZone.Id, new TimeZoneNameTriple() { GenericName = timeZone.StandardName, StandardName = timeZone.StandardName, DaylightName = timeZone.DaylightName });
          }
        }

        // The set is cached only after both sources succeed. A failed query leaves the language
        // uncached, so the next call tries again.
        TimeZoneNames.Add(languageCode, timeZones);
      }
    }
    #endregion
  }
}
