using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IonDataApi.Core.Alarms;
using IonDataApi.Core.Alarms.AlarmTypes;
using IonDataApi.Core.Alarms.AlarmTypes.PowerQuality;
using IonDataApi.Core.Alarms.Data;
using IonDataApi.Core.IonSources;
using IonDataApi.Core.PQEvents;
using IonDataApi.Core.RawEvents;

namespace AlarmFramework.Processing
{
    /// <summary>
    /// Singleton that turns raw events into alarms. Alarm definitions are cached per source, keyed
    /// by GetSourceAwareRepresentationKey. Saved alarms and affected incident ids are collected for
    /// the host to hand on to incident processing. Work done on Parallel.ForEach workers goes
    /// through _stateLock; the other paths run on the caller's thread.
    /// </summary>
    public class AlarmProcessor
    {
        /// <summary>
        /// Guards only the first creation of _instance.
        /// </summary>
        private static readonly object instanceLock = new object();

        private static AlarmProcessor _instance;
        private readonly AlarmFactory _alarmFactory;
        private readonly AlarmDefinitionFactory _alarmDefinitionFactory;
        /// <summary>
        /// Keyed by "sourceId::representationKey". For example, source 42 with key "X" becomes
        /// "42::X", so the same key on two sources gives two entries.
        /// </summary>
        private Dictionary<string, AlarmDefinitionCache> _alarmDefinitions;
        private DateTime _alarmDefinitionCacheLastUpdateUtc;
        /// <summary>
        /// Loose dropouts are held here until every other event in the run is handled. The list is
        /// emptied at the end of each ProcessLooseDropOutEvents.
        /// </summary>
        private List<RawEvent> _unprocessedDropOutEvents;
        private List<RawEvent> _unprocessedEvents;
        /// <summary>
        /// Highest raw event id seen, whether or not it matched an alarm. The host reads it to skip
        /// live events already processed from the database.
        /// </summary>
        private int _highestEventIdProcessed;
        private List<Alarm> _updatedAlarms;
        private List<int> _affectedIncidentIds;
        private readonly object _stateLock = new object();
        /// <summary>
        /// DateTime.MaxValue means no inactive PQ alarm has been saved since the last reset.
        /// SaveAlarm only ever lowers it.
        /// </summary>
        private DateTime _earliestPQAlarmEndTimeUtcSeenInBatch;

        public IReadOnlyCollection<Alarm> UpdatedAlarms => _updatedAlarms;
        public IReadOnlyCollection<int> AffectedIncidentIds => _affectedIncidentIds;
        public int HighestEventIdProcessed => _highestEventIdProcessed;
        public DateTime EarliestPQAlarmEndTimeUtcSeenInBatch => _earliestPQAlarmEndTimeUtcSeenInBatch;
     
        public static AlarmProcessor Instance
        {
            get
            {
                // The unlocked outer check avoids taking the lock on every access once the
                // instance exists.
                if (_instance == null)
                {
                    lock (instanceLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new AlarmProcessor();
                        }
                    }
                }

                return _instance;
            }
        }

        private AlarmProcessor()
        {
            _alarmFactory = AlarmFactory.Instance;
            _alarmDefinitionFactory = AlarmDefinitionFactory.Instance;
            _alarmDefinitionCacheLastUpdateUtc = DateTime.MinValue.ToUniversalTime();
            _alarmDefinitions = new Dictionary<string, AlarmDefinitionCache>();
            _unprocessedDropOutEvents = new List<RawEvent>();
            _updatedAlarms = new List<Alarm>();
            _affectedIncidentIds = new List<int>();
            _unprocessedEvents = new List<RawEvent>();
            _highestEventIdProcessed = 0;
            // MaxValue is the "nothing seen" sentinel; the host tests for it before scheduling a
            // PQ check.
            _earliestPQAlarmEndTimeUtcSeenInBatch = DateTime.MaxValue;
        }

