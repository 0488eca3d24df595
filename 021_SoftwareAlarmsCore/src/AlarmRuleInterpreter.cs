using SE.IONServices.DataProcessor;
using SE.IONServices.DataProcessor.Interfaces;

using SoftwareAlarms.Core.Configuration;
using SoftwareAlarms.Core.Model;

using ValreNex.Classification;
using ValreNex.IONServices;

using System;
using System.Collections.Generic;
using System.Linq;

namespace SoftwareAlarms.Core
{
    public class AlarmRuleInterpreter : IRuleInterpreter
    {
        /// <summary>
        /// Must equal the version set by the last step in CheckVersion, since that step targets
        /// this constant.
        /// </summary>
        public const double CurrentVersion = 3.03;

        public void UpdateRulesIfNeeded(IRuleStore ruleStore, List<ProcessingRule> rules)
        {
            // noop for now, can use this in the future to determine auto-promotion scenarios, for alarm rule upgrades
        }

        public bool RuleHasConflicts(ProcessingRule rule, IList<ProcessingRule> existingRules, DataProcessingRuleStoreResult result)
        {
            var hasConflicts = false;
            var conflicts = new List<string>();

            AlarmRule alarmRule = null;

            if (IsSupported(rule.RuleType))
                alarmRule = ProcessingRule.Convert<AlarmRule>(rule);

            // Unsupported types, or a failed conversion, count as no conflict rather than an
            // error.
            if (alarmRule == null)
                return false;

            // we are looking for the same source level, with just different threshholds
            
            var sourceNameCombination = new HashSet<string>();

            // Builds the "sourceName::effectLabel" keys this rule would occupy, e.g. "Main::Over
            // Voltage".
            var matchingSources = alarmRule.Sources.GetMatchingSources();
            foreach (var sourceName in matchingSources)
            {
                // "raw" source matching...so we would match on property pieces in the name...we need to be able to first find the specific sources ourselves
                var sourceProductNameCombinationWithMeasurement = string.Format("{0}::{1}", sourceName.Name, alarmRule.SetPoint.AlarmEffectLabel);

                sourceNameCombination.Add(sourceProductNameCombinationWithMeasurement);
            }

            foreach (var otherRule in existingRules)
            {
                // Stops scanning at the first conflict, so ResultDetails never holds more than one
                // triplet.
                if (hasConflicts)
                    break;

                // Disabled rules and non-alarm rule types can never cause a conflict.
                if (!IsSupported(otherRule.RuleType) || !otherRule.IsEnabled)
                    continue;

                // Skips the rule's own stored copy, so re-saving an existing rule does not
                // conflict with itself.
                if (otherRule.RuleId == rule.RuleId)
                    continue;

                var otherAlarmRule = ProcessingRule.Convert<AlarmRule>(otherRule);
                if (otherAlarmRule == null)
                    continue;

                var matchingSourcesForOtherRule = otherAlarmRule.Sources.GetMatchingSources();
                foreach (var sourceName in matchingSourcesForOtherRule)
                {
                    var sourceProductNameCombinationWithMeasurement = string.Format("{0}::{1}", sourceName.Name, otherAlarmRule.SetPoint.AlarmEffectLabel);

                    // Thresholds are not part of the key, so two enabled alarm rules on the same
                    // source with the same effect label conflict even when their pickup and
                    // dropout values differ.
                    if (sourceNameCombination.Contains(sourceProductNameCombinationWithMeasurement))
                    {
                        conflicts.Add(otherAlarmRule.DisplayName);
                        conflicts.Add(sourceName.Name);  
                        conflicts.Add(otherAlarmRule.SetPoint.AlarmEffectLabel);
                        // Only the first conflict is reported: the other rule's display name, the
                        // source name and the effect label, in that order.
                        result.ResultDetails = conflicts.ToArray();

                        hasConflicts = true;
                        break;
                    }
                }
            }

            return hasConflicts;
        }

        public IList<SetPointConfiguration> CreateAlarmConfigurations(ProcessingRule rule)
        {
            var configurations = CreateConfigurations(rule);

            if (configurations == null)
                return null;

            // A null from CreateConfigurations passes through as null, and an empty list stays
            // empty.
            return configurations.Cast<SetPointConfiguration>().ToList();
        }

