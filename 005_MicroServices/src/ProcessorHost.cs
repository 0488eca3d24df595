/*
 * Turns logged events and power-quality recorder readings into alarms and incidents on a single
 * long-running background task that the constructor starts. Producers call ProcessEventData to
 * queue events and ProcessRecorderData to arm a delayed power-quality check; the task owns all
 * other state. On each start or restart the task loads settings and singletons, cleans corrupt
 * data, and works through the database backlog in a fixed order: orphaned events, missed events,
 * missed power-quality events, then orphaned alarms. It then loops over the queue until Stop is
 * called and the queue is idle. Failures restart this whole sequence after a growing delay, up to
 * a fixed error limit.
 */
using Framework.Common.Factory;
using Framework.Common.ClientServices;
using IonDataApi.Core.Alarms;
using IonDataApi.Core.Alarms.Data;
using IonDataApi.Core.Incidents;
using IonDataApi.Core.Incidents.Data;
using IonDataApi.Core.IonQuantities.Data;
using IonDataApi.Core.IonSources;
using IonDataApi.Core.IonSources.Data;
using IonDataApi.Core.PQEvents.Data;
using IonDataApi.Core.RawEvents;
using IonDataApi.Core.RawEvents.Data;
using ValreNex.SystemLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PowerMonitoring.LogSubsystem.Pipeline;

namespace AlarmFramework.Processing
{
    [FactoryProductionTarget(typeof(ILogDataProcessor))]
    public class ProcessorHost : ILogDataProcessor, IDisposable
    {
        #region Constants

        private const string IDENTIFIER_NAME = "Alarm Processor Host";
        private const int MaxEventProcessingBatchSize = 2000;
        private const int MaxPQEventProcessingBatchSize = 2500;
        private const int MaxAlarmProcessingBatchSize = 2000;
        private const int WaitForEventsToAppearInQueueMs = 1000;
        private const int WaitForAbortConditionTestMs = 500;  // Time to wait for abort condition (_stop) to be tested again
        private const int SleepTimeOnErrorMs = 60 * 1000; // One minute sleep after error to try again

        /// <summary>
        /// Contiguous failures of the whole start-and-process cycle allowed before the task gives
        /// up; the count returns to zero only after a loop pass that did work.
        /// </summary>
        private const int MaxErrorsBeforeAbort = 100;
        /// <summary>
        /// Running total of events back-processed from the database after which alarm indexes are
        /// rebuilt mid-backlog, and the total is restarted.
        /// </summary>
        private const int MaxBulkEventsBeforeRebuildIndex = 1000000;
        #endregion

        #region Fields

        /// <summary>
        /// Started in the constructor and awaited by Stop; it runs ProcessorActionThread for the
        /// object's lifetime.
        /// </summary>
        private readonly Task _processingTask;
        /// <summary>
        /// Queue shared between callers of ProcessEventData (any thread) and the processing task,
        /// which is the only consumer; the concurrent queue keeps events in arrival order.
        /// </summary>
        private readonly BlockingCollection<EventLogData> _eventsToBeProcessed = new BlockingCollection<EventLogData>(new ConcurrentQueue<EventLogData>());
        /// <summary>
        /// Events with a numeric id at or below this value were already handled by back-processing,
        /// so queued copies are skipped; it is zeroed on every initialization.
        /// </summary>
        private int _highestEventIdProcessedFromDatabase = 0;
        private bool _disposed;
        private bool _stop;
        /// <summary>
        /// True while an item is being added or a loop pass is doing work; Continue keeps the task
        /// running after Stop while this is set.
        /// </summary>
        private bool _isBusy;
        private int _contiguousErrorCount;
        /// <summary>
        /// Delay read from the "ProcessorThrottleMs" setting and applied between busy batches; zero
        /// or less disables it.
        /// </summary>
        private int _processingThrottleMs = 0;

        /// <summary>
        /// Local-time deadline for the next periodic index rebuild; MaxValue means no timed rebuild
        /// until RebuildIndexes first succeeds and schedules one five days later.
        /// </summary>
        private DateTime _nextIndexRebuild = DateTime.MaxValue;
        /// <summary>
        /// MinValue makes the first ReapDeletedIncidents call run at once; later calls run at most
        /// every 30 minutes.
        /// </summary>
        private DateTime _nextDeletedIncidentReap = DateTime.MinValue;
        /// <summary>
        /// Recorder measurement names whose arrival means a power-quality event may need
        /// associating with alarms.
        /// </summary>
        private HashSet<string> _pqEventQuantityNames;

        /// <summary>
        /// Guards the three power-quality times below, because ProcessRecorderData writes them from
        /// the caller's thread while the processing task reads and resets them.
        /// </summary>
        private object _syncPQEventAssociationsFlags = new object();
        /// <summary>
        /// Time after which the loop runs a power-quality association pass; MaxValue means no pass
        /// is armed.
        /// </summary>
        private DateTime _nextCheckForPQEventAssociationsUtc = DateTime.MaxValue;
        /// <summary>
        /// Lower bound that association passes start from; in non-forced updates it only moves
        /// earlier, and every stored value is at least _oldestConsideredPQEventTimeUtc.
        /// </summary>
        private DateTime _highestPQEventConfidenceTimeUtc = DateTime.MaxValue;
        /// <summary>
        /// Earliest recorder timestamp seen since the last association pass; MaxValue means none is
        /// pending.
        /// </summary>
        private DateTime _pqEventRecievedToProcessTimeUtc = DateTime.MaxValue;
        private DateTime _oldestConsideredPQEventTimeUtc = DateTime.MinValue;