        /// <summary>
        /// Throws on null. Each call appends and re-sorts the whole pending list, so events from
        /// several calls are merged in time order. Must not be called while ProcessEvents is
        /// iterating _unprocessedEvents.
        /// </summary>
        public void AddRawEvents(IEnumerable<RawEvent> rawEvents)
        {
            if (rawEvents == null)
            {
                throw new ArgumentNullException("rawEvents");
            }

           _unprocessedEvents.AddRange(rawEvents);

            // Sort the events oldest to newest.  This is important for DropOut events because the Loose DropOut events will
            // need to have all of the other alarms processed so we can test if there are any existing alarms that can absorb
            // the Loose DropOut event.  That is critical because we don't want to create Loose DropOut incidents incorrectly.
            _unprocessedEvents.Sort(RawEvent.SortOldestFirstIgnorePickupDropoutTypes);
        }

        /// <summary>
        /// Order matters: refresh definitions, match events, save dirty alarms, then loose
        /// dropouts. Loose dropouts come last so they can be applied to alarms from this run.
        /// </summary>
        public void ProcessEventsToAlarms(bool resetPQConfidenceTime)
        {
            // Only a fresh batch resets the earliest PQ end time. The recursive call passes false
            // so the minimum covers everything processed in this call.
            if (resetPQConfidenceTime)
            {
                _earliestPQAlarmEndTimeUtcSeenInBatch = DateTime.MaxValue;
            }

            // Runs before ProcessEvents so definitions added in the database since the last
            // refresh count as known representation keys.
            SetupAlarmDefinitionCache();
            
            ProcessEvents();

            ProcessInternalStateAndSaveDirtyAlarms();

            // This can add events back to _unprocessedEvents through AddRawEvents, which is what
            // the recursion below picks up.
            ProcessLooseDropOutEvents();

            // If we are processing a lot of events, a single run of this process will return but not process
            // all of the events we have accumulated.  In that case, recursively call this function while
            // there are still events that haven't been processed.
            if (_unprocessedEvents.Count > 0)
            {
                ProcessEventsToAlarms(false);
            }

            // Prevent this cache from exploding out of memory
            ClearCacheIfTooLarge(false);
        }

        /// <summary>
        /// Callers must supply alarms with a non-null Source and PQEvent. Unlike
        /// ProcessInternalStateAndSaveDirtyAlarms, a null Source is not mapped to 0 here.
        /// </summary>
        public void ProcessAlarmsWithUpdatedPQEventIds(IReadOnlyCollection<Alarm> updatedAlarms, bool bulkMode)
        {
            // Alarms of one source run in order on one worker; different sources run in parallel.
            // This is the same deadlock-avoidance grouping used when saving dirty alarms.
            var alarmsGroupedBySource = updatedAlarms.GroupBy(alarm => alarm.Source.SourceId);

            // Could not do this in a lambda expression because the TryCatch would not really catch or act when it hit an exception.
            Exception caughtInParallelForEachException = null;

            Parallel.ForEach(alarmsGroupedBySource, new ParallelOptions() { MaxDegreeOfParallelism = ConfigurationFactory.Instance.MaxParallelismProcessing() }, updatedAlarmsBySource =>
            {
                foreach (var alarm in updatedAlarmsBySource)
                {
                    try
                    {
                        ProcessUpdatedAlarmFromPQEvent(alarm, alarm.PQEventID, alarm.PQEvent.EventType, bulkMode);
                    }
                    catch (Exception e)
                    {
                        // A failure does not stop the rest of the group. If several workers fail,
                        // only one exception is kept and rethrown below.
                        caughtInParallelForEachException = e;
                    }
                }
            });

            if (caughtInParallelForEachException != null)
            {
                throw new Exception("Error while processing PQ in ProcessAlarmsWithUpdatedPQEventIds.", caughtInParallelForEachException);
            }

            // Prevent this cache from exploding out of memory
            ClearCacheIfTooLarge(false);
        }
      
        /// <summary>
        /// Drops all definitions, pending events and collected results, and forces a full cache
        /// clear, which also clears events from incidents. _unprocessedDropOutEvents is left
        /// untouched.
        /// </summary>
        public void ResetState()
        {
            _alarmDefinitions = new Dictionary<string, AlarmDefinitionCache>();
            _unprocessedEvents.Clear();
            ClearCacheIfTooLarge(true);

            // also reset _updatedAlarms because they will get processed again on the next run.
            ClearUpdatedAlarms();

            _highestEventIdProcessed = 0;
            _earliestPQAlarmEndTimeUtcSeenInBatch = DateTime.MaxValue;
        }

