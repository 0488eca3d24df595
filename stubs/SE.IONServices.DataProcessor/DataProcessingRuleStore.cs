// Stand-in for SE.IONServices.DataProcessor.DataProcessingRuleStore: the host's rule store, kept in memory for the process.
using System;
using System.Collections.Generic;
using System.Linq;
using SE.IONServices.DataProcessor.Interfaces;

namespace SE.IONServices.DataProcessor
{
    public enum DataProcessingRuleStoreResultCode
    {
        None = 0,
        Added,
        Updated,
        Replaced,
        Removed,
        NotFound,
        Conflict,
        NotSupported
    }

    /// <summary>Outcome of a save or remove on the rule store.</summary>
    public class DataProcessingRuleStoreResult
    {
        public string RuleId { get; set; }

        public bool Success { get; set; }

        public DataProcessingRuleStoreResultCode ResultCode { get; set; }

        /// <summary>Extra detail, e.g. the names an interpreter reports for a conflict.</summary>
        public string[] ResultDetails { get; set; }
    }

    /// <summary>
    /// Keeps rules by rule type and rule id, as their JSON text, in one store shared by every instance
    /// in the process (the host's store is one per service). Rules read back are fresh copies.
    /// </summary>
    public class DataProcessingRuleStore : IRuleStore
    {
        private static readonly object SyncRoot = new object();

        // rule type -> rule id -> serialized rule
        private static readonly Dictionary<string, Dictionary<string, string>> RulesByType =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public IList<ProcessingRule> GetRules()
        {
            lock (SyncRoot)
            {
                return RulesByType.Values
                    .SelectMany(byId => byId.Values)
                    .Select(ProcessingRule.Deserialize<ProcessingRule>)
                    .ToList();
            }
        }

        public IList<ProcessingRule> GetRules(string ruleType)
        {
            lock (SyncRoot)
            {
                if (ruleType == null || !RulesByType.TryGetValue(ruleType, out var byId))
                    return new List<ProcessingRule>();

                return byId.Values.Select(ProcessingRule.Deserialize<ProcessingRule>).ToList();
            }
        }

        public ProcessingRule GetRule(string ruleId)
        {
            if (string.IsNullOrEmpty(ruleId))
                return null;

            lock (SyncRoot)
            {
                var json = FindJson(ruleId, out _);
                return json == null ? null : ProcessingRule.Deserialize<ProcessingRule>(json);
            }
        }

        /// <summary>
        /// Saves the rule. With an interpreter, the rule type must be one it supports and the rule must not
        /// conflict with the other stored rules (RuleHasConflicts); an existing rule of the same id is
        /// reported Updated when the interpreter says the change is safe, otherwise Replaced.
        /// </summary>
        public DataProcessingRuleStoreResult SaveRule(ProcessingRule rule, IRuleInterpreter interpreter)
        {
            if (rule == null)
                throw new ArgumentNullException(nameof(rule));
            if (string.IsNullOrEmpty(rule.RuleType))
                throw new ArgumentException("A rule needs a rule type.", nameof(rule));

            lock (SyncRoot)
            {
                if (string.IsNullOrEmpty(rule.RuleId))
                    rule.RuleId = Guid.NewGuid().ToString();

                var result = new DataProcessingRuleStoreResult { RuleId = rule.RuleId };

                if (interpreter != null && !interpreter.IsSupported(rule.RuleType))
                {
                    result.ResultCode = DataProcessingRuleStoreResultCode.NotSupported;
                    return result;
                }

                var existingJson = FindJson(rule.RuleId, out var existingType);
                var existing = existingJson == null ? null : ProcessingRule.Deserialize<ProcessingRule>(existingJson);

                if (interpreter != null)
                {
                    var others = GetRules().Where(r => r.RuleId != rule.RuleId).ToList();
                    if (interpreter.RuleHasConflicts(rule, others, result))
                    {
                        result.ResultCode = DataProcessingRuleStoreResultCode.Conflict;
                        return result;
                    }
                }

                if (existing == null)
                    result.ResultCode = DataProcessingRuleStoreResultCode.Added;
                else if (interpreter != null && interpreter.IsRuleSafeForUpdate(existing, rule))
                    result.ResultCode = DataProcessingRuleStoreResultCode.Updated;
                else
                    result.ResultCode = DataProcessingRuleStoreResultCode.Replaced;

                if (existingType != null)
                    RulesByType[existingType].Remove(rule.RuleId);

                if (!RulesByType.TryGetValue(rule.RuleType, out var byId))
                {
                    byId = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    RulesByType[rule.RuleType] = byId;
                }

                byId[rule.RuleId] = ProcessingRule.Serialize(rule);
                result.Success = true;
                return result;
            }
        }

        public DataProcessingRuleStoreResult RemoveRule(string ruleId)
        {
            lock (SyncRoot)
            {
                var result = new DataProcessingRuleStoreResult { RuleId = ruleId };

                if (!string.IsNullOrEmpty(ruleId) && FindJson(ruleId, out var ruleType) != null)
                {
                    RulesByType[ruleType].Remove(ruleId);
                    result.ResultCode = DataProcessingRuleStoreResultCode.Removed;
                    result.Success = true;
                }
                else
                {
                    result.ResultCode = DataProcessingRuleStoreResultCode.NotFound;
                }

                return result;
            }
        }

        private static string FindJson(string ruleId, out string ruleType)
        {
            foreach (var pair in RulesByType)
            {
                if (pair.Value.TryGetValue(ruleId, out var json))
                {
                    ruleType = pair.Key;
                    return json;
                }
            }

            ruleType = null;
            return null;
        }
    }
}
