/*
 * Supplies localized generic, standard and daylight names for IANA time zones, keyed by IANA name,
 * for each language code. A language's names are fetched from the ION_Network database through a
 * stored procedure the first time they are requested, then cached in a process-wide static
 * dictionary. Every read and write of that cache happens under one shared lock. Callers get a
 * read-only wrapper over the cached dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using Framework.Common.DataAccess;
using Framework.Common.Factory;
using Framework.Interfaces.Time;

namespace Framework.Common.Time
{
    /// <summary>
    /// This class contains information about IANA time zones.
    /// This class... reads from the database.
    /// </summary>
    [FactoryProductionTarget(typeof(IIanaTimeZones), Lifetime = FactoryTargetLifetime.Singleton, UseDefaultConstructor = true)]
    public class IanaTimeZones : IIanaTimeZones
    {
        /// <summary>
        /// Keyed by language code, then by IANA name. Entries are never removed, so a language that
        /// returned no rows stays cached empty and every later call for it throws.
        /// </summary>
        private static readonly IDictionary<string, IDictionary<string, TimeZoneNameTriple>> TimeZoneNames = new Dictionary<string, IDictionary<string, TimeZoneNameTriple>>();

        private static readonly object NameLock = new object();

        /// <summary>
        /// Returns a collection of time zone names for the IANA name passed in. The triple returned includes the generic, standard, and daylight names. Explenation: http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/zone_tzid.html
        /// </summary>
        public IDictionary<string, TimeZoneNameTriple> GetIanaTimeZoneNames(string languageCode)
        {
            // LoadNamesFromDatabase takes this same lock again. C# locks are re-entrant, so the
            // nested lock on the same thread does not deadlock.
            lock (NameLock)
            {
                if (!TimeZoneNames.ContainsKey(languageCode))
                {
                    LoadNamesFromDatabase(languageCode);
                }

                // A language code that yields no rows is treated as a failure rather than
                // returning an empty dictionary.
                if (!TimeZoneNames.ContainsKey(languageCode) || !TimeZoneNames[languageCode].Any())
                {
                    throw new ArgumentOutOfRangeException("languageCode", "Could not initialize the list of time zones.");
                }

                return new ReadOnlyDictionary<string, TimeZoneNameTriple>(TimeZoneNames[languageCode]);
            }
        }

        private static void LoadNamesFromDatabase(string languageCode)
        {
            lock (NameLock)
            {
                // Rechecked under the lock, because Dictionary.Add would throw on a language code
                // that is already cached.
                if (TimeZoneNames.ContainsKey(languageCode))
                {
                    return;
                }

                var result = new Dictionary<string, TimeZoneNameTriple>();
                using (var dt = new DataTable())
                {
                    dt.Locale = CultureInfo.InvariantCulture;
                    var configuration = new SwcoreStorageConfiguration();
                    using (var conn = configuration.GetConnection("ION_Network"))
                    {
                        using (var cmd = new SqlCommand("spTZ_GetIanaTimeZoneNames", conn))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@LanguageCode", languageCode);
                            using (var da = new SqlDataAdapter(cmd))
                            {
                                da.Fill(dt);
                            }
                        }
                    }

                    foreach (DataRow row in dt.Rows)
                    {
                        // Only the first row for each IANA name is kept. Later duplicates are
                        // skipped instead of making Add throw.
                        if (!result.ContainsKey((string)row["IanaName"]))
                        {
                            result.Add((string)row["IanaName"], new TimeZoneNameTriple()
                            {
                                GenericName = (string)row["GenericName"],
                                StandardName = (string)row["StandardName"],
                                DaylightName = (string)row["DaylightName"],
                            });

                        }
                    }
                }

                // The entry is added only after every row has been read. If the query throws, no
                // entry is cached and the next call retries the load.
                TimeZoneNames.Add(languageCode, result);
            }
        }
    }
}