        /// <summary>
        /// When the cache is full, definitions are kept and only alarm instances are dropped. A
        /// forced clear drops everything. Either way the counter is reset and IncidentProcessor
        /// drops its events, so the two caches stay in step.
        /// </summary>
        public void ClearCacheIfTooLarge(bool forceClear)
        {
            if (AlarmDefinitionCache.IsCacheFull() || forceClear)
            {
                AlarmDefinitionCache.ResetCacheCounter();

                if (forceClear)
                {
                    _alarmDefinitions = new Dictionary<string, AlarmDefinitionCache>();
                }
                else
                {
                    // Only clear the alarm instances and keep the definitions that we built to help SQL run smarter.
                    foreach (var representationKey in _alarmDefinitions.Keys)
                    {
                        _alarmDefinitions[representationKey].ClearInstances();
                    }
                }

                // whereever were clacing the entire AlarmDefinitionCache then we must clear incident definitions as well
                IncidentProcessor.Instance.ClearEventsFromIncidents();
            }
        }

        public void ClearUpdatedAlarms()
        {
            // New lists are assigned rather than cleared, so a collection already handed out
            // through UpdatedAlarms or AffectedIncidentIds keeps its contents.
            _updatedAlarms = new List<Alarm>();
            _affectedIncidentIds = new List<int>();
        }

        private void AddAffectedIncident(int incidentId)
        {
            lock (_stateLock)
            {
                // -1 means no incident. The list holds each id once; Contains is a linear scan.
                if (incidentId != -1 && !_affectedIncidentIds.Contains(incidentId))
                {
                    _affectedIncidentIds.Add(incidentId);
                }
            }
        }

        /// <summary>
        /// For example, source 17 and key "A" give "17::A".
        /// </summary>
        private static string GetSourceAwareRepresentationKey(long sourceId, string existingRepKey)
        {
            return $"{sourceId}::{existingRepKey}";
        }

        private void SetupAlarmDefinitionCache()
        {
            IReadOnlyCollection<AlarmDefinition> alarmDefinitionsFromDatabase;
            // Captured before the query, so a definition changed while the query runs falls after
            // this stamp and is fetched again next time.
            var newCacheTimestampUtc = DateTime.UtcNow;

            // An empty cache, on the first run or after ResetState, triggers a full load instead
            // of an incremental one.
            if (_alarmDefinitions.Count == 0)
            {
                // First time through just get them all
                alarmDefinitionsFromDatabase = _alarmDefinitionFactory.GetAlarmDefinitions();
            }
            else
            {
                // Otherwise only get new or updates
                alarmDefinitionsFromDatabase = _alarmDefinitionFactory.GetAlarmDefinitions(_alarmDefinitionCacheLastUpdateUtc);
            }

            foreach (var alarmDefinitionFromDatabase in alarmDefinitionsFromDatabase)
            {
                var newAlarmDefinitionCache = new AlarmDefinitionCache(
                    alarmDefinitionFromDatabase.RepresentationKey,
                    alarmDefinitionFromDatabase.Source,
                    alarmDefinitionFromDatabase.Type,
                    false,
                    AlarmFactory.CreateConcreteAlarmType(alarmDefinitionFromDatabase.Type).AreEventsRequiredToRepresentInternalState());

                // Since we are doing multisource processing, we need to use a combination of sourceid + repkey
                if (!_alarmDefinitions.ContainsKey(newAlarmDefinitionCache.SourceAwareRepresentationKey))
                {
                    // Only copy over ones that do not already exist in the cache
                    _alarmDefinitions[newAlarmDefinitionCache.SourceAwareRepresentationKey] = newAlarmDefinitionCache;
                }
            }
            _alarmDefinitionCacheLastUpdateUtc = newCacheTimestampUtc;
        }
        
