/*
 * Describes one set-point alarm rule (mode, thresholds, delays, labels, priority and
 * relative-comparison settings) and creates the AlarmDataState that tracks it at runtime. A key is
 * built once from the rule and its result or first input and then cached. An evaluator is obtained
 * lazily from SetPointEvaluatorFactory. The matching alarm definition is registered or removed
 * through AlarmDefinitionLocalizationFactory for the first input source and measurement, and
 * failures in those calls are logged at critical priority instead of thrown.
 */
using System;
using System.Linq;
using ValreNex.IONServices;
using SE.IONServices.DataProcessor;
using Framework.Common.Calculation;
using System.Xml.Serialization;
using SE.IONServices.DataProcessor.Data;
using ValreNex.SystemLog;
using IonDataApi.Core.Alarms.Data;
using SoftwareAlarms.Core.Model;
using SoftwareAlarms.Core.Evaluation;

namespace SoftwareAlarms.Core.Configuration
{
    public class SetPointConfiguration : ProcessingConfiguration
    {
        /// <summary>
        /// Source name written with every log entry from this class.
        /// </summary>
        const string IDENTIFIER_NAME = "SetPointConfiguration";
        /// <summary>
        /// Built on first use of Evaluator and then reused, so settings changed afterwards do not
        /// produce a new evaluator.
        /// </summary>
        private ISetPointEvaluator _evaluator;

        /// <summary>
        /// Cache for Key; once non-empty it is never rebuilt, so changes to RuleId or the
        /// measurements after the first read do not alter it.
        /// </summary>
        private string _key;

        public override string RuleId { get; set; }

        public string RuleDisplayName { get; set; }

        public override bool RequiresOfflineProcessing
        {
            get
            {
                // Only communication-status alarms ask for offline processing.
                return Mode == Model.SetPointMode.CommunicationStatus;
            }
        }

        public SetPointMode Mode { get; set; }

        public SetPointEvaluationMode PickupEvaluationMode { get; set; }

        public SetPointEvaluationMode DropoutEvaluationMode { get; set; }     

        public string AlarmEffectLabel { get; set; }

        public string AlarmActiveConditionLabel { get; set; }

        public string AlarmInactiveConditionLabel { get; set; }

        public byte Priority { get; set; }

        public bool ExtremeLogEnabled { get; set; }

        public double PickUpThreshhold { get; set; }

        public int PickUpDelaySeconds { get; set; }

        public double DropOutThreshhold { get; set; }

        public int DropOutDelaySeconds { get; set; }

        // Used for LOG Rule relative comparison 
        public AggregationType RelativeComparisonMethod { get; set; }  // Which aggregation method to use
        public double RelativeComparisonMethodMultiplier { get; set; } // Multiplier applied to the aggregated value (added to the average for StdevAverageSum)
        public int RelativeComparisonRangeValue { get; set; }          // The number of whatever interval is given below for which to compare data.
        public RelativeComparisonInterval RelativeComparisonRangeInterval { get; set; } // Min, hour, day, year, RAW
        public string[] RelativeCompareToMatchedDimensions { get; set; } // Minute, Day of Week, Hour of Day

        public ISetPointEvaluator Evaluator
        {
            get
            {
                // Lazy instance
                if (_evaluator == null) _evaluator = SetPointEvaluatorFactory.GetEvaluator(this);
                return _evaluator;
            }
        }

        public override string KeyPrefix
        {
            get { return "ALM"; }
        }

        public override string Key
        {
            get
            {
                // For rule R with a result measurement M on source S the key is "ALM-R/S/M"; with
                // no result measurement it uses the first input instead and reads
                // "ALM-NORT-R/S/M", and that branch throws when there are no inputs either.
                if (string.IsNullOrEmpty(_key))
                {
                    if (ResultSourceMeasurement != null)
                        _key = string.Format(KeyPrefix + "-{0}/{1}/{2}", RuleId, ResultSourceMeasurement.SourceName(), ResultSourceMeasurement.Measurement);
                    else
                    {
                        var inputSourceMeasurement = InputSourceMeasurements.First();

                        _key = string.Format(KeyPrefix + "-NORT-{0}/{1}/{2}", RuleId, inputSourceMeasurement.SourceName(), inputSourceMeasurement.Measurement);
                    }
                }
                return _key;
            }
        }

