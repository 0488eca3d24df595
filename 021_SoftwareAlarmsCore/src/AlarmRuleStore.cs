/*
 * Reads, upgrades, saves and removes alarm rules through a data-processing rule store, with every
 * operation serialized on one static lock shared by all instances. Reads keep only rules of type
 * "Alarm Rule" and convert them. Listing also runs the interpreter's version check on each rule
 * and re-saves any rule it upgraded. Saves accept only rules at the interpreter's current version
 * and store a serialized copy. Removal first removes the alarm definition for each set-point
 * configuration built from the stored rule, then deletes the rule.
 */
using System;
using System.Collections.Generic;
using SE.IONServices.DataProcessor;
using SE.IONServices.DataProcessor.Interfaces;
using SoftwareAlarms.Core.Configuration;
using SoftwareAlarms.Core.Model;

namespace SoftwareAlarms.Core
{
    public sealed class AlarmRuleStore
    {
        private readonly IRuleStore _ruleStore = new DataProcessingRuleStore();
        /// <summary>
        /// Static, so the lock covers every instance even though each has its own _ruleStore.
        /// GetAlarmRules calls SaveAlarmRule and RemoveAlarmRule calls GetAlarmRule while holding
        /// it; C# locks are reentrant on the same thread, so these nested calls do not block.
        /// </summary>
        private static readonly object SyncAccessRoot = new object();

        public List<AlarmRule> GetAlarmRules()
        {
            lock (SyncAccessRoot)
            {
                var defaultRules = _ruleStore.GetRules();

                var transformedList = new List<AlarmRule>();

                foreach (var defaultRule in defaultRules)
                {
                    // Exact, case-sensitive match, unlike the interpreter's IsSupported, which
                    // ignores case; a rule typed "alarm rule" is skipped here.
                    if (defaultRule.RuleType != "Alarm Rule")
                        continue;

                    var rule = ProcessingRule.Convert<AlarmRule>(defaultRule);

                    // The rule passed in is already an AlarmRule, so CheckVersion upgrades this
                    // same object in place; the re-saved rule is also the one added to the
                    // returned list.
                    if (VersionUpdateCompleted(rule))
                        // if this version requires a running update to bring it up to date, then do so, and resave it.
                        SaveAlarmRule(rule);
                    
                    transformedList.Add(rule);
                }

                return transformedList;
            }
        }

        public AlarmRule GetAlarmRule(string id)
        {
            lock (SyncAccessRoot)
            {
                var defaultRule = _ruleStore.GetRule(id);

                if (defaultRule == null)
                    return null;

                return ProcessingRule.Convert<AlarmRule>(defaultRule);
            }
        }

        public DataProcessingRuleStoreResult SaveAlarmRule(AlarmRule alarmRule)
        {
            lock (SyncAccessRoot)
            {
                if (alarmRule == null)
                    throw new ArgumentNullException(nameof(alarmRule));

                // GetAlarmRules depends on this check: CheckVersion raises old rules to
                // CurrentVersion before they are re-saved.
                if (!alarmRule.IsVersion(AlarmRuleInterpreter.CurrentVersion))
                    throw new ArgumentException("Alarm rule version is not current.");

                // need to clone this rule, so that any old interpreter versions can convert "backwards"
                alarmRule = ProcessingRule.Deserialize<AlarmRule>(ProcessingRule.Serialize(alarmRule));

                var interpreter = new AlarmRuleInterpreter();
                var dataProcessingResult = _ruleStore.SaveRule(alarmRule, interpreter);

                return dataProcessingResult;
            }
        }

        public DataProcessingRuleStoreResult RemoveAlarmRule(AlarmRule alarmRule)
        {
            return RemoveAlarmRule(alarmRule.RuleId);
        }

        public DataProcessingRuleStoreResult RemoveAlarmRule(string uniqueAlarmId)
        {
            lock (SyncAccessRoot)
            {
                var rule = GetAlarmRule(uniqueAlarmId);
                if (rule != null)
                {
                    // One configuration per matching source and measurement pair; for example, 2
                    // sources and 3 pairs give 6 removals.
                    foreach (SetPointConfiguration alarmConfiguration in new AlarmRuleInterpreter().CreateConfigurations(rule))
                    {
                        alarmConfiguration.RemoveAlarmDefinition(rule);
                    }
                }

                // removeExisting
                var dataProcessingResult = new DataProcessingRuleStoreResult();
                dataProcessingResult.RuleId = uniqueAlarmId;
                dataProcessingResult.ResultCode = DataProcessingRuleStoreResultCode.Removed;
                dataProcessingResult.Success = true;

                _ruleStore.RemoveRule(uniqueAlarmId);

                return dataProcessingResult;
            }
        }

        private static bool VersionUpdateCompleted(AlarmRule rule)
        {
            var interpreter = new AlarmRuleInterpreter();

            // CheckVersion returns null when the rule needed no upgrade.
            return interpreter.CheckVersion(rule) != null;
        }
    }
}