        /// <summary>
        /// Each event is tried first against types whose key is already cached, then against
        /// self-classifying types. The first type that takes the event wins.
        /// </summary>
        private void ProcessEvents()
        {
            // Get all of the unprocessed events (for the first run these would have been put in by the initial load
            // for subsequent runs they were put in the unprocessed list by the previous run of the process.)
            foreach (var rawEvent in _unprocessedEvents)
            {
                // Check the existing representational keys first. This includes all of the alarms that were in our cache defininitions
                // already as well as any alarms that we have created in the cache based on this run.
                var processed = false;
                foreach (var alarm in _alarmFactory.GetUniqueRepresentationKeyConcreteAlarmTypes())
                {
                    processed = ProcessEventForKnownAlarmType(rawEvent, alarm, true);
                    // Clears state the candidate type picked up from this event, whether or not it
                    // matched, before the next event or type uses it.
                    alarm.ClearStatePostProcessing();
                    if (processed)
                    {
                        break;
                    }
                }

                if (!processed)
                {
                    // Now handle alarms that classify themselves and get checked against all types
                    foreach (var selfClassifyingAlarm in _alarmFactory.GetSelfClassifyingConcreteAlarmTypes())
                    {
                        processed = ProcessEventForKnownAlarmType(rawEvent, selfClassifyingAlarm, false);
                        selfClassifyingAlarm.ClearStatePostProcessing();
                        if (processed)
                        {
                            break;
                        }
                    }
                }

                if (rawEvent.Id > _highestEventIdProcessed)
                {
                    _highestEventIdProcessed = rawEvent.Id;
                }
            }

            // The whole list is cleared at once. Nothing inside the loop may add to it, which is
            // why deferred loose dropouts go to their own list.
            _unprocessedEvents.Clear();
        }

        /// <summary>
        /// Returns true when the event was consumed: added to an existing alarm, used to start a
        /// new one, or deferred as a loose dropout.
        /// </summary>
        private bool ProcessEventForKnownAlarmType(
            RawEvent rawEvent,
            Alarm candidateAlarmType,
            bool lookForMatchingRepKeysOnly)
        {
            var result = false;
            var representationKey = candidateAlarmType.GenerateRepresentativeKey(rawEvent);
            var key = GetSourceAwareRepresentationKey(rawEvent.Source.SourceId, representationKey);
            var foundKnownRepresentationKey = _alarmDefinitions.ContainsKey(key);
            // With lookForMatchingRepKeysOnly set, an unknown key ends here without calling
            // IsValidEventForThisAlarmType. Without it, a known key is not required.
            var continueProcessing = (lookForMatchingRepKeysOnly && foundKnownRepresentationKey) ||
                                     (!lookForMatchingRepKeysOnly && candidateAlarmType.IsValidEventForThisAlarmType(rawEvent));
            if (!continueProcessing)
            {
                return false;
            }

            // Now let's process the alarm based on what we know
            if (foundKnownRepresentationKey)
            {
                // We have see this representational key so go ahead and add it to the list of things to look at
                if (candidateAlarmType.CanEventBelongToExistingAlarm(rawEvent))
                {
                    var matchingRepAlarm = _alarmDefinitions[key].FindMatchingAlarmInstance(rawEvent);
                    if (matchingRepAlarm != null)
                    {
                        // Found the right alarm, add the event to it.
                        Alarm.AddEventToAlarmInstance(matchingRepAlarm, rawEvent);
                        result = true;
                    }
                }
            }

            if (!result)
            {
                // We did not find an existing matching alarm, let's check to see if this type can define 
                // a new alarm type from the rawEvent given
                if (candidateAlarmType.CanEventCreateANewAlarm(rawEvent, false))
                {
                    // Exact type match, so a subclass would not be deferred. Returning true stops
                    // any other type from claiming the event.
                    if (candidateAlarmType.GetType() == typeof(LooseDropoutEventAlarm))
                    {
                        _unprocessedDropOutEvents.Add(rawEvent);
                        result = true;
                    }
                    else
                    {
                        // Need to create a fresh copy of the alarm type we are building here so that we can start with a clean slate
                        // on nullable fields
                        var newAlarm = AlarmFactory.CreateConcreteAlarmType(candidateAlarmType.Type, -1);
                        Alarm.AddEventToAlarmInstance(newAlarm, rawEvent);

                        AddAlarmToCache(newAlarm, rawEvent.Source, key);
                        result = true;
                    }
                }
            }

            return result;
        }

