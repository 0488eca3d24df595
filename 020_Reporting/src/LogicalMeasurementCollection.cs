/*
 * Maps logical measurement names, each with an optional default measurement name, to concrete
 * measurement identities per source. After names are added, InitializeIdentities takes the source
 * identities and, for each source, asks LogicalMeasurementMapping for the measurement configured
 * under the key prefix_logicalName, falling back to the default measurement. Each result is
 * recorded in two shared dictionaries: source id to measurement identities, and measurement id to
 * logical name. The source and id lookups read only those dictionaries, so before initialization
 * they return empty results or null. A data-access instance from the platform factory resolves
 * names to data-store ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ValreNex.Reporting.View.Platform;

namespace ValreNex.Reporting.View.Provider
{
    public class LogicalMeasurementCollection : List<LogicalMeasurement>
    {
        /// <summary>
        /// Key is prefix, underscore, logical name; e.g. prefix "Trend" and name "Flow" give
        /// "Trend_Flow".
        /// </summary>
        private const string c_ConfigurationItemKeyFormat = "{0}_{1}";

        /// <summary>
        /// Filled during initialization with the resolved measurement's id and the default
        /// measurement's id; the first logical name stored for an id is kept.
        /// </summary>
        private Dictionary<int, string> m_MeasurementIdToLogicalNameMapping = new Dictionary<int,string>();
        /// <summary>
        /// Per-source lists of resolved measurements; a source that resolved no measurement has no
        /// entry.
        /// </summary>
        private Dictionary<string, IdentityMappingCollection> m_SourceIdToMeasurementIdentityMapping
            = new Dictionary<string, IdentityMappingCollection>();
        private PlatformDataAccess m_dataAccess;

        private string m_ConfigurationItemKeyPrefix;

        /// <summary>
        /// The prefix is combined with each logical name to form the configuration key looked up
        /// per source.
        /// </summary>
        public LogicalMeasurementCollection(string configurationItemkeyPrefix)
        {
            m_ConfigurationItemKeyPrefix = configurationItemkeyPrefix;

            m_dataAccess = PlatformDataAccessFactory.GetInstance();
        }

        public void AddLogicalMeasurement(string logicalMeasurementName)
        {
            this.Add(new LogicalMeasurement(logicalMeasurementName));
        }

        public void AddLogicalMeasurement(string logicalMeasurementName, string defaultMeasurementName)
        {
            this.Add(new LogicalMeasurement(logicalMeasurementName, defaultMeasurementName));
        }

        public bool DoesContain(string logicalMeasurementName)
        {
            // Exact, case-sensitive match on the logical name.
            LogicalMeasurement measurement = Find(i => i.LogicalMeasurementName == logicalMeasurementName);

            if (measurement != null)
            {
                return true;
            }
            
            return false;
        }

        public string[] LogicalNames
        {
            get
            {
                // Returns null, not an empty array, when no entry has a non-empty name; null
                // entries are skipped.
                string[] result = null;
                
                List<LogicalMeasurement> collection = FindAll(i => !(i == null) && !string.IsNullOrEmpty(i.LogicalMeasurementName));

                if (collection != null && collection.Count > 0)
                {
                    List<string> measurementNames = new List<string>(collection.Count);
                    foreach (LogicalMeasurement lm in collection)
                    {
                        measurementNames.Add(lm.LogicalMeasurementName);
                    }
                    result = measurementNames.ToArray();
                }

                return result;
            }
        }

        public Dictionary<int, string> MeasurementIdToLogicalNameMappings
        {
            // The live dictionary is returned, not a copy.
            get { return m_MeasurementIdToLogicalNameMapping; }
        }

        /// <summary>
        /// Return only a list of all measurements identities associated with a logical measurement -- regardless of the 
        /// associated source.
        /// </summary>        
        public IdentityMappingCollection GetAllMeasurementIdentities()
        {
            IdentityMappingCollection measurements = new IdentityMappingCollection();

            // Source-mapped measurements come first, then one new identity per non-null default
            // name, and the whole list is passed to UpdateIdentityMapping and GetDataStoreIds.
            measurements.AddRange(GetMeasurementIdentitiesMappedToASource());
            measurements.AddRange(GetDefaultMeasurementIdentities());
            UpdateIdentityMappingCollection(measurements);

            return measurements;
        }

        public IdentityMappingCollection GetMeasurementIdentities(string sourceId)
        {
            IdentityMappingCollection measurements = new IdentityMappingCollection();

            // An unknown source, or one mapped to null, yields a new empty collection; a known one
            // returns the stored collection itself, so a caller's changes affect later lookups.
            if (DoesDictionaryContainKeyAndValue(m_SourceIdToMeasurementIdentityMapping, sourceId))
            {
                measurements = m_SourceIdToMeasurementIdentityMapping[sourceId];
            }

            return measurements;
        }

        public MeasurementIdentityMapping GetMeasurementForLogicalMeasurementAndSource(string logicalMeasurementName, string sourceId)
        {
            // Null when the source has no mapping; otherwise the first measurement with a
            // data-store id whose id maps back to this logical name.
            if (!DoesDictionaryContainKeyAndValue(m_SourceIdToMeasurementIdentityMapping, sourceId))
            {
                return null;
            }

            IdentityMappingCollection measurementsForSource = m_SourceIdToMeasurementIdentityMapping[sourceId];
            MeasurementIdentityMapping measurement = FindMeasurementIdentitiesForLogicalMeasurement(measurementsForSource, logicalMeasurementName);

            return measurement;
        }

        public int? GetMeasurementIdForLogicalMeasurementAndSource(string logicalMeasurementName, string sourceId)
        {
            MeasurementIdentityMapping measurement = GetMeasurementForLogicalMeasurementAndSource(logicalMeasurementName, sourceId);

            if (measurement != null)
            {
                // A matched measurement always has a non-null id, since the search skips null ids;
                // e.g. a DataStoreId of "42" gives 42.
                Int32 result = Convert.ToInt32(measurement.DataStoreId);

                return result;
            }

            return null;
        }

        public string GetMeasurementNameForLogicalMeasurementAndSource(string logicalMeasurementName, string sourceId)
        {
            MeasurementIdentityMapping measurement = GetMeasurementForLogicalMeasurementAndSource(logicalMeasurementName, sourceId);

            if (measurement != null)
            {
                return measurement.Name;
            }

            return null;
        }

        public string GetLogicalNameForMeasurementId(int measurementId)
        {
            // Null when the id was never recorded during initialization.
            if (DoesDictionaryContainKey(m_MeasurementIdToLogicalNameMapping, measurementId))
            {
                return m_MeasurementIdToLogicalNameMapping[measurementId];
            }

            return null;
        }

        public LogicalMeasurement GetLogicalMeasurement(string logicalMeasurementName)
        {
            LogicalMeasurement result = Find((lm) => { return MatchLogicalMeasurement(lm, logicalMeasurementName); });
            return result;
        }

        public void InitializeIdentities(IdentityMappingCollection sources)
        {
            // Null entries are skipped; each call appends to the same per-source lists, so calling
            // it again grows them.
            List<LogicalMeasurement> measurements = FindAll(i => i != null);
            foreach (LogicalMeasurement measurement in measurements)
            {
                InitializeIdentitiesForLogicalMeasurement(sources, measurement);
            }
        }

        private MeasurementIdentityMapping FindMeasurementIdentitiesForLogicalMeasurement(IdentityMappingCollection measurements, string logicalMeasurementName)
        {
            // The cast relies on the collection holding MeasurementIdentityMapping entries, which
            // is what initialization stores.
            MeasurementIdentityMapping measurement = (MeasurementIdentityMapping)measurements.Find(i => i != null && i.DataStoreId != null && MatchIdentityMappingToLogicalMeasurement(i, logicalMeasurementName));

            return measurement;
        }

        private void InitializeIdentitiesForLogicalMeasurement(IdentityMappingCollection sources, LogicalMeasurement logicalMeasurement)
        {
            // The key depends only on the logical name, so it is built once before the source
            // loop.
            string configurationItemKeyName = GetConfigurationItemKeyName(logicalMeasurement);

            // Each entry is cast to SourceIdentityMapping; sources without a data-store id are
            // skipped.
            foreach (SourceIdentityMapping source in sources)
            {
                if (source.DataStoreId != null)
                {
                    string sourceId = source.DataStoreId;

                    // A new mapping object is created per source with the same key and returns the
                    // configured measurement for that source, or null.
                    LogicalMeasurementMapping measurementMapping = new LogicalMeasurementMapping(configurationItemKeyName, m_dataAccess);
                    MeasurementIdentityMapping measurement = measurementMapping.GetMeasurementIdentityMappingForSource(sourceId);

                    if (measurement == null)
                    {
                        // if we don't have any logged identities to go off of, we'll use the default
                        if (string.IsNullOrEmpty(logicalMeasurement.DefaultMeasurementName))
                        {
                            // if there is no measurement name, it is invalid so we can't do anything with it
                            continue;
                        }
                        // Example: no configured measurement for a source and default name "Flow"
                        // gives a new identity named "Flow" resolved through the data access.
                        measurement = GetDefaultMeasurementIdentity(logicalMeasurement);
                    }

                    // Add the logical measurement name(s) to the source/measurement mapping
                    AddLogicalMeasurementToSourceMeasurementMapping(sourceId, measurement);

                    // Add the logical measurement name(s) to the measurement id mapping
                    AddLogicalMeasurementToMeasurementIdMapping(logicalMeasurement, measurement);
                }
            }
        }

        private void AddLogicalMeasurementToSourceMeasurementMapping(string sourceId, MeasurementIdentityMapping measurement)
        {
            IdentityMappingCollection measurementIdentities;

            if (m_SourceIdToMeasurementIdentityMapping.ContainsKey(sourceId))
            {
                measurementIdentities = m_SourceIdToMeasurementIdentityMapping[sourceId];
            }
            else
            {
                measurementIdentities = new IdentityMappingCollection();
                m_SourceIdToMeasurementIdentityMapping.Add(sourceId, measurementIdentities);
            }

            // Every call appends, even if the measurement is already listed, and then data-store
            // ids are fetched again for the whole list, re-resolving earlier entries.
            measurementIdentities.Add(measurement);

            m_dataAccess.GetDataStoreIds(measurementIdentities);
        }

        private void AddLogicalMeasurementToMeasurementIdMapping(LogicalMeasurement logicalMeasurement, MeasurementIdentityMapping measurement)
        {
            // Convert.ToInt32 turns a null id into 0, so any unresolved measurement is recorded
            // under key 0.
            int measurementId = Convert.ToInt32(measurement.DataStoreId);
            if (!m_MeasurementIdToLogicalNameMapping.ContainsKey(measurementId))
            {
                m_MeasurementIdToLogicalNameMapping.Add(measurementId, logicalMeasurement.LogicalMeasurementName);
            }

            // The default measurement's ControlId is added as a further key for the same logical
            // name, again only if that key is still free.
            MeasurementIdentityMapping defaultMeasurement = GetDefaultMeasurementIdentity(logicalMeasurement);
            if (defaultMeasurement != null)
            {
                int defaultMeasurementId = Convert.ToInt32(defaultMeasurement.ControlId);
                if (!m_MeasurementIdToLogicalNameMapping.ContainsKey(defaultMeasurementId))
                {
                    m_MeasurementIdToLogicalNameMapping.Add(defaultMeasurementId, logicalMeasurement.LogicalMeasurementName);
                }
            }
        }

        private bool DoesDictionaryContainKeyAndValue(Dictionary<string, IdentityMappingCollection> dictionary, string key)
        {
            if (dictionary == null)
            {
                return false;
            }

            // True only for a present key with a non-null collection; a null key makes ContainsKey
            // throw.
            if (dictionary.ContainsKey(key) && dictionary[key] != null)
            {
                return true;
            }

            return false;
        }


        private bool DoesDictionaryContainKey(Dictionary<int, string> dictionary, int key)
        {
            if (dictionary == null)
            {
                return false;
            }

            if (dictionary.ContainsKey(key))
            {
                return true;
            }

            return false;
        }

        private string GetConfigurationItemKeyName(LogicalMeasurement logicalMeasurement)
        {
            string result = String.Format(c_ConfigurationItemKeyFormat, m_ConfigurationItemKeyPrefix, logicalMeasurement.LogicalMeasurementName);

            return result;
        }

        private MeasurementIdentityMapping GetDefaultMeasurementIdentity(LogicalMeasurement logicalMeasurement)
        {
            MeasurementIdentityMapping measurement = null;

            if (!string.IsNullOrEmpty(logicalMeasurement.DefaultMeasurementName))
            {
                // The identity starts with only its name and goes through UpdateIdentityMapping
                // before return; a null or empty default name gives null.
                measurement = new MeasurementIdentityMapping(logicalMeasurement.DefaultMeasurementName, null, null);

                m_dataAccess.UpdateIdentityMapping(measurement);
            }
            return measurement;
        }

        private IdentityMappingCollection GetDefaultMeasurementIdentities()
        {
            IdentityMappingCollection measurements = new IdentityMappingCollection();
            // Filters on null only, so an empty default name still produces an identity here,
            // unlike GetDefaultMeasurementIdentity.
            List<LogicalMeasurement> collection = FindAll(i => i != null && i.DefaultMeasurementName != null);

            foreach (LogicalMeasurement logicalMeasurement in collection)
            {
                MeasurementIdentityMapping mim = new MeasurementIdentityMapping(logicalMeasurement.DefaultMeasurementName, null, null);
                measurements.Add(mim);
            }

            // All defaults are resolved in one batch call.
            m_dataAccess.UpdateIdentityMapping(measurements);

            return measurements;
        }

        private IdentityMappingCollection GetMeasurementIdentitiesMappedToASource()
        {
            IdentityMappingCollection measurements = new IdentityMappingCollection();

            foreach (IdentityMappingCollection measurementsIdsInSource in m_SourceIdToMeasurementIdentityMapping.Values)
            {
                foreach (MeasurementIdentityMapping measurement in measurementsIdsInSource)
                {
                    // Contains drops a measurement already gathered from another source, under the
                    // collection's equality rules.
                    if (!measurements.Contains(measurement))
                    {
                        measurements.Add(measurement);
                    }
                }
            }

            return measurements;
        }

        private Boolean MatchIdentityMappingToLogicalMeasurement(IIdentityMapping measurement, string logicalMeasurementName)
        {
            // Unresolved measurements never match.
            if (measurement.DataStoreId == null)
            {
                return false;
            }

            int measurementId = Convert.ToInt32(measurement.DataStoreId);

            if (m_MeasurementIdToLogicalNameMapping.ContainsKey(measurementId) && m_MeasurementIdToLogicalNameMapping[measurementId] == logicalMeasurementName)
            {
                return true;
            }

            return false;
        }

        private Boolean MatchLogicalMeasurement(LogicalMeasurement measurement, string logicalMeasurementName)
        {
            // A null logical name never matches, even when searching for null.
            if (measurement.LogicalMeasurementName == null)
            {
                return false;
            }

            if (measurement.LogicalMeasurementName == logicalMeasurementName)
            {
                return true;
            }

            return false;
        }

        private void UpdateIdentityMappingCollection(IdentityMappingCollection identities)
        {
            // The mapping update is followed by a data-store id fetch over the same collection.
            m_dataAccess.UpdateIdentityMapping(identities);
            m_dataAccess.GetDataStoreIds(identities);
        }
    }
}