        /// <summary>
        /// Sources looked up by id are reused until this UTC time, after which ClearSourceCache
        /// empties the cache.
        /// </summary>
        private DateTime _sourceCacheExpiry;
        private Dictionary<int, IonSource> _sourceCache = new Dictionary<int, IonSource>();

        private AlarmProcessor _alarmProcessor;
        private IncidentProcessor _incidentProcessor;
        private IncidentFactory _incidentFactory;
        private AlarmFactory _alarmFactory;
        private RawEventFactory _eventFactory;
        private PQEventFactory _pqEventFactory;
        private IonSourceFactory _sourceFactory;
        private ConfigurationFactory _configurationFactory;
        private StringClassificationFactory _stringClassificationFactory;

        #endregion

        #region Properties

        /// <summary>
        /// Reports whether the host is working on queued events or a power-quality pass, as read
        /// without a lock.
        /// </summary>
        public bool IsBusy { get { return _isBusy; } }

        #endregion

        #region Constructors

        /// <summary>
        /// Starting the task here means the object begins processing as soon as it is constructed;
        /// Dispose or Stop must be called to end it.
        /// </summary>
        public ProcessorHost()
        {
            // Any recorder value whose Measurement matches one of these names exactly triggers a
            // power-quality check.
            _pqEventQuantityNames = new HashSet<string> {
                "Voltage Disturbance Duration",
                "Voltage Disturbance Maximum Voltage on Input V1",
                "Voltage Disturbance Minimum Voltage on Input V1",
                "Voltage Disturbance Maximum Voltage on Input V2",
                "Voltage Disturbance Minimum Voltage on Input V2",
                "Voltage Disturbance Maximum Voltage on Input V3",
                "Voltage Disturbance Minimum Voltage on Input V3",
                "Voltage Transient Duration on Input V1",
                "Voltage Transient Maximum Voltage on Input V1",
                "Voltage Transient Duration on Input V2",
                "Voltage Transient Maximum Voltage on Input V2",
                "Voltage Transient Duration on Input V3",
                "Voltage Transient Maximum Voltage on Input V3"
            };

            // Cached sources are kept for five minutes before the first clear.
            _sourceCacheExpiry = DateTime.UtcNow.AddMinutes(5);
            _sourceCache = new Dictionary<int, IonSource>();

            // LongRunning asks for a dedicated thread, since the loop blocks and sleeps for the
            // host's lifetime.
            _processingTask = Task.Factory.StartNew(ProcessorActionThread, TaskCreationOptions.LongRunning);
        }
        #endregion

        #region ILogDataProcessor Implementation
        /// <summary>
        /// Setting _isBusy before enqueueing keeps Continue true, so an event added while Stop is
        /// waiting is still drained. The collection throws after Dispose has disposed it.
        /// </summary>
        public void ProcessEventData(EventLogData eventData)
        {
            _isBusy = true;
            _eventsToBeProcessed.Add(eventData);
        }

        public void ProcessRecorderData(RecorderLogData recorderData)
        {
            // Null data or a null value list is ignored rather than treated as an error.
            if (recorderData == null || recorderData.Values == null) return;

            foreach (RecorderValue value in recorderData.Values)
            {
                // Each matching value lowers the pending event time to this record's timestamp and
                // arms a check; several matches in one record give the same result as one.
                if (_pqEventQuantityNames.Contains(value.Measurement))
                {
                    SetPQEventTime(recorderData.TimestampUtc);
                    SetPQCheckRequired();
                }
            }
        }

        /// <summary>
        /// Waveform and burst data are accepted and ignored by this processor.
        /// </summary>
        public void ProcessWaveformData(WaveformLogData waveformData) { }

        public void ProcessBurstData(BurstData burstData) { }
        #endregion

        #region Methods

        /// <summary>
        /// Setting _stop only ends the loops once Continue is false, so the wait lasts until the
        /// queue is idle or the error limit is reached. A second call returns at once without
        /// waiting.
        /// </summary>
        public void Stop()
        {
            if(_stop)
            {
                return;
            }

            _stop = true;
            _processingTask.Wait();
        }

        /// <summary>
        /// Disposing stops and waits for the task first, so the queue is never disposed while the
        /// task is still taking from it.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            Stop();
            _eventsToBeProcessed.Dispose();
        }

        private bool Continue()
        {
            // Example: after Stop the loop runs on while a pass finds work, and exits on the first
            // idle pass; at 100 contiguous errors it exits whatever the other flags are.
            return ((!_stop || _isBusy) && _contiguousErrorCount < MaxErrorsBeforeAbort);
        }