        private void ProcessLooseDropOutEvents()
        {
            // Loose DropOut events need to be processed after all other events and alarms
            foreach (var rawEvent in _unprocessedDropOutEvents)
            {
                // Find the alarm(s) to apply it to ...
                var alarmToApplyTo = _alarmFactory.GetAlarmForUnassociatedDropout(rawEvent);
                if (alarmToApplyTo == null)
                {
                    // we did not find an alarm, deal with orphan dropouts
                    if (rawEvent.GetOriginalEventType() != RawEventType.DropOut)
                    {
                        // this will cause an endless loop because event will keep being added and it's original type defaults to 'DropOut'
                        rawEvent.EventType = rawEvent.GetOriginalEventType();
                        // The event goes back to the main pending list under its original type.
                        // The recursive call in ProcessEventsToAlarms then processes it as that
                        // type.
                        AddRawEvents(new List<RawEvent> { rawEvent });
                    }
                    else
                    {
                        // Need to create a fresh copy of the alarm type we are building here so that we can start with a clean slate
                        // on nullable fields
                        var dropoutAlarm = AlarmFactory.CreateConcreteAlarmType("ALM_LOOSE_DROPOUT", -1);
                        dropoutAlarm.AddDropoutEvent(rawEvent);
                        var key = GetSourceAwareRepresentationKey(rawEvent.Source.SourceId, dropoutAlarm.RepresentationKey);
                        AddAlarmToCache(dropoutAlarm, rawEvent.Source, key);

                        //*** Save it
                        SaveAlarm(dropoutAlarm);
                    }
                }
                else
                {
                    // Found one or more to apply it to ...
                    alarmToApplyTo.AddDropoutEvent(rawEvent);

                    // Replace the alarm if it's in the updated list
                    var addToUpdatedAlarms = true;
                    // Keeps a single entry per alarm Id in _updatedAlarms. When an entry is
                    // replaced, SaveAlarm is told not to add a second copy.
                    for (var i = 0; i < _updatedAlarms.Count; i++)
                    {
                        if (_updatedAlarms[i].Id == alarmToApplyTo.Id)
                        {
                            _updatedAlarms[i] = alarmToApplyTo;
                            addToUpdatedAlarms = false;
                            break;
                        }
                    }

                    // Replace the instance version in the cache
                    var key = GetSourceAwareRepresentationKey(rawEvent.Source.SourceId, alarmToApplyTo.RepresentationKey);
                    // Assumes a cache entry exists for this key; the indexer throws
                    // KeyNotFoundException otherwise.
                    _alarmDefinitions[key].UpdateById(alarmToApplyTo);

                    // Save it
                    SaveAlarm(alarmToApplyTo, addToUpdatedAlarms);
                }
            }

            _unprocessedDropOutEvents.Clear();
        }

        /// <summary>
        /// Process a given alarm which was update with PQ
        /// If alarm type is same as as the updated type, add it to updated list to process the incident
        /// else create a new alarm type and save it
        /// </summary>
        /// <param name="bestCandidateAlarmInstance">The alarm that matched better as per PQ</param>
        /// <param name="pqEventID">PQ Event ID to be updated on the alarm</param>
        /// <param name="pqEventType">The event type based on which the classification is being updated</param>
        /// <param name="bulkMode">Indicates if we should process alarms in bulk or individually</param>
        private void ProcessUpdatedAlarmFromPQEvent(Alarm bestCandidateAlarmInstance, int pqEventID, PQEventType pqEventType, bool bulkMode)
        {
            //Get the new classification
            var newAlarmClassification = PowerQualityHelper.GetAlarmCategoryFromPQEvent(pqEventType);

            //If Classification matches alarm type then add the alarm to updated alarms & process the incident
            if (newAlarmClassification == bestCandidateAlarmInstance.Type)
            {
                // only add when not in bulk mode (during backfill PQ jobs)
                if (!bulkMode)
                {
                    // Runs on Parallel.ForEach workers, so writes to the shared list take
                    // _stateLock.
                    lock (_stateLock)
                    {
                        _updatedAlarms.Add(bestCandidateAlarmInstance);
                    }
                }
            }
            else
            {
                // It is alright to call this even in Bulk Mode because we will have to remove the incident if the alarm is being 
                // classified to a new type due to the PQ event id getting updated.
                if (!bulkMode)
                {
                    AddAffectedIncident(bestCandidateAlarmInstance.AssociatedIncidentId);
                }

                // get a brand new alarm type that we can update and save as a new alarm without using any lazy loading postUpdate stuff to mess it up
                var updatedClassificationAlarm = Alarm.ConvertAlarmInstanceToNewType(bestCandidateAlarmInstance, newAlarmClassification);

                // We do not want to keep the same incident id or it will not get regrouped with the new classification
                updatedClassificationAlarm.AssociatedIncidentId = -1;

                // This classifcation doesn't have a title/description based off events, so make something that we can use as a key for Alarms/Incidents
                var rawEvent = new RawEvent();
                rawEvent.Effect = "PQClassified";
                rawEvent.Cause = "PQClassified";

                updatedClassificationAlarm.RepresentationKey = updatedClassificationAlarm.GenerateRepresentativeKey(rawEvent);
                updatedClassificationAlarm.OverrideRepresentativeEffectCause("PQClassified");
                updatedClassificationAlarm.PQEventID = pqEventID;

                // Kick off the migration
                UpdateAlarmClassification(bestCandidateAlarmInstance, updatedClassificationAlarm, bulkMode);
            }
        }