        #region Constructor
        /// <summary>
        /// Only the condition labels get defaults here; every other setting keeps its type default
        /// until assigned.
        /// </summary>
        public SetPointConfiguration()
        {
            //Defaults:
            AlarmActiveConditionLabel = "ON";
            AlarmInactiveConditionLabel = "OFF";
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Each data state created for this configuration is an AlarmDataState bound back to it,
        /// which is how the state reaches its mode and thresholds.
        /// </summary>
        protected override DataState CreateDataStateInternal()
        {
            return new AlarmDataState(this);
        }

        /// <summary>
        /// Returns true without creating anything when the rule does not convert to an AlarmRule,
        /// false when any step throws, and otherwise the factory's own result.
        /// </summary>
        public bool CreateAlarmDefinition(ProcessingRule associatedRule)
        {
            bool success = false;
            string inputSourceName = string.Empty; ;
            string inputMeasurementName = string.Empty;

            try
            {
                // Get our alarm rule
                var alarmRule = ProcessingRule.Convert<AlarmRule>(associatedRule);

                if (alarmRule == null)
                    return true;

                var client = new AlarmDefinitionLocalizationFactory();

                // The definition is tied to the first input only; an empty input list throws here
                // and is caught below.
                inputSourceName = InputSourceMeasurements.First().Source.Name;
                inputMeasurementName = InputSourceMeasurements.First().Measurement;

                var alarmTemplate = AlarmRuleTemplateFactory.Instance.GetAlarmRuleTemplate(alarmRule.Measurements.MeasurementType);

                // With no template for the measurement type the classification is an empty string.
                var classification = alarmTemplate != null? alarmTemplate.AlarmDefinitionClassificationType : string.Empty;

                success = client.CreateAlarmDefinitionFromProfile(
                    inputSourceName,
                    inputMeasurementName,
                    AlarmEffectLabel,
                    Priority,
                    true,
                    classification
                    );
            }
            catch (Exception ex)
            {
                // The names are logged as far as they were read before the failure, so they may
                // still be empty.
                Logger.Write(LogPriority.Critical, IDENTIFIER_NAME,
                    string.Format("Failed to initialize Alarm Definition for Effect: {0}, Source: {1}, Measurement: {2}.",
                    AlarmEffectLabel, inputSourceName, inputMeasurementName), ex);
            }

            return success;
        }

        /// <summary>
        /// Uses the same lookups and arguments as CreateAlarmDefinition, but a null or non-alarm
        /// rule simply returns and there is no result to report.
        /// </summary>
        public void RemoveAlarmDefinition(ProcessingRule associatedRule)
        {
            if (associatedRule == null)
                return;

            string inputSourceName = string.Empty;
            string inputMeasurementName = string.Empty;

            try {
                // Get our alarm rule
                var alarmRule = ProcessingRule.Convert<AlarmRule>(associatedRule);

                if (alarmRule == null)
                    return;

                var client = new AlarmDefinitionLocalizationFactory();

                inputSourceName = InputSourceMeasurements.First().Source.Name;
                inputMeasurementName = InputSourceMeasurements.First().Measurement;

                var alarmTemplate = AlarmRuleTemplateFactory.Instance.GetAlarmRuleTemplate(alarmRule.Measurements.MeasurementType);

                var classification = alarmTemplate != null ? alarmTemplate.AlarmDefinitionClassificationType : string.Empty;

                client.RemoveAlarmDefinitionFromProfile(
                    inputSourceName,
                    inputMeasurementName,
                    AlarmEffectLabel,
                    Priority,
                    true,
                    classification
                    );
            }
            catch (Exception ex)
            {
                Logger.Write(LogPriority.Critical, IDENTIFIER_NAME,
                    string.Format("Failed to remove Alarm Definition for Effect: {0}, Source: {1}, Measurement: {2}.",
                    AlarmEffectLabel, inputSourceName, inputMeasurementName), ex);
            }
        }

        #endregion
    }
}