        /// <summary>
        /// Outer retry loop: each pass runs the full initialize, clean and backlog sequence before
        /// entering ProcessingLoop, and any exception escaping these steps lands in the catch below
        /// and, unless the limit is reached, leads to another full pass.
        /// </summary>
        private void ProcessorActionThread()
        {
            Logger.Write(LogPriority.Status, IDENTIFIER_NAME, "Starting Alarm Processor Host.");

            // Doing a total processing backlog of Events/Alarm/Incident
            Thread.CurrentThread.Name = "Alarm Processing Thread";
            Thread.Sleep(WaitForEventsToAppearInQueueMs);  // wait for something to record so the index will be rebuilt.

            while (Continue())
            {
                try
                {
                    // Reloads singletons, settings and maps on every pass, so a restart after an
                    // error works from fresh configuration.
                    InitializeState();

                    try
                    {
                        // Failure here is logged and processing carries on; other startup steps
                        // rethrow and restart the cycle.
                        SoftwareAlarmSupport.CreateAlarmDefinitionsForAllEnabledRules();
                    }
                    catch (Exception e)
                    {
                        Logger.Write(LogPriority.Critical, IDENTIFIER_NAME, "Unable to Create SW Alarm Definitions.  Continuing to process.", e);
                    }

                    RemoveDuplicateAlarmsAndEmptyIncidents(); // do not proceed if we had errors.

                    // Orphaned events run first, and recovery raises the highest processed event
                    // id so the later steps start above them.
                    RecoverEventsNotInAlarms();

                    // Back-processing passes false for incident building, so alarms it leaves
                    // without an incident are fetched afterwards by RecoverAlarmsNotInIncidents.
                    BackProcessEventsInDatabase();

                    BackProcessPQEventsInDatabase();

                    RecoverAlarmsNotInIncidents();

                    ReapDeletedIncidents();

                    // State built up during the backlog is cleared before live processing starts.
                    _incidentProcessor.ResetState();
                    _alarmProcessor.ResetState();
                    // Sets the flag that GetLastConfidencePQTimeFromSettings checks on later
                    // starts to limit how far back power-quality events are scanned.
                    SetFullBacklogProcessingComplete();

                    ProcessingLoop();  // This should run forever until told to stop.
                }
                catch (Exception e)
                {
                    _contiguousErrorCount += 1;
                    // The abort decision uses the count after incrementing; on the 100th error no
                    // sleep happens and Continue then ends the outer loop.
                    bool willAbort = _contiguousErrorCount >= MaxErrorsBeforeAbort;
                    string message = string.Format("Alarm Processor Host encountered an error {0} time(s). Will abort at {1} contiguous errors.", _contiguousErrorCount, MaxErrorsBeforeAbort);
                    Logger.Write(LogPriority.Status, IDENTIFIER_NAME, message, e);

                    if (willAbort)
                    {
                        string message1 = string.Format("Alarm Processor Host is aborting after {0} errors(s).", _contiguousErrorCount);
                        Logger.Write(LogPriority.Confidential, IDENTIFIER_NAME, message1);
                    }
                    else
                    {
                        // Example: errors 1 to 5 wait 60,000 ms each; error 6 waits 360,000 ms
                        // (six minutes); error 99 waits 5,940,000 ms (99 minutes).
                        int sleepMs;
                        // Set a minute delay between errors for 5 errors.. then lengthen the delay up to "MaxErrorsBeforeAbort" times 60 seconds
                        if (_contiguousErrorCount <= 5)
                        {
                            sleepMs = SleepTimeOnErrorMs;
                        }
                        else
                        {
                            sleepMs = SleepTimeOnErrorMs * _contiguousErrorCount;
                        }
                        string message1 = string.Format("Alarm Processor Host is waiting for {0}ms.", sleepMs);
                        Logger.Write(LogPriority.Status, IDENTIFIER_NAME, message1);

                        // The processors may still be null when the failure happened before
                        // InitializeState resolved them.
                        if(_incidentProcessor != null)
                        {
                            _incidentProcessor.ResetState();
                        }
                        if(_alarmProcessor != null)
                        {
                            _alarmProcessor.ResetState();
                        }

                        Thread.Sleep(sleepMs);

                        //  Do not rebuild indexes after every error event.
                        //  Rebuilding indexes could chew up a bunch of processing.. "Just in case"
                        if(_contiguousErrorCount%5 == 0)
                        {
                            // Runs on errors 5, 10, 15 and so on; RebuildIndexes logs and
                            // rethrows, and the exception is swallowed here so the retry
                            // continues.
                            try
                            {
                                RebuildIndexes();
                            }
                            catch (Exception)
                            {
                                // RebuildIndexes has already logged the failure; keep retrying.
                            }
                        }

                        // remove whats in the queue that presumably caused the error - it probably won't fix itself...
                        EventLogData eventData;
                        while(_eventsToBeProcessed.Count > 0 && (_eventsToBeProcessed.TryTake(out eventData, 0) && eventData != null));
                    }
                }
            }
        }

        private void InitializeState()
        {
            try
            {
                // A failed inventory load is turned into an exception so the outer loop counts it
                // as an error and retries.
                if (!ServiceInventoryLoader.TryLoad())
                {
                    throw new InvalidOperationException("Unable to load the Service Inventory.");
                }

                // Resolve singletons
                _alarmFactory = AlarmFactory.Instance;
                _eventFactory = RawEventFactory.Instance;
                _pqEventFactory = PQEventFactory.Instance;
                _incidentFactory = IncidentFactory.Instance;
                _configurationFactory = ConfigurationFactory.Instance;
                _sourceFactory = IonSourceFactory.Instance;
                _stringClassificationFactory = StringClassificationFactory.Instance;
                _alarmProcessor = AlarmProcessor.Instance;
                _incidentProcessor = IncidentProcessor.Instance;

                // Refresh the state
                UpdateThreadCulture();
                // The true argument here and in the classification load is the initial-load form;
                // UpdateConfigurationSettings later calls with false on every loop pass.
                _configurationFactory.LoadSettingValues(true);
                _processingThrottleMs = _configurationFactory.GetSettingAsInt("ProcessorThrottleMs", 0);
                _stringClassificationFactory.LoadClassificationValues(true);
                // Zeroed so that ProcessEvents accepts every queued id until back-processing
                // raises it again.
                _highestEventIdProcessedFromDatabase = 0;
                // Power-quality times are clamped to this value by SetPQConfidenceTime and
                // GetLastConfidencePQTimeFromSettings, so nothing older is scanned.
                _oldestConsideredPQEventTimeUtc = _configurationFactory.GetOldestConsideredPQEventTimeUtc();
                // Both times are reset to MaxValue, meaning nothing pending;
                // BackProcessPQEventsInDatabase sets the confidence time before the first pass.
                _highestPQEventConfidenceTimeUtc = DateTime.MaxValue;
                _pqEventRecievedToProcessTimeUtc = DateTime.MaxValue;

                // Load local maps
                MeasurementNameMap.Instance.Load();
                SourceNameMap.Instance.Load();
                DefaultQuantityLabelMap.Instance.Load();
            }
            catch (Exception e)
            {
                Logger.Write(LogPriority.Critical, IDENTIFIER_NAME, "Unable to Initialize the Alarm Processor Host. ", e);
                throw;
            }
        }