        /// <summary>
        /// ProcessInternalState runs here and again inside SaveAlarm, so it must tolerate being
        /// called twice on the same alarm.
        /// </summary>
        private void ProcessInternalStateAndSaveDirtyAlarms()
        {
            // Run all the internal state checks after we have processed all of the events
            List<Alarm> updatedAlarmsList = new List<Alarm>();
            foreach (var alarmDefinition in _alarmDefinitions.Values)
            {
                foreach (var updatedAlarm in alarmDefinition.GetDirtyAlarms())
                {
                    updatedAlarm.ProcessInternalState();
                    updatedAlarmsList.Add(updatedAlarm);
                }
            }

            // Get the updated alarms grouped by their source.  This is necessary to avoid a deadlock because of foriegn table dependencies
            // and parallel processing.  When multiple events from the same source are processed in parallel, a deadlock will occur
            // This could happen when multiple events starting or ending exactly at the same time are prcoessed for the same source of events.
            // Note, this deadlock is precurred because of foriegn table dependencies in the database.
            // i.e. if 2 calls for data from the same source are processed at the same time, then
            // 1st call -> CreateAlarm: - Create Incident (not committed) - Attempt to relate alarm -> incident (locked waiting for prior run incident (note: not in database at this time))
            // 2nd call -> CreateAlarm: - Create Incident (not committed) - Attempt to relate alarm -> incident (locked waiting for Incident create from 1st call to be inserted in db and committed)
            // This configuration causes a deadlock and this starts seeing things like "Transaction 453 was deadlocked on resources with another process ...""
            // This is caused by network latency between the database and compute being slow compared to the processing speedes on our server.
            // We need to either provide locks within the SProc or let parallel processing run only 1 item at a time.
            // we don't want to turn off parallel processing because under more optimum configurations (i.e. co-located servers vs in the cloud), we want that capability
            var alarmsGroupedBySource = updatedAlarmsList.GroupBy(alarm => alarm.Source == null ? 0 : alarm.Source.SourceId);
      
            // Could not do this in a lambda expression because the TryCatch would not really catch or act when it hit an exception.
            Exception caughtInParallelForEachException = null;

            // Alarms with no Source all fall into group 0 and are saved one after another.
            Parallel.ForEach(alarmsGroupedBySource, new ParallelOptions() { MaxDegreeOfParallelism = ConfigurationFactory.Instance.MaxParallelismProcessing() }, updatedAlarmsBySource =>
            {
                foreach (var alarm in updatedAlarmsBySource)
                {
                    try
                    {
                        SaveAlarm(alarm);
                    }
                    catch (Exception e)
                    {
                        caughtInParallelForEachException = e;
                    }
                }
            });

            if (caughtInParallelForEachException != null)
            {
                throw new Exception("Error while Saving Alarms in ProcessInternalStateAndSaveDirtyAlarms.", caughtInParallelForEachException);
            }
        }