        public IList<IProcessingConfiguration> CreateConfigurations(ProcessingRule rule)
        {
            if (rule == null)
                throw new ArgumentNullException(nameof(rule));

            if (!IsSupported(rule.RuleType))
                return null;

            var alarmRule = ProcessingRule.Convert<AlarmRule>(rule);

            var result = new List<IProcessingConfiguration>();

            // An invalid rule yields an empty list, while null is returned only for an unsupported
            // rule type.
            if (!ValidateConvertedRule(alarmRule))
                return result;

            // Iterate over all available sources building configurations for active ones.
            var sources = alarmRule.Sources.GetMatchingSources();
            foreach (var sourceName in sources)
            {
                // Produces one configuration per source and measurement pair, e.g. 3 sources × 2
                // pairs give 6 configurations.
                foreach (var measurementPair in alarmRule.Measurements.MeasurementPairs)
                {
                    var inputMeasurement = measurementPair.InputMeasurement;
                    SourceMeasurement outputMeasurement = null;

                    // When output measurements are disabled, ResultSourceMeasurement stays null.
                    if (alarmRule.CreateOutputMeasurements)
                    {
                        outputMeasurement = new SourceMeasurement(sourceName, measurementPair.OutputMeasurement);
                    }

                    var config = new SetPointConfiguration
                    {
                        RuleDisplayName = alarmRule.DisplayName,
                        ResultSourceMeasurement = outputMeasurement,
                        RuleId = alarmRule.RuleId,
                        // common data processing rule properties
                        UpdateInterval = alarmRule.UpdateInterval,
                        UpdateDataInputMode = alarmRule.UpdateDataInputMode,
                        UpdateDataRollupInterval = alarmRule.UpdateDataRollupInterval,

                        // alarm rule properties
                        Priority = alarmRule.SetPoint.Priority,
                        Mode = alarmRule.SetPoint.Mode,
                        PickupEvaluationMode = alarmRule.SetPoint.PickupEvaluationMode,
                        DropoutEvaluationMode = alarmRule.SetPoint.DropOutEvaluationMode,
                        AlarmEffectLabel = alarmRule.SetPoint.AlarmEffectLabel,
                        AlarmActiveConditionLabel = alarmRule.SetPoint.AlarmActiveConditionLabel,
                        AlarmInactiveConditionLabel = alarmRule.SetPoint.AlarmInactiveConditionLabel,
                        PickUpThreshhold = alarmRule.SetPoint.PickUpThreshhold,
                        PickUpDelaySeconds = alarmRule.SetPoint.PickUpDelaySeconds,
                        DropOutThreshhold = alarmRule.SetPoint.DropOutThreshhold,
                        DropOutDelaySeconds = alarmRule.SetPoint.DropOutDelaySeconds,
                        ExtremeLogEnabled = alarmRule.SetPoint.ExtremeLogEnabled,
                        RelativeComparisonMethod = alarmRule.SetPoint.RelativeComparisonMethod,
                        RelativeComparisonMethodMultiplier = alarmRule.SetPoint.RelativeComparisonMethodMultiplier,
                        RelativeComparisonRangeValue = alarmRule.SetPoint.RelativeComparisonRangeValue,
                        RelativeComparisonRangeInterval = alarmRule.SetPoint.RelativeComparisonRangeInterval,

                        RelativeCompareToMatchedDimensions = alarmRule.SetPoint.RelativeCompareToMatchedDimensions
                    };
                    
                    // Each configuration carries exactly one input, namely this source with this
                    // pair's input measurement.
                    config.InputSourceMeasurements.Add(new SourceMeasurement(sourceName, inputMeasurement));

                    result.Add(config);
                }
            }

            return result;
        }

        public bool IsRuleSafeForUpdate(ProcessingRule originalRule, ProcessingRule updatedRule)
        {
            if (originalRule == null || updatedRule == null)
                return false;

            var originalId = originalRule.RuleId;
            var updatedId = updatedRule.RuleId;

            // A rule with a different id is never treated as an in-place update.
            if (originalId != updatedId)
                return false;

            if (originalRule.RuleType != "Alarm Rule" || updatedRule.RuleType != "Alarm Rule")
                return false;

            // if rule is no longer scheduled/unscheduled, the processing framework will handle the config remapping
            if (originalRule.ScheduleId != updatedRule.ScheduleId)
                return false;

            var original = ProcessingRule.Convert<AlarmRule>(originalRule);
            var updated = ProcessingRule.Convert<AlarmRule>(updatedRule);

            // Past the id, type and schedule checks, the decision rests entirely on AlarmRule's
            // own compatibility test.
            return original.IsRuleConfigurationCompatible(updated);
        }