        private void RebuildIndexes()
        {
            try
            {
                Logger.Write(LogPriority.Status, IDENTIFIER_NAME, "Alarm Processor Host is rebuilding Alarm Indexes.");
                _alarmFactory.RebuildIndexes();
                // Uses local time, matching the DateTime.Now comparison in ProcessingLoop; the
                // next rebuild is only scheduled when this one succeeded.
                _nextIndexRebuild = DateTime.Now.AddDays(5);
            }
            catch (Exception e)
            {
                Logger.Write(LogPriority.Critical, IDENTIFIER_NAME, "Unable to Rebuild Alarm Indexes. ", e);
                // Rethrown so startup steps fail and restart the cycle; the error path in
                // ProcessorActionThread catches it itself.
                throw;
            }
        }

        private void UpdateThreadCulture()
        {
            // Applies to this thread, and the default setting also covers threads created
            // afterwards in the process.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
            CultureInfo.DefaultThreadCurrentUICulture = Thread.CurrentThread.CurrentUICulture;
        }

        /// <summary>
        /// Each pass refreshes settings, handles at most one event batch and one power-quality
        /// pass, then reaps, throttles, clears the error count or rebuilds indexes as needed.
        /// </summary>
        private void ProcessingLoop()
        {
            try
            {
                Logger.Write(LogPriority.Status, IDENTIFIER_NAME, "Alarm Processor Host ready to process new Events.");

                while (Continue())
                {
                    UpdateConfigurationSettings();

                    EventLogData eventData;
                    // The 500 ms timeout lets Continue be re-tested regularly, so Stop is noticed
                    // even when no events arrive.
                    _isBusy =_eventsToBeProcessed.TryTake(out eventData, WaitForAbortConditionTestMs);

                    if (_isBusy)
                    {
                        //  Need a batch of events for a more accurate priority calculation
                        var eventProcessingBatch = new List<EventLogData> { eventData };
                        // After the first event arrives, the loop waits one second so related
                        // events can gather into the same batch before the rest are taken.
                        Thread.Sleep(WaitForEventsToAppearInQueueMs);

                        // TryTake without a timeout returns at once, so this takes at most 2,000
                        // events in all, including the first, without further blocking.
                        while (eventProcessingBatch.Count < MaxEventProcessingBatchSize && _eventsToBeProcessed.TryTake(out eventData))
                        {
                            eventProcessingBatch.Add(eventData);
                        }

                        // Live batches pass true, so their alarms go straight on to incident
                        // processing.
                        ProcessEvents(eventProcessingBatch, true);
                    }

                    // IsPQCheckRequired also disarms the check, so one pass runs per arming even
                    // if ProcessRecorderData keeps re-arming it.
                    if (IsPQCheckRequired())
                    {
                        _isBusy = true;
                        ProcessPQEvents(false);
                    }

                    // Deleted incidents are only reaped on idle passes, and even then at most
                    // every 30 minutes.
                    if (!_isBusy)
                    {
                        ReapDeletedIncidents();
                    }
                    else
                    {
                        ThrottleProcessing();
                    }

                    // The error count returns to zero only after a pass that did work, so idle
                    // passes do not count as recovery.
                    if (_isBusy && _contiguousErrorCount > 0)
                    {
                        _contiguousErrorCount = 0;
                        Logger.Write(LogPriority.Status, IDENTIFIER_NAME, "Alarm Processor Host recovered from errors successfully.");
                    }

                    if(_nextIndexRebuild < DateTime.Now)
                    {
                        RebuildIndexes();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Write(LogPriority.Critical, IDENTIFIER_NAME, "Stopping the Processing loop.", e);
                throw;
            }
        }

        private void ProcessEvents(IEnumerable<EventLogData> eventProcessingBatch, bool processAlarmsToIncidents)
        {
            var rawEvents = new List<RawEvent>();

            foreach(EventLogData eventLogData in eventProcessingBatch)
            {
                int eventId;
                // Non-numeric ids and ids already covered by database back-processing are dropped,
                // so an event handled at startup is not turned into alarms twice.
                if(int.TryParse(eventLogData.DataId, out eventId) && eventId > _highestEventIdProcessedFromDatabase)
                {
                    RawEvent rawEvent = CreateRawEventFromEventLogData(eventId, eventLogData);
                    // Events from unknown sources come back null and are dropped from the batch.
                    if (rawEvent != null) rawEvents.Add(rawEvent);
                }
            }

            ProcessEvents(rawEvents, processAlarmsToIncidents);
        }

        private void ProcessEvents(IEnumerable<RawEvent> rawEvents, bool processAlarmsToIncidents)
        {
            try
            {
                _alarmProcessor.AddRawEvents(rawEvents);
                _alarmProcessor.ProcessEventsToAlarms(true);
                // The false argument only lets the confidence time move earlier; a batch with no
                // power-quality alarm reports MaxValue, which never lowers it.
                SetPQConfidenceTime(_alarmProcessor.EarliestPQAlarmEndTimeUtcSeenInBatch, false);
                // Seeing a power-quality alarm end in this batch arms an association pass about
                // one second later.
                if (_alarmProcessor.EarliestPQAlarmEndTimeUtcSeenInBatch != DateTime.MaxValue)
                {
                    SetPQCheckRequired();
                }
            }
            catch (Exception e)
            {
                Logger.Write(LogPriority.Critical, IDENTIFIER_NAME, "Stopped processing Events to Alarms.", e);
                throw;
            }

            if(processAlarmsToIncidents)
            {
                // Back-processing calls pass false, and their alarms are left for
                // RecoverAlarmsNotInIncidents.
                ProcessIncidentsFromAlarms(_alarmProcessor.UpdatedAlarms);
            }
        }

        /// <summary>
        /// Associates power-quality events with alarms in batches of 2,500 starting from a
        /// confidence time, and reports whether any alarm was updated. In bulk mode it only
        /// throttles and logs; in live mode it then sends the updated alarms on to incident
        /// processing.
        /// </summary>
        private bool ProcessPQEvents(bool bulkMode)
        {
            int pqEventsProcessed = 0;
            bool madeProgress = false;
            bool doneWithAssociations = false;
            DateTime nextConfidenceTimeUtc = DateTime.MaxValue;

            DateTime confidenceTimeToUseUtc;
            // Takes the earlier of the pending recorder time and the stored confidence time, then
            // clears the pending time under the same lock, so a recorder value arriving after this
            // point re-arms for the next pass. Example: pending 10:00:05 and stored 10:00:00 gives
            // 10:00:00.
            lock (_syncPQEventAssociationsFlags)
            {
                if (_pqEventRecievedToProcessTimeUtc < _highestPQEventConfidenceTimeUtc)
                {
                    confidenceTimeToUseUtc = _pqEventRecievedToProcessTimeUtc;
                }
                else
                {
                    confidenceTimeToUseUtc = _highestPQEventConfidenceTimeUtc;
                }
                // Marks the value as UTC without shifting it, so it compares consistently with the
                // times the factory returns.
                confidenceTimeToUseUtc = DateTime.SpecifyKind(confidenceTimeToUseUtc, DateTimeKind.Utc);

                _pqEventRecievedToProcessTimeUtc = DateTime.MaxValue;
            }

            while (!doneWithAssociations)
            {
                try
                {
                    var alarms = _alarmFactory.UpdateAlarmsAssociatedToPQEvents(!bulkMode,
                                                                                MaxPQEventProcessingBatchSize,
                                                                                confidenceTimeToUseUtc,
                                                                                ref nextConfidenceTimeUtc);
                    // The factory reports the next time to scan through nextConfidenceTimeUtc; no
                    // alarms plus MaxValue means nothing remains to associate.
                    if (alarms.Count == 0 && nextConfidenceTimeUtc == DateTime.MaxValue)
                    {
                        doneWithAssociations = true;
                    }
                    else if (alarms.Count == 0)
                    {
                        // Example: scanning from 12:00:00.000 and being told 12:00:00.000 again
                        // moves the start to 12:00:00.001 instead of repeating the same query.
                        if (nextConfidenceTimeUtc == confidenceTimeToUseUtc)
                        {
                            confidenceTimeToUseUtc = confidenceTimeToUseUtc.AddMilliseconds(1); // No forward progress is being made in this batch.. just jump ahead 1ms and try again to prevent infinite loop.
                        }
                        else
                        {
                            confidenceTimeToUseUtc = nextConfidenceTimeUtc;
                        }
                    }
                    else
                    {
                        madeProgress = true;
                        pqEventsProcessed += alarms.Count;
                        _alarmProcessor.ProcessAlarmsWithUpdatedPQEventIds(alarms, bulkMode);
                        if (bulkMode)
                        {
                            ThrottleProcessing();
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Write(LogPriority.Critical, IDENTIFIER_NAME, "Stopped processing PQ Event association to Alarms. PQ Events Processed: " + pqEventsProcessed, e);
                    throw;
                }
            }

            // The forced update stores where the scan ended, less five seconds, even if that is
            // later than the stored value.
            SetPQConfidenceTime(confidenceTimeToUseUtc, true);

            if (madeProgress)
            {
                if (bulkMode)
                {
                    Logger.Write(LogPriority.Status, IDENTIFIER_NAME, "Processed " + pqEventsProcessed + "  PQ Events.");
                }
                else
                {
                    // Cached copies of incidents touched by the update are purged first, so
                    // incident processing works from fresh data.
                    foreach (int incidentId in _alarmProcessor.AffectedIncidentIds)
                    {
                        _incidentProcessor.PurgeFromCache(incidentId);
                    }
                    ProcessIncidentsFromAlarms(_alarmProcessor.UpdatedAlarms);
                }
            }

            return madeProgress;
        }

        /// <summary>
        /// Alarms are handed to the incident processor before the alarm processor's updated list is
        /// cleared; the incident step then runs on everything added.
        /// </summary>
        private void ProcessIncidentsFromAlarms(IReadOnlyCollection<Alarm> updatedAlarms)
        {
            _incidentProcessor.AddAlarms(updatedAlarms);
            _alarmProcessor.ClearUpdatedAlarms();

            try
            {
                _incidentProcessor.ProcessAlarmsToIncidents();
            }
            catch (Exception e)
            {
                Logger.Write(LogPriority.Critical, IDENTIFIER_NAME, "Stopped processing Alarms to Incidents.", e);
                throw;
            }
        }

        private void BackProcessEventsInDatabase()
        {
            bool doneBackProcessing = false;
            Logger.Write(LogPriority.Status, IDENTIFIER_NAME, "Processing missed Events from Database.");
            int totalEventsProcessed = 0;

            while (!doneBackProcessing)
            {
                try
                {
                    // Alternates between two starting points. Example: a 2,000-event batch from
                    // the continuation point keeps that mode; an empty batch switches to starting
                    // just below the next unprocessed id; if that is empty too, the toggle returns
                    // to false and the loop ends.
                    bool eventsFromDatabase = true;
                    bool assumeContinuousEventIds = false;

                    // The cache option is switched on for the bulk run and back off after it; the
                    // outer loop runs once, because success sets doneBackProcessing and any
                    // failure rethrows.
                    AlarmDefinitionCache.SetCachePerformanceOptions(true);
                    while (eventsFromDatabase || assumeContinuousEventIds)
                    {
                        // The local flag is inverted here, so the default pass asks
                        // ProcessDatabaseEvents to continue from the highest processed id.
                        int processedEvents = ProcessDatabaseEvents(MaxEventProcessingBatchSize, !assumeContinuousEventIds);
                        eventsFromDatabase = processedEvents > 0;

                        if (eventsFromDatabase)
                            assumeContinuousEventIds = false;
                        else
                            assumeContinuousEventIds = !assumeContinuousEventIds;

                        totalEventsProcessed += processedEvents;
                        // Only rebuilds when another batch will follow, so a backlog that ends
                        // exactly at the threshold does not rebuild here.
                        if((eventsFromDatabase || assumeContinuousEventIds) &&  totalEventsProcessed >= MaxBulkEventsBeforeRebuildIndex)
                        {
                            totalEventsProcessed = 0;
                            RebuildIndexes();
                        }

                        ThrottleProcessing();
                    }

                    // Raises the skip threshold for live events to the highest id the alarm
                    // processor has seen during back-processing.
                    UpdateHighestDatabaseEventIDProcessed();
                    _alarmProcessor.ClearCacheIfTooLarge(true);
                    AlarmDefinitionCache.SetCachePerformanceOptions(false);
                    doneBackProcessing = true;
                }
                catch (Exception e)
                {
                    Logger.Write(LogPriority.Critical, IDENTIFIER_NAME, "Unable to back-process Events or Alarms from the Database.", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the number of events fetched and sent to alarm processing, which is zero when
        /// there is no unprocessed id to start from.
        /// </summary>
        private int ProcessDatabaseEvents(int eventBatchSize, bool assumeContinuousEventIds)
        {
            int firstDatabaseRowIdToQuery;
            if (assumeContinuousEventIds)
            {
                firstDatabaseRowIdToQuery = _eventFactory.GetMaxProccessedEventId();
            }
            else
            {
                int nextUnprocessedEvent = _eventFactory.GetNextUnprocessedEventId();
                if (nextUnprocessedEvent > 0)
                {
                    // The query starts one below the next unprocessed id; for example, next
                    // unprocessed 501 gives 500.
                    firstDatabaseRowIdToQuery = nextUnprocessedEvent - 1;
                }
                else
                {
                    return 0;
                }
            }

            IReadOnlyCollection<RawEvent> rawEvents = _eventFactory.GetEventBatchForProcessing(eventBatchSize, firstDatabaseRowIdToQuery);
            int processedEventCount = rawEvents.Count;

            // Database batches pass false, so incidents are not built per batch here.
            ProcessEvents(rawEvents, false);

            return processedEventCount;
        }

        private void BackProcessPQEventsInDatabase()
        {
            bool doneBackProcessing = false;
            // Sets the start time for the bulk scan, which ProcessPQEvents compares with the
            // pending recorder time.
            _highestPQEventConfidenceTimeUtc = GetLastConfidencePQTimeFromSettings();
            Logger.Write(LogPriority.Status, IDENTIFIER_NAME, "Processing missed PQ Events from Database older than " + _highestPQEventConfidenceTimeUtc.ToString() + ".");

            try
            {
                if (ProcessPQEvents(true))
                {
                    doneBackProcessing = true;  // could be done if everything was done in the function.   Pretty likely.
                }
            }
            catch (Exception e)
            {
                Logger.Write(LogPriority.Critical, IDENTIFIER_NAME, "Unable to back-process PQ Events from the Database.", e);
                throw;
            }

            // Indexes are only rebuilt when the bulk pass updated at least one alarm.
            if (doneBackProcessing)
            {
                RebuildIndexes();
            }
        }

        private void RecoverAlarmsNotInIncidents()
        {
            try
            {
                bool alarmsFromDatabase = true;
                int totalAlarmsRecovered = 0;
                IncidentDefinitionCache.SetCachePerformanceOptions(true);

                // Repeats while the factory still returns alarms without an incident; each batch
                // of up to 2,000 is processed to incidents before the next query.
                while (alarmsFromDatabase)
                {
                    IReadOnlyCollection<Alarm> alarmsWithoutIncidents = _alarmFactory.GetAlarmsNotInAnIncident(MaxAlarmProcessingBatchSize);
                    alarmsFromDatabase = (alarmsWithoutIncidents.Count > 0);

                    if (alarmsFromDatabase)
                    {
                        if(totalAlarmsRecovered == 0)
                        {
                            Logger.Write(LogPriority.Status, IDENTIFIER_NAME, "Processing orphaned Alarm instances that do not belong to an Incident.");
                        }
                        totalAlarmsRecovered += alarmsWithoutIncidents.Count;
                        ProcessIncidentsFromAlarms(alarmsWithoutIncidents);
                    }
                }

                // Indexes are rebuilt only when at least one orphaned alarm was processed.
                if (totalAlarmsRecovered > 0)
                {
                    string message = string.Format("Processed {0} orphaned Alarm instances.", totalAlarmsRecovered);
                    Logger.Write(LogPriority.Status, IDENTIFIER_NAME, message);
                    RebuildIndexes();
                }
                IncidentDefinitionCache.SetCachePerformanceOptions(false);
            }
            catch (Exception e)
            {
                Logger.Write(LogPriority.Critical, IDENTIFIER_NAME, "Unable to recover orphaned Alarms.", e);
                throw;
            }
        }

        private void RecoverEventsNotInAlarms()
        {
            try
            {
                // The whole set is fetched and processed in one call, with no batch size limit.
                IReadOnlyCollection<RawEvent> eventsWithoutAlarms = _eventFactory.GetEventsNotInAnAlarmButShouldBe();

                if (eventsWithoutAlarms.Count > 0)
                {
                    string message = string.Format("Processing {0} orphaned Event instances that do not belong to an Alarm.", eventsWithoutAlarms.Count);
                    Logger.Write(LogPriority.Status, IDENTIFIER_NAME, message);
                    ProcessEvents(eventsWithoutAlarms, false);
                    UpdateHighestDatabaseEventIDProcessed();
                    // Both processors are reset after recovery, as after the corrupt-data cleanup,
                    // so back-processing starts from cleared state.
                    _incidentProcessor.ResetState();
                    _alarmProcessor.ResetState();
                }
            }
            catch (Exception e)
            {
                Logger.Write(LogPriority.Critical, IDENTIFIER_NAME, "Unable to recover orphaned Events.", e);
                throw;
            }
        }

        private void RemoveDuplicateAlarmsAndEmptyIncidents()
        {
            try
            {
                string message = "Checking for corrupt Alarm/Incident instances.";
                Logger.Write(LogPriority.Status, IDENTIFIER_NAME, message);
                // The processors are reset afterwards so they hold no state built from records the
                // cleanup changed.
                _incidentFactory.CleanCorruptIncidentsAndAlarms();
                _incidentProcessor.ResetState();
                _alarmProcessor.ResetState();
            }
            catch (Exception e)
            {
                Logger.Write(LogPriority.Critical, IDENTIFIER_NAME, "Unable to clean corrupt Alarm/Incident instances.", e);
                throw;
            }
        }

        private RawEvent CreateRawEventFromEventLogData(int eventId, EventLogData eventLogData)
        {
            // A source id of zero or less means the name is unknown; the caller drops the event.
            int sourceId = SourceNameMap.Instance.GetId(eventLogData.SourceName);
            if (sourceId <= 0)
            {
                return null;
            }

            // Expiry is checked on every lookup, so the cache is emptied at most every five
            // minutes.
            ClearSourceCache();
            IonSource source;
            if (_sourceCache.ContainsKey(sourceId))
            {
                source = _sourceCache[sourceId];
            }
            else
            {
                source = _sourceFactory.GetSource(sourceId);
                _sourceCache[sourceId] = source;
            }

            // Cause and effect are stored as quantity ids when they map to a factory quantity, and
            // as processed strings otherwise.
            string cause = GetCauseEffectIonString(eventLogData.Value.CauseIon);
            string effect = GetCauseEffectIonString(eventLogData.Value.EffectIon);

            // The timestamp is marked as UTC without conversion, and null cause or effect values
            // become empty strings.
            var rawEvent = new RawEvent
            {
                Id = eventId,
                Cause = cause,
                CauseValue = GetSafeString(eventLogData.Value.CauseValue),
                Effect = effect,
                EffectValue = GetSafeString(eventLogData.Value.EffectValue),
                Priority = eventLogData.Value.Priority,
                TimestampUtc = DateTime.SpecifyKind(eventLogData.TimestampUtc, DateTimeKind.Utc),
                EventType = RawEvent.GetEventType(eventLogData.Value.EventType),
                Source = source
            };

            _eventFactory.PreProcessEvent(rawEvent);
            return rawEvent;
        }

        private void UpdateHighestDatabaseEventIDProcessed()
        {
            // Only moves the threshold upward, so an earlier recovery cannot lower it.
            if(_alarmProcessor.HighestEventIdProcessed > _highestEventIdProcessedFromDatabase)
            {
                _highestEventIdProcessedFromDatabase = _alarmProcessor.HighestEventIdProcessed;
            }
        }

        private void ReapDeletedIncidents()
        {
            // Local time, matching the 30-minute schedule set below, which is reset before reaping
            // so a failed reap is not retried at once.
            if(_nextDeletedIncidentReap < DateTime.Now)
            {
                _nextDeletedIncidentReap = DateTime.Now.AddMinutes(30);
                _incidentFactory.ReapDeletedIncidents();
            }
        }

        /// <summary>
        /// Sleeps the thread to throttle back the processing.
        /// Only sleeps if the configured sleep time is positive.
        /// </summary>
        private void ThrottleProcessing()
        {
            if (_processingThrottleMs > 0)
            {
                Thread.Sleep(_processingThrottleMs);
            }
        }

        /// <summary>
        /// Helper function that converts the given object to a string,
        /// returning an empty string instead of null.
        /// </summary>
        /// <param name="str">object to convert to a string.</param>
        /// <returns>The passed object in it's string value or an empty string if it was null.</returns>
        private string GetSafeString(object str)
        {
            if (str == null)
            {
                return string.Empty;
            }

            return str.ToString();
        }

        /// <summary>
        /// Example: if the string maps to id 42 in the measurement map and 42 is a factory
        /// quantity, the result is "42"; otherwise the default label map is tried the same way, and
        /// only then the processed string form.
        /// </summary>
        private string GetCauseEffectIonString(object ionValue)
        {
            string ionString = GetSafeString(ionValue);

            int id;
            if (MeasurementNameMap.Instance.TryGetId(ionString, out id) && IonQuantityFactory.IsFactoryQuantity(id))
            {
                ionString = id.ToString();
            }
            else if (DefaultQuantityLabelMap.Instance.TryGetId(ionString, out id) && IonQuantityFactory.IsFactoryQuantity(id))
            {
                ionString = id.ToString();
            }
            else
            {
                ionString = RawEventFactory.GetProcessedIONString(ionString);
            }

            return ionString;
        }

        private void UpdateConfigurationSettings()
        {
            try
            {
                // Called every loop pass with false, unlike the initial load; a failure ends
                // ProcessingLoop and restarts the full cycle.
                _configurationFactory.LoadSettingValues(false);
            }
            catch(Exception e)
            {
                Logger.Write(LogPriority.Critical, IDENTIFIER_NAME, "Unable to refresh Alarm Settings.", e);
                throw;
            }
        }

        private void SetPQEventTime(DateTime newPQEventToProcessTime)
        {
            lock (_syncPQEventAssociationsFlags)
            {
                // ToUniversalTime treats an Unspecified kind as local time and converts it, unlike
                // the SpecifyKind calls used elsewhere, which only relabel.
                newPQEventToProcessTime = newPQEventToProcessTime.ToUniversalTime();
                // Keeps the earliest pending time, so several recorder values before a pass start
                // it from the oldest one.
                if (_pqEventRecievedToProcessTimeUtc > newPQEventToProcessTime)
                {
                    _pqEventRecievedToProcessTimeUtc = newPQEventToProcessTime;
                }
            }
        }

        private void SetPQConfidenceTime(DateTime newConfidenceTimeUtc, bool forceNewTime)
        {
            lock(_syncPQEventAssociationsFlags)
            {
                newConfidenceTimeUtc = DateTime.SpecifyKind(newConfidenceTimeUtc, DateTimeKind.Utc);
                // A forced update always replaces the stored time; otherwise only an earlier time
                // replaces it, so the start point never moves later outside a completed pass.
                if (forceNewTime || newConfidenceTimeUtc < _highestPQEventConfidenceTimeUtc)
                {
                    // Add a five second confidence buffer to the confidence time to account for the delay
                    // between when a PQ Event is detected and when it is logged to the database.
                    _highestPQEventConfidenceTimeUtc = (newConfidenceTimeUtc == DateTime.MinValue) ? DateTime.MinValue : newConfidenceTimeUtc.AddSeconds(-5);
                    // Example: a result older than _oldestConsideredPQEventTimeUtc, including
                    // MinValue, is raised to that time.
                    if(_highestPQEventConfidenceTimeUtc < _oldestConsideredPQEventTimeUtc)
                    {
                        _highestPQEventConfidenceTimeUtc = _oldestConsideredPQEventTimeUtc;
                    }
                }
            }
        }

        private void SetPQCheckRequired()
        {
            lock (_syncPQEventAssociationsFlags)
            {
                // Arms only when unarmed, so repeated calls do not push the deadline back; the
                // first call at 12:00:00 fixes the pass at just after 12:00:01.
                if (_nextCheckForPQEventAssociationsUtc == DateTime.MaxValue)
                {
                    _nextCheckForPQEventAssociationsUtc = DateTime.UtcNow.AddSeconds(1);
                }
            }
        }

        private void ResetPQCheckRequired()
        {
            lock (_syncPQEventAssociationsFlags)
            {
                _nextCheckForPQEventAssociationsUtc = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Tests the deadline and disarms under one lock; the nested lock in ResetPQCheckRequired
        /// succeeds because the same thread already holds it.
        /// </summary>
        private bool IsPQCheckRequired()
        {
            bool isRequired = false;
            lock (_syncPQEventAssociationsFlags)
            {
                isRequired =  (_nextCheckForPQEventAssociationsUtc < DateTime.UtcNow);
                if (isRequired)
                {
                    ResetPQCheckRequired();
                }
            }
            return isRequired;
        }

        private static int GetOldestConsideredPQEventAgeOnServiceStartInSeconds()
        {
            // The default is 864,000 seconds.
            return ConfigurationFactory.Instance.GetSettingAsInt("OldestConsideredPQEventAgeOnServiceStart", 60 * 60 * 24 * 10); // Ten Days by default
        }

        /// <summary>
        /// Returns where the startup power-quality scan begins: the oldest considered time until a
        /// full backfill has been recorded, after that the configured age back from now, never
        /// earlier than the oldest considered time. Example: age ten days and oldest considered
        /// three days ago gives three days ago.
        /// </summary>
        private DateTime GetLastConfidencePQTimeFromSettings()
        {
            DateTime lastConfidenceTime = _oldestConsideredPQEventTimeUtc;
            if (_configurationFactory.IsFullPQBacklogProcessingComplete())
            {
                lastConfidenceTime = DateTime.UtcNow.AddSeconds(-1 * GetOldestConsideredPQEventAgeOnServiceStartInSeconds());
            }

            if(lastConfidenceTime < _oldestConsideredPQEventTimeUtc)
            {
                lastConfidenceTime = _oldestConsideredPQEventTimeUtc;
            }

            return lastConfidenceTime;
        }

        private void SetFullBacklogProcessingComplete()
        {
            try
            {
                // A failure is only logged, so startup continues; the next start would then scan
                // from the oldest considered time again.
                _configurationFactory.SetSettingValue("AlarmProcessorHasCompletedFullBackfill", true);
            }
            catch (Exception e)
            {
                Logger.Write(LogPriority.Critical, IDENTIFIER_NAME, "Unable to set Full backlog complete flag.", e);
            }
        }

        private void ClearSourceCache()
        {
            // If the cache item expiration has past, clear the cache in case sources were added/removed/changed.
            // Also reset the expiration time.
            if (_sourceCacheExpiry < DateTime.UtcNow)
            {
                // The expiry is pushed five minutes past now before clearing, so entries added
                // afterwards live until then.
                _sourceCacheExpiry = DateTime.UtcNow.AddMinutes(5);
                _sourceCache.Clear();
            }
        }
        #endregion
    }
}