        /// <summary>
        /// Called from parallel workers. The PQ end time and the updated-alarm list change only
        /// when the factory reports a successful save.
        /// </summary>
        private void SaveAlarm(Alarm alarm, bool addToUpdatedAlarms = true)
        {
            alarm.ProcessInternalState();
            if (_alarmFactory.Save(alarm))
            {
                // identify the earliest end time seen in our batch so we have a chance to reject PQ backfill requests during the confidence delay time
                // we're allowing active alarms to skip this because we don't have a true end time, it's set to code max, just the same as our earliest seen start time logic.
                // this is critical or you will block all new alart processing until an alarm ends!
                if (!alarm.IsActive && PowerQualityHelper.IsPowerQualityAlarm(alarm))
                {
                    // because this is a threaded system, we can't just check and set, we need to set this one  atomic at a time
                    lock (_stateLock)
                    {
                        // Only moves earlier. Active alarms are excluded above because their end
                        // time is not a real end.
                        if (alarm.EndTimeUtc < _earliestPQAlarmEndTimeUtcSeenInBatch)
                        {
                            // Set it so that we don't try to process PQ after we may have missed an alarm event in the case that we are importing
                            // events that are very old (causes problems with confidence period processing)
                            _earliestPQAlarmEndTimeUtcSeenInBatch = alarm.EndTimeUtc;
                            // Marks the stored value as UTC for the host's UTC comparisons.
                            // DateTime comparison itself ignores Kind.
                            _earliestPQAlarmEndTimeUtcSeenInBatch = DateTime.SpecifyKind(_earliestPQAlarmEndTimeUtcSeenInBatch, DateTimeKind.Utc);
                        }
                    }
                }

                if (addToUpdatedAlarms)
                {
                    // because this is a threaded system, we can't just check and set, we need to set this one  atomic at a time
                    lock (_stateLock)
                    {
                        _updatedAlarms.Add(alarm);
                    }
                }
            }
        }

        /// <summary>
        /// Cache changes happen under _stateLock. The database update runs outside it, so workers
        /// for other sources do not wait on it.
        /// </summary>
        private void UpdateAlarmClassification(Alarm originalAlarm, Alarm updatedAlarm, bool bulkMode)
        {
            updatedAlarm.ProcessInternalState();

            var oldKey = GetSourceAwareRepresentationKey(originalAlarm.Source.SourceId, originalAlarm.RepresentationKey);
            var isPQAlarm = PowerQualityHelper.IsPowerQualityAlarm(originalAlarm);
            lock (_stateLock)
            {
                if (!isPQAlarm)
                {
                    // A non-PQ original loses its whole definition entry, even in bulk mode. A PQ
                    // original loses only its own instance, and only outside bulk mode.
                    _alarmDefinitions.Remove(oldKey);
                }

                if (!bulkMode)
                {
                    if (isPQAlarm)
                    {
                        // Assumes the old key is still cached; the indexer throws otherwise.
                        _alarmDefinitions[oldKey].RemoveById(originalAlarm.Id);
                    }

                    var newKey = GetSourceAwareRepresentationKey(updatedAlarm.Source.SourceId, updatedAlarm.RepresentationKey);
                    // True when the key is already cached. Only then can AddAlarmToCache refuse an
                    // alarm older than the entry's oldest start.
                    var newCacheEntry = _alarmDefinitions.ContainsKey(newKey);

                    AddAlarmToCache(updatedAlarm, updatedAlarm.Source, newKey, newCacheEntry);
                }
            }

            // In bulk mode the cache keeps no copy of the new alarm and it is not queued for
            // incident processing.
            if (_alarmFactory.UpdateAlarmClassification(updatedAlarm, bulkMode))
            {
                if (!bulkMode)
                {
                    lock (_stateLock)
                    {
                        _updatedAlarms.Add(updatedAlarm);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the definition entry on first use. Parallel callers must hold _stateLock, as
        /// UpdateAlarmClassification does.
        /// </summary>
        private void AddAlarmToCache(
            Alarm alarm,
            IonSource source,
            string sourceRepresentationKey,
            bool doNotAddIfOldest = false)
        {
            if (!_alarmDefinitions.ContainsKey(sourceRepresentationKey))
            {
                _alarmDefinitions[sourceRepresentationKey] = new AlarmDefinitionCache(
                    alarm.RepresentationKey,
                    source,
                    alarm.Type,
                    true,
                    alarm.AreEventsRequiredToRepresentInternalState());
            }

            // An alarm older than anything cached under the key is not added. Instead the entry is
            // marked as no longer holding all data.
            if (doNotAddIfOldest)
            {
                if (_alarmDefinitions[sourceRepresentationKey].IsOlderThanOldestStartTime(alarm.StartTimeUtc))
                {
                    _alarmDefinitions[sourceRepresentationKey].ClearHasAllDataFlag();
                    return;
                }
            }

            _alarmDefinitions[sourceRepresentationKey].AddAlarm(alarm);
        }
    }
}
