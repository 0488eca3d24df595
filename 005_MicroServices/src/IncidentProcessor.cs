using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IonDataApi.Core.Alarms;
using IonDataApi.Core.Alarms.Data;
using IonDataApi.Core.Incidents;
using IonDataApi.Core.Incidents.Data;

namespace AlarmFramework.Processing
{
    public class IncidentProcessor
    {
        private static readonly object instanceLock = new object();

        private static IncidentProcessor _instance;
        private readonly IncidentFactory _incidentFactory;
        private Dictionary<string, IncidentDefinitionCache> _incidentDefinitions;
        private List<Alarm> _unprocessedAlarms;

        /// <summary>
        /// Created lazily on first access; the second null check under the lock keeps two racing
        /// threads from each building an instance.
        /// </summary>
        public static IncidentProcessor Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (instanceLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new IncidentProcessor();
                        }
                    }
                }

                return _instance;
            }
        }

        private IncidentProcessor()
        {
            _incidentFactory = IncidentFactory.Instance;
            _unprocessedAlarms = new List<Alarm>();
            _incidentDefinitions = new Dictionary<string, IncidentDefinitionCache>();
        }

        /// <summary>
        /// Alarms accumulate until ProcessAlarmsToIncidents runs; a null sequence throws before
        /// anything is added.
        /// </summary>
        public void AddAlarms(IEnumerable<Alarm> alarms)
        {
            if (alarms == null)
            {
                throw new ArgumentNullException("alarms");
            }

            _unprocessedAlarms.AddRange(alarms);

            // Sort the alarms oldest to newest.  This is important because of how we can via our calling functions update the
            // AlarmCacheDefinitions.  We may traverse the list of alarms for an update and some one that was processed previously 
            // can have its end time updated and that will update the AlarmDefinitionCache.  Therefore, if we have processed new alarms that
            // we have a chance to "catch" them and process them correctly.  The order would not matter much except for DropOut alarms which
            // need to be processed from oldest to newest for loose DropOuts alarms.
            _unprocessedAlarms.Sort(Alarm.SortOldestFirst);
        }
        
        /// <summary>
        /// Stops at the first cache that reports a purge, so an incident id is expected to live in
        /// at most one definition cache.
        /// </summary>
        public void PurgeFromCache(int incidentId)
        {
            foreach (var incident in _incidentDefinitions.Values)
            {
                if (incident.PurgeFromCache(incidentId))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Order matters: definitions must be loaded before alarms are matched, and dirty incidents
        /// are saved before the cache may drop its instances.
        /// </summary>
        public void ProcessAlarmsToIncidents()
        {
            SetupIncidentDefinitionCache();

            ProcessAlarms(_unprocessedAlarms);

            ProcessInternalStateAndSaveDirtyIncidents();

            ClearCacheIfTooLarge(false);
        }

        private void ProcessInternalStateAndSaveDirtyIncidents()
        {
            // Run all the internal state checks after we have processed all of the alarms
            List<Incident> updatedIncidentsList = new List<Incident>();
            foreach (var incidentDefinition in _incidentDefinitions.Values)
            {
                foreach (var updatedIncident in incidentDefinition.GetDirtyIncidents())
                {
                    updatedIncident.ProcessInternalState();
                    updatedIncidentsList.Add(updatedIncident);
                }
            }

            // Get the updated incidents grouped by their type.  This is necessary to avoid a deadlock because of foriegn table dependencies
            // and parallel processing.  When multiple incidents that are (coincidentally) of the same type are processed in parallel a 
            // deadlock will occur because 2 sets of the same LOCK[] statements will be processed and could then deadlock in the tables
            // structured prior to the addition of incident classification.
            // Note, this deadlock is precurred because of foriegn table dependencies in the database.
            // i.e. if 2 calls of an alarm of type SWELL are processed in parallel then
            // 1st call -> CreateIncident: - Create Incident (not committed) - Attempt to relate Incident -> IncidentClassification (locked waiting for IncidentClassification create)
            // 2nd call -> CreateIncident: - Create Incident (not committed) - Attempt to relate Incident -> IncidentClassification (locked waiting for Incident create from 1st call)
            // This configuration causes a deadlock and this starts seeing things like "Transaction 453 was deadlocked on resources with another process ...""
            // We need to either provide locks within the SProc or let parallel processing run only 1 item at a time.
            // we don't want to turn off parallel processing because under more optimum configurations (i.e. co-located servers vs in the cloud), we want that capability
            var incidentsGroupedByType = updatedIncidentsList.GroupBy(inc => inc.Type);

            // Could not do this in a lambda expression because the TryCatch would not really catch or act when it hit an exception.
            Exception caughtInParallelForEachException = null;

            // Each type group is one parallel branch, and its incidents are saved one after
            // another, so no two incidents of the same type are saved at once.
            Parallel.ForEach(incidentsGroupedByType, new ParallelOptions() { MaxDegreeOfParallelism = ConfigurationFactory.Instance.MaxParallelismProcessing() }, updatedIncidentsByType =>
            {
                foreach (var updatedIncident in updatedIncidentsByType)
                {
                    try
                    {
                        _incidentFactory.Save(updatedIncident);
                        // Post-save cleanup runs only when the save succeeded; a failed incident
                        // is left as it was.
                        updatedIncident.CleanSelfPostProcessing();
                    }
                    catch (Exception e)
                    {
                        // A failure doesn't stop the remaining saves; only the last exception
                        // recorded survives to be rethrown.
                        caughtInParallelForEachException = e;
                    }
                }
            });

            // Rethrown only after every group has finished, so all possible saves have already
            // been attempted.
            if (caughtInParallelForEachException != null)
            {
                throw new Exception("Error while Saving Incidents in ProcessInternalStateAndSaveDirtyIncidents.", caughtInParallelForEachException);
            }
        }

        /// <summary>
        /// Loads from the database only when the dictionary is empty, for example on first use or
        /// after a forced clear. A repeated key overwrites the earlier entry.
        /// </summary>
        private void SetupIncidentDefinitionCache()
        {
            if (_incidentDefinitions.Count == 0)
            {
                var incidentDefinitionFromDatabase = _incidentFactory.GetIncidentDefinitions();
                foreach (var incidentDefinition in incidentDefinitionFromDatabase)
                {
                    _incidentDefinitions[incidentDefinition.RepresentationKey] = incidentDefinition;
                }
            }
        }

        public void ResetState()
        {
            _unprocessedAlarms.Clear();
            ClearCacheIfTooLarge(true);
        }

        public void ClearCacheIfTooLarge(bool forceClear)
        {
            // The shared cache counter is reset on either path.
            if (IncidentDefinitionCache.IsCacheFull() || forceClear)
            {
                IncidentDefinitionCache.ResetCacheCounter();

                if (forceClear)
                {
                    // Dropping every definition makes the next run reload them from the database.
                    _incidentDefinitions = new Dictionary<string, IncidentDefinitionCache>();
                }
                else
                {
                    // Definitions stay keyed, but their cached incident instances are discarded.
                    foreach (var representationKey in _incidentDefinitions.Keys)
                    {
                        _incidentDefinitions[representationKey].ClearInstances();
                    }
                }
            }
        }

        public void ClearEventsFromIncidents()
        {
            foreach (var representationKey in _incidentDefinitions.Keys)
            {
                _incidentDefinitions[representationKey].ClearEventsFromIncidents();
            }
        }

        /// <summary>
        /// Priority per alarm: an existing non-generic incident, then a new non-generic one, then
        /// generic types. An alarm that fits none is dropped when the list is cleared.
        /// </summary>
        private void ProcessAlarms(List<Alarm> unprocessed)
        {
            foreach (Alarm alarm in unprocessed)
            {
                var processed = false;
                var candidateNongenericIncidentTypes = _incidentFactory.GetNonGenericConcreteIncidentTypes();

                // check all non-generic clasifications for existing incidents
                foreach (Incident candidateIncidentType in candidateNongenericIncidentTypes)
                {
                    if (candidateIncidentType.IsValidAlarmForIncidentType(alarm))
                    {
                        // If this is a valid classification, we need to check if there's an existing match to apply it to
                        var matchingIncident = ProcessAlarmIntoExistingIncident(candidateIncidentType, alarm);
                        if (matchingIncident != null)
                        {
                            processed = true;
                            break;
                        }
                    }
                }

                // then check  nongeneric for valid new cases
                if (!processed)
                {
                    foreach (Incident candidateIncidentType in candidateNongenericIncidentTypes)
                    {
                        if (candidateIncidentType.IsValidAlarmForIncidentType(alarm) 
                            && candidateIncidentType.CanAlarmCreateNewIncident(alarm))
                        {
                            // And we need to create a new incident if none yet exist
                            ProcessAlarmIntoNewIncident(candidateIncidentType, alarm);
                            processed = true;
                            break;
                        }
                    }
                }

                // then check the generics for existing incidents and finally new matches
                if (!processed)
                {
                    // Within the generic types, each type tries an existing match and then a new
                    // incident before the next type is tried. An earlier type can therefore create
                    // a new incident even when a later type has a match.
                    var candidateGenericIncidentTypes = _incidentFactory.GetGenericConcreteIncidentTypes();
                    foreach (Incident candidateIncidentType in candidateGenericIncidentTypes)
                    {
                        if (candidateIncidentType.IsValidAlarmForIncidentType(alarm))
                        {
                            // If this is a valid classification, we need to check if there's an existing match to apply it to
                            var matchingIncident = ProcessAlarmIntoExistingIncident(candidateIncidentType, alarm);
                            if (matchingIncident != null)
                            {
                                processed = true;
                                break;
                            }

                            if (candidateIncidentType.CanAlarmCreateNewIncident(alarm))
                            {
                                ProcessAlarmIntoNewIncident(candidateIncidentType, alarm);
                                processed = true;
                                break;
                            }
                        }
                    }
                }
            }

            // Clear the alarms afterwards.
            unprocessed.Clear(); 
        }

        /// <summary>
        /// The new incident is only cached and gets saved when the dirty incidents are collected.
        /// </summary>
        private void ProcessAlarmIntoNewIncident(Incident candidateIncidentType, Alarm alarm)
        {
            // Need to create a fresh copy of the incident type we are building here so that we can start with a clean slate
            // on nullable fields
            Incident newIncident = IncidentFactory.CreateConcreteIncidentType(candidateIncidentType.Type);
            newIncident.AddAlarm(alarm);

            AddIncidentToCache(newIncident);
        }

        /// <summary>
        /// Returns null when nothing matched. On reclassification it still returns the original
        /// instance, and callers only test it for null.
        /// </summary>
        private Incident ProcessAlarmIntoExistingIncident(Incident candidateIncidentType, Alarm alarm)
        {
            Incident matchingIncident = null;

            if (candidateIncidentType.CanAlarmBelongToExistingIncident(alarm))
            {
                var representationKey = candidateIncidentType.GenerateRepresentativeKey(alarm);
                if (_incidentDefinitions.ContainsKey(representationKey))
                {
                    // We have see this representational key so go ahead and add it to the list of things to look at
                    matchingIncident = _incidentDefinitions[representationKey].FindMatchingIncidentInstance(alarm);
                    if (matchingIncident != null)
                    {
                        matchingIncident.AddAlarm(alarm);
                        if (matchingIncident.IncidentTypeClassificationChanged())
                        {
                            // Incident type needs to be reclassified to a new classification type
                            var newIncidentClassificationInstance = matchingIncident.GetNewClassificationTypeInstance();

                            // Remove the original from the collection.
                            _incidentDefinitions[representationKey].RemoveIncident(matchingIncident);
                            // Removing an emptied cache keeps the key absent, so later lookups
                            // skip it and AddIncidentToCache rebuilds it if needed.
                            if (_incidentDefinitions[representationKey].IsEmpty())
                            {
                                _incidentDefinitions.Remove(representationKey);
                            }

                            // don't use Id from original because it could go back in the cache with the incorrect incident classification in DB
                            newIncidentClassificationInstance.Id = matchingIncident.Id;

                            // Add the updated classification to the collection.
                            AddIncidentToCache(newIncidentClassificationInstance);
                        }
                        else
                        {
                            // Adding an alarm can change an incident's position within its cache,
                            // so the cache is re-sorted.
                            _incidentDefinitions[representationKey].SortIncidents();
                        }
                    }
                }
            }

            return matchingIncident;
        }

        /// <summary>
        /// The first incident seen for a representation key creates that key's cache.
        /// </summary>
        private void AddIncidentToCache(Incident incident)
        {
            if (!_incidentDefinitions.ContainsKey(incident.RepresentationKey))
            {
                _incidentDefinitions[incident.RepresentationKey] = new IncidentDefinitionCache(incident.RepresentationKey, true);
            }

            _incidentDefinitions[incident.RepresentationKey].AddIncident(incident);
        }
    }
}
