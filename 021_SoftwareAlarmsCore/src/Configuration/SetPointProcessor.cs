/*
 * Runs setpoint alarm rules as a data processor: host calls put alarm states on a blocking queue,
 * and a long-running task started in the constructor takes each one off and evaluates it on its
 * own pool task. Evaluation is a four-state machine (inactive, pickup delay, active, dropout
 * delay). It uses the configuration's evaluator, an optional device-local schedule and relative
 * thresholds, and hands pickup, dropout, extreme and closing entries to the event log writer.
 * Before configurations activate, BeginInitialization reads open alarms from the ION database and
 * InitializeForConfiguration keeps those whose key matches a configuration. ActivateConfiguration
 * then starts those alarms as active, and EndInitialization releases the raw list. Closing a
 * configuration marks its state closing and queues it, so the same state machine forces a dropout
 * with a reason text. Stop sets a flag and waits until the queue and all in-flight evaluations
 * drain.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

using Framework.Common.Factory;
using IonDataApi.Core.Alarms.Data;
using ValreNex.Classification;
using ValreNex.Configuration;
using ValreNex.IONServices;
using ValreNex.IONServices.Common.Calculations;
using ValreNex.SystemLog;
using SE.IONServices.DataProcessor;
using SE.IONServices.DataProcessor.Data;
using SE.IONServices.DataProcessor.EventLog;
using SE.IONServices.DataProcessor.Interfaces;
using SE.IONServices.DataProcessor.Platform;
using SoftwareAlarms.Core.Data;
using SoftwareAlarms.Core.Evaluation;
using SoftwareAlarms.Core.Model;
using TimeZoneConverter;

namespace SoftwareAlarms.Core.Configuration
{
    /// <summary>
    /// The instance holds state shared between host calls and the background loop: a queue of
    /// pending alarm states, a count of evaluations in flight, and the preactivated-alarm
    /// dictionaries filled during initialization.
    /// </summary>
    [FactoryProductionTarget(typeof(IDataProcessor))]
    public sealed class SetPointProcessor : IDataProcessor
    {
        #region Constants

        private const string IDENTIFIER_NAME = "SetPointProcessor";
        /// <summary>
        /// App setting key; when it holds true, stopping the service also closes open alarms and
        /// writes closing entries, otherwise alarms stay open across a stop.
        /// </summary>
        private const string APP_SETTING_CLOSE_ALARMS_ON_STOP = "CloseAlarmsWhenServiceStops";

        /// <summary>
        /// Effect texts written into closing dropout entries, chosen by
        /// GetConfigurationRemoveReasonText from the reason a configuration was removed.
        /// </summary>
        private const string EVENT_LOG_EFFECT_CHANGED_SETUP = "Changed Setup";
        private const string EVENT_LOG_EFFECT_ALARM_DISABLED = "Alarm Disabled";
        private const string EVENT_LOG_EFFECT_ALARM_RULE_DELETED = "Alarm Removed";
        private const string EVENT_LOG_EFFECT_SERVICE_STOPPED = "Service Stopped";
        private const string EVENT_LOG_EFFECT_ALARM_SCHEDULE_INACTIVE = "Schedule Inactive";
        /// <summary>
        /// Wait between attempts in BeginInitialization when the active alarm list cannot be
        /// loaded; 30000 ms means one retry every 30 seconds.
        /// </summary>
        private const int SleepOnActiveAlarmListLoadFailedMs = 30000;

        #endregion Constants

        #region Data Members
        /// <summary>
        /// Runs ProcessingLoop; Stop waits on it, and it only completes once the queue and
        /// in-flight work have drained after a stop request.
        /// </summary>
        private readonly Task _processingTask;
        private bool _disposed;
        /// <summary>
        /// Set by Stop; the loop keeps running after this until nothing is queued or in flight, and
        /// BeginInitialization stops retrying.
        /// </summary>
        private bool _stop;
        /// <summary>
        /// Caches a true result from the backlog check so IsReadyForWork stops querying once
        /// backfill has finished.
        /// </summary>
        private bool _alarmBackProcessingComplete;

        /// <summary>
        /// Number of evaluation tasks started but not finished; incremented in the loop before each
        /// task starts and decremented in the task's finally block, using Interlocked because tasks
        /// finish on pool threads.
        /// </summary>
        private int _processingCount;
        private bool _closeAlarmOnStop;
        private IEventLogWriter _eventLogWriter;
        /// <summary>
        /// Open alarms loaded from the database, keyed by source, effect and cause; only non-null
        /// between BeginInitialization and EndInitialization.
        /// </summary>
        private Dictionary<string, PreactivatedeAlarmContext> _rawIonDataActivatedAlarms;
        /// <summary>
        /// Alarm states waiting for evaluation; the ConcurrentQueue backing keeps first-in
        /// first-out order, and both ProcessData and CloseConfiguration add to it.
        /// </summary>
        private readonly BlockingCollection<AlarmDataState> _toBeProcessed = new BlockingCollection<AlarmDataState>(new ConcurrentQueue<AlarmDataState>());

        /// <summary>
        /// Allow storage of forcedClose reason during a forced close on a Alarm Rule that immediately ends and needs storage of forceCloseText for use when writing to event logs.
        /// </summary>
        private string forcedCloseReasonText = string.Empty;

        private readonly AlarmDiagnosticFormatter _formatter = new AlarmDiagnosticFormatter();
        private readonly AlarmRuleInterpreter _interpreter = new AlarmRuleInterpreter();
        #endregion Data Members

        /// <summary>
        /// These are the active states derived from the Active Alarm Details procedure.
        /// After BeginInitialization all contexts during initialization that manage to transition
        /// into an environment with a valid configuration should initialize as active and never
        /// previously going through the standard flow.
        /// </summary>
        private readonly Dictionary<string, PreactivatedeAlarmContext> _validPreActivatedAlarms
            = new Dictionary<string, PreactivatedeAlarmContext>();

        public SetPointProcessor()
        {
            // The culture is set before the loop starts so the loop thread and the pool tasks it
            // spawns pick up the invariant defaults.
            UpdateThreadCulture();
            // A missing or unparseable setting leaves _closeAlarmOnStop false, so alarms stay open
            // when the service stops.
            bool.TryParse(ConfigurationManager.AppSettings[APP_SETTING_CLOSE_ALARMS_ON_STOP], out _closeAlarmOnStop);

            // LongRunning gives the loop its own thread instead of holding a pool thread for the
            // processor's lifetime.
            _processingTask = Task.Factory.StartNew(ProcessingLoop, TaskCreationOptions.LongRunning);
        }

        #region IDataProcessor implementation

        #region Properties

        public bool IsBusy
        {
            // Busy while any evaluation is in flight or the writer still has work; needs
            // SetEventLogWriter to have been called first.
            get { return _processingCount > 0 || _eventLogWriter.IsBusy; }
        }

        public string Identifier
        {
            get { return IDENTIFIER_NAME; }
        }

        #endregion Properties

        #region Methods
        public void Start()
        {
            // We do all the work with our constructor instead of here because,
            // IONDataProcessor does not guarantee the instance to be alive more than on start thread.
        }

        public void Stop()
        {
            // Repeat calls return immediately without waiting on the task again.
            if (_stop)
            {
                return;
            }

            _stop = true;

            // Waits for the processing loop to finish and all work to stop
            _processingTask.Wait();
        }

        public bool IsReadyForWork()
        {
            if (!_alarmBackProcessingComplete)
            {
                // Asks the configuration factory on each call until it reports backlog processing
                // complete; after that the cached true is returned without asking.
                _alarmBackProcessingComplete = ConfigurationFactory.Instance.IsFullPQBacklogProcessingComplete();

                if (!_alarmBackProcessingComplete)
                {
                    MessageHub.SendVerbose(IDENTIFIER_NAME, "Waiting on Alarm Backfill processing");
                }
            }

            return _alarmBackProcessingComplete;
        }

        public void SetEventLogWriter(IEventLogWriter eventLogWriter)
        {
            if (eventLogWriter == null)
            {
                // A null writer is rejected because IsBusy, the entry writers and the end of
                // ProcessingLoop all use the writer without checks.
                throw new ArgumentNullException("eventLogWriter");
            }
            _eventLogWriter = eventLogWriter;
        }
        #endregion // Methods

        #region IDataProcessor implementation

        public bool IsSupported(DataState data)
        {
            // Only AlarmDataState instances are accepted, which lets ProcessData cast without
            // checking.
            return data is AlarmDataState;
        }

        /// <summary>
        /// Need this to get info needed across all configurations.  For now, find the active alarms
        /// </summary>
        public void BeginInitialization()
        {
            // Make sure list is clear to start fresh
            _rawIonDataActivatedAlarms = new Dictionary<string, PreactivatedeAlarmContext>();

            // Blocks the calling thread: each failure logs and sleeps 30 seconds before the next
            // attempt, and a stop request ends the wait without a loaded list.
            while (!_stop && !LoadActiveAlarmList())
            {
                string msg = string.Format("Failed to load Active alarm states. Will try again in {0}ms.", SleepOnActiveAlarmListLoadFailedMs);
                Logger.Write(LogPriority.Info, IDENTIFIER_NAME, msg);
                Thread.Sleep(SleepOnActiveAlarmListLoadFailedMs);
            }
        }

        public void InitializeForConfiguration(IProcessingConfiguration configuration)
        {
            var data = configuration.GetDataState() as AlarmDataState;
            if (data == null)        // Non SetPoint Configs are not handled here
            {
                return;
            }

            var source = data.InputSourceMeasurement.SourceName();
            var measurement = data.InputSourceMeasurement.Measurement;
            var setpointConfig = data.AlarmConfiguration as SetPointConfiguration;
            // Builds the same key shape as PreactivatedeAlarmContext.Identifier from source,
            // effect label and measurement, with the measurement replaced by "Not Available" for
            // communication status alarms.
            var key = PreactivatedeAlarmContext.GenerateIdentifier(source, setpointConfig.AlarmEffectLabel,
                (setpointConfig.Mode == SetPointMode.CommunicationStatus) ? "Not Available" : measurement);

            // Only open alarms that match a configuration are copied, so the rest are dropped when
            // EndInitialization releases the raw list.
            if (_rawIonDataActivatedAlarms.ContainsKey(key))
            {
                _validPreActivatedAlarms[key] = _rawIonDataActivatedAlarms[key];
            }
        }
        public void EndInitialization()
        {
            // After this, InitializeForConfiguration must not run again until BeginInitialization
            // creates a new dictionary.
            _rawIonDataActivatedAlarms.Clear();
            _rawIonDataActivatedAlarms = new Dictionary<string, PreactivatedeAlarmContext>();

            // We need the list cleared but not as a memory leak
            // Set to null to make sure it can be garbage collected.
            _rawIonDataActivatedAlarms = null;
        }

        // We need to force this one to be active
        public void ActivateConfiguration(IProcessingConfiguration configuration)
        {
            // Create the raw alarm definition used by IONData services.
            if (configuration is SetPointConfiguration setpointConfiguration)
            {
                // Returns without creating an alarm definition when the state is not an
                // AlarmDataState.
                var data = setpointConfiguration.GetDataState() as AlarmDataState;
                if (data == null)
                {
                    return;
                }

                // The alarm definition is created for every setpoint configuration, whether or not
                // it starts active.
                setpointConfiguration.CreateAlarmDefinition(configuration.Rule);

                var source = data.InputSourceMeasurement.SourceName();
                var measurement = data.InputSourceMeasurement.Measurement;

                // Same key as InitializeForConfiguration, so a match means the database held an
                // open alarm for this rule.
                var key = PreactivatedeAlarmContext.GenerateIdentifier(source, setpointConfiguration.AlarmEffectLabel,
                    (setpointConfiguration.Mode == SetPointMode.CommunicationStatus) ? "Not Available" : measurement);

                if (_validPreActivatedAlarms.ContainsKey(key))
                {
                    MessageHub.SendVerbose(IDENTIFIER_NAME, "Initializing Alarm as Active: {0}.{1}", source, measurement);

                    var activeState = _validPreActivatedAlarms[key];
                    // Starts the state as Active with the stored pickup reading; no pickup entry
                    // is written here.
                    data.TransitionToActive(activeState.PickupReading);
                    // Removing the entry means each stored open alarm seeds at most one
                    // configuration.
                    _validPreActivatedAlarms.Remove(key);
                }
            }
        }

        public void ProcessData(DataState data, Reading newReading)
        {
            // The cast relies on IsSupported having limited input to AlarmDataState.
            var setpointData = (AlarmDataState)data;
            // Returns without queuing when the state needs no processing; evaluation itself
            // happens later on the loop, not on the caller's thread.
            if (!setpointData.IsProcessingRequired)
            {
                return;
            }

            _toBeProcessed.Add(setpointData);
        }


        public void CloseConfiguration(IProcessingConfiguration configuration, ConfigurationRemoveReason reason)
        {
            // Alarms are closed for every reason except a service stop while
            // CloseAlarmsWhenServiceStops is not true.
            var closeAlarm = true;
            if (reason == ConfigurationRemoveReason.ServiceStopped && _closeAlarmOnStop == false)
            {
                closeAlarm = false;
            }

            if (closeAlarm)
            {
                var data = (AlarmDataState)configuration.GetDataState();
                if (configuration.Rule != null)
                {
                    // If rule was deleted or uniquely changed then
                    // remove from monitoring.
                    if (reason == ConfigurationRemoveReason.RuleChanged ||
                        reason == ConfigurationRemoveReason.RuleDeleted)
                    {
                        if (configuration is SetPointConfiguration setpointConfiguration)
                        {
                            setpointConfiguration.RemoveAlarmDefinition(configuration.Rule);
                        }
                    }
                }

                // Stored before queuing because the closing dropout entry is written later on a
                // processing task, which reads this field for its effect value.
                forcedCloseReasonText = GetConfigurationRemoveReasonText(reason);
                // Marking the state closing makes the state machine skip pickup and take an active
                // or dropout-delayed alarm straight to Inactive without waiting out the delay.
                data.Close();
                // Queued directly, without the IsProcessingRequired check used by ProcessData.
                _toBeProcessed.Add(data);
            }
        }

        public IRuleInterpreter Interpreter
        {
            get { return _interpreter; }
        }

        public IDiagnosticFormatter DiagnosticFormatter
        {
            get { return _formatter; }
        }

        #endregion // IDataProcessor implementation

        #endregion IDataProcessor implementation

        #region Private Methods
        /// <summary>
        /// Populate list of all Alarms that were in an Activated State
        /// </summary>
        private bool LoadActiveAlarmList()
        {
            // Stays false unless the query and row loop finish; a failure in one row does not
            // change it, only a failure around the whole query does.
            bool retval = false;

            try
            {
                MessageHub.Send(IDENTIFIER_NAME, "Fetching Active Alarms from ION_Data...");

                using (var iondbConnection = new SqlConnection(Configurator.Instance.GetConnectionString("ION_Database")))
                {
                    iondbConnection.Open();

                    var sqlCommand = new SqlCommand
                    {
                        Connection = iondbConnection,
                        CommandTimeout = 300,
                        CommandType = CommandType.StoredProcedure,
                        CommandText = "GetActiveAlarmDetails"
                    };

                    // The cutoff passed to the stored procedure is the current UTC time plus 24
                    // hours.
                    sqlCommand.Parameters.Add(new SqlParameter("@AlarmsBeforeTimeUTC", DateTime.UtcNow.AddHours(24)));

                    using (var sqlDataAdapter = new SqlDataAdapter(sqlCommand))
                    {
                        var table = new DataTable();
                        sqlDataAdapter.Fill(table);

                        MessageHub.Send(IDENTIFIER_NAME, "Found {0} Active Alarms in ION_Data.", table.Rows.Count);
                        foreach (DataRow row in table.Rows)
                        {
                            // Declared outside the try so the error message can name the event
                            // that failed.
                            var id = string.Empty;

                            try
                            {
                                id = row["EventID"].ToString();

                                var context = new PreactivatedeAlarmContext
                                {
                                    SourceSystemName = row["SourceSystemName"].ToString(),
                                    Effect = row["Effect"].ToString(),
                                    EffectValue = row["EffectValue"].ToString(),
                                    Cause = row["Cause"].ToString(),
                                    CauseValue = row["CauseValue"].ToString(),
                                    Priority = Convert.ToInt16(row["Priority"]),
                                };

                                // Cause and effect may arrive as "format|argument" pairs;
                                // CleanIONString merges them before the identifier is built from
                                // them.
                                context.Cause = CleanIONString(context.Cause);
                                context.Effect = CleanIONString(context.Effect);

                                var reading = new Reading();
                                // A non-numeric cause value becomes 0 instead of failing the row.
                                if (!double.TryParse(context.CauseValue, out double causeValue))
                                {
                                    causeValue = 0;
                                }
                                reading.Value = causeValue;

                                // The start timestamp fills the value, status and quality times;
                                // StatusTimeUTC is what the duplicate check below compares.
                                var timestamp = Convert.ToDateTime(row["StartTimestampUTC"]);
                                reading.ValueTimeUTC = timestamp;
                                reading.Status = StatusCode.Good;
                                reading.StatusTimeUTC = timestamp;
                                reading.Quality = QualityCode.Good;
                                reading.QualityTimeUTC = timestamp;

                                var sourceName = new SourceName(null, AlarmRuleSources.RealtimeSourceNamespacePrefix + "/" +
                                    context.SourceSystemName, context.SourceSystemName);

                                // ID is needed to trigger off of meter changes
                                reading.ID = new SourceMeasurement(sourceName, context.Cause);

                                context.PickupReading = reading;

                                // Multiple sets of state data are available
                                // take the most recent one by status timestamp.
                                if (!_rawIonDataActivatedAlarms.ContainsKey(context.Identifier))
                                {
                                    _rawIonDataActivatedAlarms[context.Identifier] = context;
                                }
                                else
                                {
                                    var otherTimeUTC = context.PickupReading.StatusTimeUTC;
                                    var current = _rawIonDataActivatedAlarms[context.Identifier];
                                    // A strictly later status time replaces the stored row; when
                                    // the times are equal, the first row read stays.
                                    if (otherTimeUTC > current.PickupReading.StatusTimeUTC)
                                    {
                                        _rawIonDataActivatedAlarms[context.Identifier] = context;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A bad row is logged with its EventID and skipped, so the
                                // remaining rows still load.
                                var msg = string.Format("Failed to reload an Alarm state.  Check dbo.Alarm table (EventId = {0}) for unexpected or inconsistent Alarm data.", id);
                                Logger.Write(LogPriority.Error, IDENTIFIER_NAME, msg, ex);

                                continue;
                            }
                        }

                        table = null;
                    }
                }

                Logger.Write(LogPriority.Info, IDENTIFIER_NAME, "Loaded Active alarm context to initialize Alarm states.");
                retval = true;
            }
            catch (Exception e)
            {
                // Any connection, query or fill failure returns false, which makes
                // BeginInitialization wait and retry.
                Logger.Write(LogPriority.Error, IDENTIFIER_NAME, "Failed to load Active alarm context to initialize Alarm state.", e);
            }
            return retval;
        }

        private void ProcessingLoop()
        {
            // The 100 ms take timeout lets the loop recheck Continue, so a stop request is seen
            // within that time even when nothing is queued.
            while (Continue())
            {
                if (_toBeProcessed.TryTake(out AlarmDataState data, 100))
                {
                    // Incremented before the task starts so Continue cannot see an empty queue and
                    // a zero count while this item is being handed off.
                    Interlocked.Increment(ref _processingCount);
                    // Each state is evaluated on its own pool task, so several states can run at
                    // once; the lock in ProcessSetPoint serializes work on the same state.
                    Task.Factory.StartNew(ProcessSetPoint, data);
                }
            }

            // Stops the writer only after every queued and in-flight evaluation has finished, so
            // their entries have already been handed to it.
            _eventLogWriter.Stop();
        }

        private bool Continue()
        {
            // Loops until a stop is requested, no evaluation is in flight and nothing is queued;
            // before Stop it always returns true.
            return _stop == false || _processingCount > 0 || _toBeProcessed.Count > 0;
        }

        private void ProcessSetPoint(object data)
        {
            var setpointData = (AlarmDataState)data;

            try
            {
                // A null state is thrown and caught below, so it is only logged.
                if (setpointData == null)
                {
                    throw new ArgumentNullException("data");
                }

                // Defaults to active, so closing states, states without an input and rules without
                // a schedule are evaluated as if the schedule were active.
                var isScheduleInActiveWithinSamplingDate = true;
                if (!setpointData.IsClosing && setpointData.InputValue != null && !string.IsNullOrEmpty(setpointData.Configuration.ScheduleId))
                {
                    // We need to check for schedule change at the start of the sampling period.
                    // Evaluating the check to the end of the sample period allows input readings to align closer with the sampling period
                    // Using localtime from device as it will align with source data better than local time at where the service is running from
                    var inputSourceTimeZone = TZConvert.GetTimeZoneInfo(DeviceTopicCache.Instance.GetDevice(setpointData.InputValue.GetSourceMeasurement().Source.Name).TimeZoneId);
                    // Checks the schedule 30 seconds before the latest valid value time, in the
                    // device's time zone; for example, a value at 14:00:20 UTC is checked at
                    // 13:59:50 UTC converted to device local time.
                    var dataTimestampFromSource = TimeZoneInfo.ConvertTimeFromUtc(setpointData.InputValue.LatestValidValueTimeUtc().AddSeconds(-30), inputSourceTimeZone);
                    isScheduleInActiveWithinSamplingDate = DataProcessorHostScheduleManager.Instance.IsTimeInActiveSchedule(setpointData.Configuration.ScheduleId, dataTimestampFromSource);
                }

                // Defaults that apply when relative thresholds are not computed: pickup at
                // double.MaxValue and dropout at double.MinValue.
                double pickupThreshold = double.MaxValue;
                double dropoutThreshold = double.MinValue;
                if (!setpointData.IsClosing &&
                    setpointData.AlarmConfiguration.Mode == SetPointMode.RelativeSetPoint &&
                    isScheduleInActiveWithinSamplingDate)
                {
                    // Relative thresholds are computed outside the lock, only for relative mode
                    // rules that are not closing and whose schedule is active.
                    var relativeSetpointData = new DatalogRelativeSetpointData(setpointData);
                    relativeSetpointData.GetRelativeSetpointThresholds(out pickupThreshold, out dropoutThreshold);
                }

                // Locking on the state keeps two tasks for the same alarm from running the state
                // machine at once.
                lock (setpointData)
                {
                    // Only states with exactly one input value and a non-null current input are
                    // evaluated; anything else returns without changes.
                    if (setpointData.InputValues.Count == 1 && setpointData.InputValue != null)
                    {
                        setpointData.RelativeSetpointPickupThreshold = pickupThreshold;
                        setpointData.RelativeSetpointDropoutThreshold = dropoutThreshold;
                        ProcessSetPoint(setpointData, isScheduleInActiveWithinSamplingDate);
                        return;
                    }

                    // Skip pass.
                    return;
                }
            }
            catch (Exception cex)
            {
                // Exceptions are logged and not rethrown, so one failing state does not stop the
                // loop.
                Logger.Write(LogPriority.Error, IDENTIFIER_NAME, "Problem processing alarm data in the setpoint processor.", cex);
            }
            finally
            {
                // Runs on every path, including the null and skip cases, so the count can reach
                // zero and Stop can return.
                Interlocked.Decrement(ref _processingCount);
            }
        }

        /// <summary>
        /// The four status checks run in order and each sees the status left by the one before, so
        /// one call can move a state several steps. For example, with a zero pickup delay, an
        /// Inactive state whose comparison passes becomes PickUpDelay, the delay check 0 &gt;= 0
        /// passes, and it ends Active with a pickup entry in the same call.
        /// </summary>
        private void ProcessSetPoint(AlarmDataState data, bool isScheduleActive)
        {
            var configuration = data.Configuration as SetPointConfiguration;
            if (configuration == null)
            {
                var typeName = data.Configuration == null ? "null" : data.Configuration.GetType().FullName;
                throw new InvalidOperationException(string.Format("Expected configuration of '{0}' but got '{1}'.", typeof(SetPointConfiguration).FullName, typeName));
            }

            // Both checks throw into the caller's catch, which logs the error before any
            // transition is made.
            if (configuration.Evaluator == null)
            {
                throw new InvalidOperationException(string.Format("Unable to locate correct Evaluator for configuration. {0}", data.InputValue));
            }

            var reading = data.InputValue;
            // Pickup starts only from Inactive, and only when the state is not closing, its
            // schedule is active and the evaluator reports the active condition.
            if (data.CurrentStatus == Configuration.AlarmStatus.Inactive &&
                !data.IsClosing &&
                isScheduleActive &&
                configuration.Evaluator.EvaluateIsActiveComparison(data, reading))
            {
                data.TransitionToPickupDelay(reading);
            }

            // The second check is independent from the EvaluateIsActiveComparison
            // As a guard against indefinite Alarm State
            if (data.CurrentStatus == Configuration.AlarmStatus.PickUpDelay &&
                !data.IsClosing &&
                isScheduleActive)
            {
                // The comparison is checked again on each reading during the delay; one failing
                // reading returns the state to Inactive, so the delay starts over at the next
                // pickup.
                if (configuration.Evaluator.EvaluateIsActiveComparison(data, reading))
                {
                    // The delay runs from the reading that began the pickup delay to the current
                    // reading; a start at 10:00:00, a current reading at 10:00:45 and a 30-second
                    // delay give 45 >= 30, so the alarm activates.
                    if (HasDelayElapsed(reading.LatestValidStatusTimeUtc(), data.PickUpStartValue.LatestValidStatusTimeUtc(), configuration.PickUpDelaySeconds))
                    {
                        data.TransitionToActive(reading);
                        WritePickupEvent(data, reading);

                        // For informational purposes in Alarm Logs of Status Change, log the relative setpoint pickup thresholds if used.
                        // Did not make it a bool parameter on WritePickupEvent because this was the only difference and it is not be efficient as the method is
                        // not called anywhere else.
                        if (data.AlarmConfiguration.Mode == SetPointMode.RelativeSetPoint)
                        {
                            WriteRelativePickupCompareEvent(data);
                        }
                    }
                }
                else
                {
                    data.TransitionToInactive();
                }
            }

            // Extreme tracking runs only while Active, on every reading, before the dropout
            // checks.
            if (data.CurrentStatus == Configuration.AlarmStatus.Active)
            {
                if (configuration.ExtremeLogEnabled)
                {
                    data.ExtremeValue = configuration.Evaluator.EvaluateExtremeComparison(data.ExtremeValue, reading);
                }

                // Closing or an inactive schedule forces entry into dropout delay regardless of
                // the reading.
                if (data.IsClosing || !isScheduleActive || configuration.Evaluator.EvaluateIsInactiveComparison(data, reading))
                {
                    data.TransitionToDropoutDelay(reading);
                }
            }

            if (data.CurrentStatus == Configuration.AlarmStatus.DropoutDelay)
            {
                // In dropout delay, a reading that no longer meets the inactive condition returns
                // the state to Active; otherwise the delay timer decides, except that closing or
                // an inactive schedule skips the timer.
                if (data.IsClosing || !isScheduleActive || configuration.Evaluator.EvaluateIsInactiveComparison(data, reading))
                {
                    // When forced close or inactive schedule, skip out delay check state.
                    // Updating the state to out delay's inputs allow creation of the context diagnostic data.
                    if ( data.IsClosing || !isScheduleActive || HasDelayElapsed( reading.LatestValidStatusTimeUtc(), data.DropOutStartValue.LatestValidStatusTimeUtc(), 
						                                                         configuration.DropOutDelaySeconds))
                    {
                        // The extreme and relative compare entries are written before the state
                        // goes Inactive and before the dropout or closing entry.
                        if (configuration.ExtremeLogEnabled)
                        {
                            WriteExtremeEvent(data);
                        }

						// For informational purposes in Alarm Logs of Status Change, log the relative setpoint dropout thresholds if used.
						// Did not make it a bool parameter on WritePickupEvent because this was the only difference and it is not be efficient as the method is
						// not called anywhere else.
						if (isScheduleActive && data.AlarmConfiguration.Mode == SetPointMode.RelativeSetPoint)
						{
							WriteRelativeDropoutCompareEvent(data);
						}

                        data.TransitionToInactive();
                        // A closing entry takes its effect value from forcedCloseReasonText: the
                        // reason set by CloseConfiguration for a closing state, or "Schedule
                        // Inactive" set just below for an inactive schedule.
                        if (data.IsClosing)
                        {
                            WriteClosingDropoutEvent(data);
                        }
                        else if (!isScheduleActive)
                        {
                            forcedCloseReasonText = GetConfigurationRemoveReasonText(ConfigurationRemoveReason.ScheduleInactive);
                            WriteClosingDropoutEvent(data);
                        }
                        else
                        {
                            WriteDropoutEvent(data, reading);
                        }
                    }
                }
                else
                {
                    // TransitionToActive gets null here, so the state returns to Active without a
                    // new pickup reading and no pickup entry is written.
                    data.TransitionToActive(null);
                }
            }
        }

        /// <summary>
        /// Subtracts the second time from the first and compares the seconds with the delay.
        /// Callers pass the current reading's time first and the delay start second, so a zero
        /// delay passes at once and a current time earlier than the start never passes a positive
        /// delay.
        /// </summary>
        private bool HasDelayElapsed(DateTime olderTime, DateTime newerTime, int totalSeconds)
        {
            return (olderTime - newerTime).TotalSeconds >= totalSeconds;
        }

        private void WritePickupEvent(AlarmDataState data, Reading reading)
        {
            // Pickup and dropout entries take their event type and effect text from the evaluator
            // and configuration, then WriteGeneralEvent fills the common fields.
            var logEntry = new EventLogEntry()
            {
                EventType = data.AlarmConfiguration.Evaluator.GetPickupClassification(),
                EffectValue = data.AlarmConfiguration.AlarmActiveConditionLabel,
            };

            WriteGeneralEvent(logEntry, data, reading);
        }

        private void WriteDropoutEvent(AlarmDataState data, Reading reading)
        {
            var logEntry = new EventLogEntry()
            {
                EventType = data.AlarmConfiguration.Evaluator.GetDropoutClassification(),
                EffectValue = data.AlarmConfiguration.AlarmInactiveConditionLabel,
            };

            WriteGeneralEvent(logEntry, data, reading);
        }

        private void WriteExtremeEvent(AlarmDataState data)
        {
            // Nothing is written when no extreme was recorded while the alarm was active.
            if (data.ExtremeValue == null)
            {
                return;
            }

            var logEntry = new EventLogEntry()
            {
                EventType = EventTypeClassification.AlarmExtreme,
                EffectValue = "Extreme",
                Priority = AlarmDataState.EventExtremePriority, // Force to top priority since we don't ever store this in
                                                                // Alarm event log directly and it is used for tooltips.
            };

            WriteGeneralEvent(logEntry, data, data.ExtremeValue);
        }

        private void WriteRelativePickupCompareEvent(AlarmDataState data)
        {
            // The entry copies the active start reading, so nothing is written without one.
            if (data.ActiveStartValue == null)
            {
                return;
            }

            var logEntry = new EventLogEntry()
            {
                EventType = EventTypeClassification.StatusChange,
                EffectValue = "Relative Setpoint Pickup Compare",
                Priority = 25,              // Force to top priority since we don't ever store this in
                                            // Alarm event log directly and it is used for tooltips.
            };

            var reading = new Reading(data.ActiveStartValue);
            // The value written is "Not Available" when the pickup threshold is NaN or the dropout
            // threshold still holds the double.MinValue default set in ProcessSetPoint; otherwise
            // it is the pickup threshold.
            if (double.IsNaN(data.RelativeSetpointPickupThreshold) || data.RelativeSetpointDropoutThreshold == double.MinValue)
            {
                reading.Value = "Not Available";
            }
            else
            {
                reading.Value = data.RelativeSetpointPickupThreshold;
            }

            WriteGeneralEvent(logEntry, data, reading);
        }

        private void WriteRelativeDropoutCompareEvent(AlarmDataState data)
        {
            if (data.DropOutStartValue == null)
            {
                return;
            }

            var logEntry = new EventLogEntry()
            {
                EventType = EventTypeClassification.StatusChange,
                EffectValue = "Relative Setpoint Dropout Compare",
                Priority = 25,              // Force to top priority since we don't ever store this in
                                            // Alarm event log directly and it is used for tooltips.
            };

            var reading = new Reading(data.DropOutStartValue);
            // "Not Available" when the dropout threshold is NaN or still at the double.MinValue
            // default; otherwise the threshold itself.
            if (double.IsNaN(data.RelativeSetpointDropoutThreshold) || data.RelativeSetpointDropoutThreshold == double.MinValue)
            {
                reading.Value = "Not Available";
            }
            else
            {
                reading.Value = data.RelativeSetpointDropoutThreshold;
            }

            WriteGeneralEvent(logEntry, data, reading);
        }


        /// <summary>
        /// Fills the fields shared by all reading-based entries; a priority of 0 counts as unset
        /// and takes the rule's priority, so entries that set a non-zero priority, such as the
        /// relative compare entries with 25, keep it.
        /// </summary>
        private void WriteGeneralEvent(EventLogEntry logEntry, AlarmDataState data, Reading reading)
        {
            logEntry.SourceName = data.InputSourceMeasurement.SourceName();
            logEntry.Priority = (logEntry.Priority == 0) ? data.AlarmConfiguration.Priority : logEntry.Priority;
            logEntry.Cause = data.AlarmConfiguration.Evaluator.GetCause(data, reading);
            logEntry.CauseValue = data.AlarmConfiguration.Evaluator.GetCauseValue(data, reading);
            // The entry time is the reading's latest valid status time, not the time the entry is
            // written.
            logEntry.TimestampUTC = reading.LatestValidStatusTimeUtc();
            logEntry.Effect = data.AlarmConfiguration.AlarmEffectLabel;

            _eventLogWriter.AddEventToWrite(logEntry);
        }

        private void WriteClosingDropoutEvent(AlarmDataState data)
        {
            // A closing entry has no triggering reading: its cause is built with a null reading,
            // its cause value is "Not Available" and its time comes from the state's current
            // input.
            var logEntry = new EventLogEntry()
            {
                SourceName = data.InputSourceMeasurement.SourceName(),
                EventType = data.AlarmConfiguration.Evaluator.GetDropoutClassification(),
                TimestampUTC = data.InputValue.LatestValidStatusTimeUtc(),
                Priority = data.AlarmConfiguration.Priority,
                Cause = data.AlarmConfiguration.Evaluator.GetCause(data, null),
                Effect = data.AlarmConfiguration.AlarmEffectLabel,
                CauseValue = "Not Available",
                EffectValue = forcedCloseReasonText
            };

            _eventLogWriter.AddEventToWrite(logEntry);
        }

        /// <summary>
        /// Maps a remove reason to the effect text of a closing entry; any reason not listed gives
        /// "Unknown".
        /// </summary>
        private static string GetConfigurationRemoveReasonText(ConfigurationRemoveReason reason)
        {
            string reasonText;
            switch (reason)
            {
                case ConfigurationRemoveReason.RuleChanged:
                    reasonText = EVENT_LOG_EFFECT_CHANGED_SETUP;
                    break;
                case ConfigurationRemoveReason.ConfigurationDeleted:
                    reasonText = EVENT_LOG_EFFECT_ALARM_DISABLED;
                    break;
                case ConfigurationRemoveReason.RuleDeleted:
                    reasonText = EVENT_LOG_EFFECT_ALARM_RULE_DELETED;
                    break;
                case ConfigurationRemoveReason.ServiceStopped:
                    reasonText = EVENT_LOG_EFFECT_SERVICE_STOPPED;
                    break; ;
                case ConfigurationRemoveReason.ScheduleInactive:
                    reasonText = EVENT_LOG_EFFECT_ALARM_SCHEDULE_INACTIVE;
                    break;
                default:
                    reasonText = "Unknown";
                    break;
            }

            return reasonText;
        }


        /// <summary>
        /// Sets the culture on the current thread and as the default for threads without their own,
        /// so number and date parsing and formatting in processing tasks do not depend on the
        /// machine's regional settings.
        /// </summary>
        private void UpdateThreadCulture()
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.DefaultThreadCurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture;
        }

        public void Dispose()
        {
            // Repeat calls do nothing; the queue is disposed only after Stop has waited for the
            // loop to finish taking from it.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            Stop();
            _toBeProcessed.Dispose();
        }

        /// <summary>
        /// Snapshot of one open alarm read from the database; its Identifier keys both preactivated
        /// dictionaries.
        /// </summary>
        internal struct PreactivatedeAlarmContext
        {
            private string _identifier;

            internal string SourceSystemName { get; set; }
            internal int Priority { get; set; }
            internal string Effect { get; set; }
            internal string EffectValue { get; set; }
            internal string Cause { get; set; }
            internal string CauseValue { get; set; }
            internal Reading PickupReading { get; set; }

            internal string Identifier
            {
                get
                {
                    // The key is built on first read and stored in _identifier for later reads.
                    if (_identifier == null)
                    {
                        _identifier = GenerateIdentifier(SourceSystemName, Effect, Cause);
                    }

                    return _identifier;
                }
            }
            internal static string GenerateIdentifier(string sourceSystemName, string effect, string cause)
            {
                // For example, source "M1", effect "High Voltage" and cause "Voltage AN" give
                // "M1::High Voltage::Voltage AN".
                return $"{sourceSystemName}::{effect}::{cause}";
            }
        }

        private static string CleanIONString(string processedString)
        {
            // Null or empty input gives an empty string.
            if (string.IsNullOrEmpty(processedString))
            {
                return string.Empty;
            }

            // In this case, we are talking about a string that ION provides as a formatter and input.
            // When there's a problem fixing that, the logic here can do a little prettying up to make it a friendlier thing for the user to deal with
            var components = processedString.Split('|');

            // Only a string with exactly one "|" is merged, for example "Voltage {0}|AN" becomes
            // "Voltage AN" through string.Format; a string with no "|" or with two, such as
            // "a|b|c", is returned unchanged.
            if (components.Length != 2)
            {
                return processedString;
            }

            // put the formatted value into the string with zero formatting
            return string.Format(components[0], components[1]);

        }

        #endregion // Private Methods
    }
}