        /// <summary>
        /// Runs upgrade steps in ascending version order, each bumping Version so later checks see
        /// it. A 2.0 rule passes through 2.12, 3.01 and 3.03, while a 3.01 rule runs only the last
        /// step. Returns null when nothing changed.
        /// </summary>
        public ProcessingRule CheckVersion(ProcessingRule rule2)
        {
            bool wasUpdated = false;       

            // When the argument is already an AlarmRule, the upgrades change the caller's object
            // in place.
            var rule = rule2 as AlarmRule ?? ProcessingRule.Convert<AlarmRule>(rule2);

            // arm definitions specifically are a value that might change, or a new measurement we need to set,
            // we just need to check specific version "bumps" when new properties show up that do not require backwards compatibility
            // (we can check a property that was newly added and set it to a default value somewhere we can influence increments)

            // right now our only properties that hold any kind of measurement/source association are saved as AlarmRuleSources

            // we'll do a version of version updating here (instead of the store actually, the interpreter should control this

            if (rule.IsOlderThan(2.12))
            {
                // we have "unbuilt" shells, need to build out alarm definition names (OutputMeasurement name)
                if (rule.Measurements.MeasurementPairs != null)
                {
                    foreach (var pair in rule.Measurements.MeasurementPairs)
                    {
                        // With label "Over Voltage" and input "Vll avg", this gives "PC Over
                        // Voltage Vll avg Status". Any existing output name is overwritten.
                        pair.OutputMeasurement = string.Format("PC {0} {1} Status", rule.SetPoint.AlarmEffectLabel, pair.InputMeasurement);
                    }
                }

                rule.Version = 2.12;

                wasUpdated = true;
            }

            if (rule.IsOlderThan(3.01))
            {
                // switching to all backgound/ioncore based input configurations, realtime source not supported
                // also not at the "rule" level.
                if (!string.IsNullOrEmpty(rule.Sources.SourceFilter))
                {
                    // Removes every occurrence of the realtime prefix followed by "/", wherever it
                    // appears in the filter.
                    rule.Sources.SourceFilter = rule.Sources.SourceFilter.Replace(AlarmRuleSources.RealtimeSourceNamespacePrefix + "/", string.Empty);
                }

                rule.UpdateDataInputMode = DataInputMode.Unspecified;
                rule.Version = 3.01;

                wasUpdated = true;
            }

            if (rule.IsOlderThan(CurrentVersion))
            {
                // This step overwrites the stored rollup interval and output flag regardless of
                // their previous values.
                rule.UpdateDataRollupInterval = DataInputRollupInterval.Unknown;
                rule.CreateOutputMeasurements = true;
                rule.Version = CurrentVersion;

                wasUpdated = true;
            }
            // default is we did nothing, so return null (same as the base class)
            return wasUpdated ? rule : null;
        }

        /// <summary>
        /// When several parts are null, only the last message found is kept, with SetPoint taking
        /// precedence. Returns true only when Sources, Measurements and SetPoint are all set.
        /// </summary>
        private bool ValidateConvertedRule(AlarmRule alarmRule)
        {
            string errorMessages = null;

            if (alarmRule.Sources == null)
            {
                errorMessages = string.Format("An Alarm Rule ({0}) had a null Sources property.  Skipping...", alarmRule.DisplayName);
            }

            if (alarmRule.Measurements == null)
            {
                errorMessages = string.Format("An Alarm Rule ({0}) had a null Measurements property.  Skipping...", alarmRule.DisplayName);
            }

            if (alarmRule.SetPoint == null)
            {
                errorMessages = string.Format("An Alarm Rule ({0}) had a null SetPoint property.  Skipping...", alarmRule.DisplayName);
            }

            MessageHub.Send("AlarmRuleInterpreter", errorMessages);

            return errorMessages == null;
        }

        public bool IsSupported(string ruleType)
        {
            // The match ignores case, and a null type yields false.
            return "Alarm Rule".Equals(ruleType, StringComparison.OrdinalIgnoreCase);
        }

    }
}
