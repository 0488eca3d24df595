/*
 * Holds the runtime state of one set-point alarm: the latest input reading, the current alarm
 * status and the readings captured when each phase began. OnNewData decides whether an incoming
 * reading needs evaluation and caches it. The Transition methods move the status through Inactive,
 * PickUpDelay, Active and DropoutDelay. Every status change goes through the CurrentStatus setter,
 * which passes the derived active flag to UpdateResult, so writing _currentStatus directly would
 * skip that call.
 */
using System.Collections.Concurrent;
using System.Linq;
using ValreNex.IONServices;
using SE.IONServices.DataProcessor;
using SE.IONServices.DataProcessor.Data;

namespace SoftwareAlarms.Core.Configuration
{
    public class AlarmDataState : DataState
    {
        #region Private Fields

        /// <summary>
        /// Set by each OnNewData call that gets past the null and closing checks;
        /// IsProcessingRequired reports it only while the state is not closing.
        /// </summary>
        private bool _requiresProcessing;
        
        private AlarmStatus _currentStatus;


        #endregion

        #region Public Constants

        public const string EventLogEffect_Extreme = "Extreme";
        public const string EventLogEffect_RelativePickupCompare = "Relative Setpoint Pickup Compare";
        public const string EventLogEffect_RelativeDropoutCompare = "Relative Setpoint Dropout Compare";

        public const int EventExtremePriority = 25;

        #endregion

        #region Public Properties

        // Extremes:
        public Reading ExtremeValue { get; set; }

        // State Start/End values
        public Reading PickUpStartValue { get; set; }

        public Reading ActiveStartValue { get; set; }

        public Reading ActiveEndValue { get; set; }

        public Reading DropOutStartValue { get; set; }

        // Relative setpoint thresholds
        internal double RelativeSetpointPickupThreshold { get; set; }

        internal double RelativeSetpointDropoutThreshold { get; set; }

        // Computed properties:
        public bool IsActive
        {
            // Both Active and DropoutDelay count as active; PickUpDelay does not, so an alarm
            // still waiting out its pickup delay reports inactive.
            get { return CurrentStatus == AlarmStatus.Active || CurrentStatus == AlarmStatus.DropoutDelay; }
        }

        public Reading InputValue
        {
            get
            {
                // First() throws when InputValues is empty; OnNewData replaces the cache with a
                // single reading, and TransitionToActive seeds one if none is there.
                return InputValues.First().Value;
            }
        }

        public AlarmStatus CurrentStatus
        {
            get
            {
                return _currentStatus;
            }
            set
            {
                _currentStatus = value;

                // Runs on every assignment, including the one the constructor makes through
                // TransitionToInactive.
                UpdateResult(IsActive);
            }
        }

        public override string RuleId
        {
            get { return AlarmConfiguration.RuleId; }
        }

        public SetPointConfiguration AlarmConfiguration
        {
            // The constructor only takes a SetPointConfiguration, and this cast recovers that
            // typed configuration from the base's Configuration; RuleId dereferences it.
            get { return Configuration as SetPointConfiguration; }
        }

        public SourceMeasurement InputSourceMeasurement
        {
            get { return InputSourceMeasurements.FirstOrDefault(); }
        }

        #endregion

        #region Constructors

        public AlarmDataState(SetPointConfiguration alarmConfiguration) : base(alarmConfiguration)
        {
            TransitionToInactive(); // Set up our initial values
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The result is refreshed with ResultValue first, so even readings that are rejected below
        /// still update it.
        /// </summary>
        protected override bool OnNewData(Reading lastReading, Reading newReading)
        {
            // Update our current value, even if we are not processing it
            UpdateResult(ResultValue);

            // In the quality-checked mode the first reading (no lastReading) leaves this false, so
            // it is cached but not evaluated.
            var isProcessingRequired = false;

            // Returning here leaves both the cache and _requiresProcessing as they were.
            if (IsClosing || newReading == null)
                return false;

            // Communication-status alarms are evaluated on every non-null reading, whatever its
            // timestamp or quality.
            if (AlarmConfiguration.Mode == Model.SetPointMode.CommunicationStatus)
            {
                isProcessingRequired = true;
            }
            else if (AlarmConfiguration.UpdateDataInputMode == DataInputMode.UpdateInterval)
            {
                // For update interval, only need reading change. No quality logic
                isProcessingRequired = lastReading == null || lastReading.LatestValidStatusTimeUtc() != newReading.LatestValidStatusTimeUtc();
            }
            else if (lastReading != null)
            {
                // Only process if the qualities are Good/Local AND a newer reading has occurred
                isProcessingRequired = lastReading.LatestValidStatusTimeUtc() != newReading.LatestValidStatusTimeUtc() &&
                                    (newReading.Quality == QualityCode.Good ||
                                    newReading.Quality == QualityCode.Local);
            }

            // Update local cached values
            if (lastReading == null || newReading.LatestValidStatusTimeUtc() > lastReading.LatestValidStatusTimeUtc())
            {
                // Only the newest reading is kept: a reading stamped 10:05 replaces one stamped
                // 10:00, while one stamped 09:55 leaves the cache alone.
                InputValues.Clear();

                InputValues[newReading.ID] = newReading;
            }

            _requiresProcessing = isProcessingRequired;

            return isProcessingRequired;
        }

        public override void Reset()
        {
            base.Reset();

            TransitionToInactive();
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Becomes false as soon as the state starts closing, even if the last OnNewData asked for
        /// processing.
        /// </summary>
        public bool IsProcessingRequired
        {
            get { return _requiresProcessing && !IsClosing; }
        }

        /// <summary>
        /// Clearing ActiveStartValue here is what lets the next TransitionToActive capture a fresh
        /// start and extreme value.
        /// </summary>
        internal void TransitionToInactive()
        {
            // Reset our state tracking
            CurrentStatus = AlarmStatus.Inactive;

            // Reset to clear out our values
            PickUpStartValue = null;
            DropOutStartValue = null;
            ActiveStartValue = null;
            ExtremeValue = null;
        }

        /// <summary>
        /// The status changes before the reading is stored, so UpdateResult already sees
        /// PickUpDelay.
        /// </summary>
        internal void TransitionToPickupDelay(Reading value)
        {
            CurrentStatus = AlarmStatus.PickUpDelay;

            PickUpStartValue = value;
        }

        internal void TransitionToActive(Reading value)
        {
            CurrentStatus = AlarmStatus.Active;

            // We are not in drop out delay...
            DropOutStartValue = null;

            // Only the first entry into Active captures the start and seeds ExtremeValue; coming
            // back from dropout delay keeps both, and a null reading captures nothing.
            if (ActiveStartValue == null && value != null)
            {
                ActiveStartValue = value;
                ExtremeValue = value;

                // Need to keep our state current with what it will be when we transition to inactive, but there are cases that we do not have a input update. 
                if (InputValues.Count == 0)
                    InputValues[value.ID] = value;
            }
        }

        /// <summary>
        /// The alarm still counts as active during this delay, with DropOutStartValue marking when
        /// the delay began.
        /// </summary>
        internal void TransitionToDropoutDelay(Reading value)
        {
            CurrentStatus = AlarmStatus.DropoutDelay;

            DropOutStartValue = value;
        }

        #endregion
    }
}
