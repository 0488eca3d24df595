/*
 * Tests the software alarm rules: AlarmRuleStore over the shared DataProcessingRuleStore, and
 * AlarmRuleInterpreter's configuration building, conflict check, update-safety check and version
 * migration. It also covers the template factory and a JSON round trip. Rule builds a
 * current-version fixed-setpoint rule that most tests start from. The Apply extension changes a
 * rule in place and returns the same instance, so a change can be written inline. The constructor
 * empties the rule store before each test, and the collection definition keeps all three alarm
 * test classes out of parallel runs.
 */
using System;
using System.Globalization;
using System.Linq;
using SE.IONServices.DataProcessor;
using SoftwareAlarms.Core;
using SoftwareAlarms.Core.Configuration;
using SoftwareAlarms.Core.Model;
using Xunit;

namespace Alarms.Tests
{
    /// <summary>
    /// DisableParallelization also keeps this collection from running beside other collections, not
    /// only its own classes from running beside each other.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class SoftwareAlarmsCollection
    {
        // the rule store, the data API's store and the processor's caches are one per process
        public const string Name = "Software alarms";
    }

    /// <summary>
    /// The software alarm rules (021): their store, interpreter, templates and JSON.
    /// </summary>
    [Collection(SoftwareAlarmsCollection.Name)]
    public class AlarmRuleTests
    {
        /// <summary>
        /// xUnit runs this before every test. Removing each rule through the base store drops rules
        /// of any type, including the aggregation rule saved by the store test.
        /// </summary>
        public AlarmRuleTests()
        {
            var store = new DataProcessingRuleStore();
            foreach (var rule in store.GetRules())
            {
                store.RemoveRule(rule.RuleId);
            }
        }

        /// <summary>
        /// Each call gets a new GUID, so two rules never share an id. The rule picks up above 250
        /// and drops out below 245, and its version is the interpreter's current one, which
        /// AlarmRuleStore requires when saving.
        /// </summary>
        internal static AlarmRule Rule(string sources, string effect, params string[] inputs)
        {
            var rule = new AlarmRule
            {
                RuleId = Guid.NewGuid().ToString(),
                DisplayName = effect + " rule",
                Version = AlarmRuleInterpreter.CurrentVersion,
                CreateOutputMeasurements = true,
                Sources = { SourceFilter = sources },
                SetPoint =
                {
                    Mode = SetPointMode.FixedSetPoint,
                    PickupEvaluationMode = SetPointEvaluationMode.GreaterThan,
                    DropOutEvaluationMode = SetPointEvaluationMode.LesserThan,
                    AlarmEffectLabel = effect,
                    AlarmActiveConditionLabel = "ON",
                    AlarmInactiveConditionLabel = "OFF",
                    Priority = 128,
                    PickUpThreshhold = 250,
                    DropOutThreshhold = 245,
                },
            };
            foreach (var input in inputs)
            {
                // Each input gets the output name "PC {effect} {input} Status"; for example,
                // effect "Over Voltage" with input "Vln a" gives "PC Over Voltage Vln a Status".
                rule.Measurements.MeasurementPairs.Add(new AlarmRuleMeasurementPair { InputMeasurement = input, OutputMeasurement = "PC " + effect + " " + input + " Status" });
            }

            return rule;
        }

        [Fact]
        public void RuleStore_SavesGetsAndRemovesAlarmRules_AndUpgradesAnOlderRuleWhenReadingIt()
        {
            var alarmStore = new AlarmRuleStore();
            var current = Rule("Site.Meter", "Over Voltage", "Vln a");
            Assert.Equal(DataProcessingRuleStoreResultCode.Added, alarmStore.SaveAlarmRule(current).ResultCode);

            // an older rule, and a rule of another type, as the host's store may hold them
            var older = Rule("IONEnterprise/Site.Meter", "Under Voltage", "Vln a");
            // Saved through the base store, because AlarmRuleStore refuses rules that are not of
            // the current version.
            older.Version = 2.0;
            var store = new DataProcessingRuleStore();
            store.SaveRule(older, null);
            // A rule of another type, which GetAlarmRules must leave out.
            store.SaveRule(new ProcessingRule { RuleId = "other", RuleType = "Aggregation Rule" }, null);

            // Sorting by display name puts "Over Voltage rule" before "Under Voltage rule", so
            // rules[1] is the older rule.
            var rules = alarmStore.GetAlarmRules().OrderBy(r => r.DisplayName).ToList();
            Assert.Equal(new[] { "Over Voltage rule", "Under Voltage rule" }, rules.Select(r => r.DisplayName));
            Assert.Equal(250, rules[0].SetPoint.PickUpThreshhold);
            // Reading the 2.0 rule upgrades it to 3.03.
            Assert.True(rules[1].IsVersion(3.03));
            Assert.True(store.GetRule(older.RuleId).IsVersion(3.03)); // saved back
            // The upgrade also drops the prefix from the older rule's source names.
            Assert.Equal("Site.Meter", alarmStore.GetAlarmRule(older.RuleId).Sources.SourceFilter);

            // Removing the alarm rule leaves the other type's rule in the base store.
            var removed = alarmStore.RemoveAlarmRule(current);
            Assert.Equal(DataProcessingRuleStoreResultCode.Removed, removed.ResultCode);
            Assert.Null(alarmStore.GetAlarmRule(current.RuleId));
            Assert.NotNull(store.GetRule("other"));

            // only rules of the current version are saved
            Assert.Throws<ArgumentException>(() => alarmStore.SaveAlarmRule(older.Apply(r => r.Version = 3.01)));
        }

        [Fact]
        public void Interpreter_MakesOneConfigurationPerSourceAndMeasurement()
        {
            var interpreter = new AlarmRuleInterpreter();
            var rule = Rule("Site.Meter,Site.Feeder", "Over Voltage", "Vln a", "Vln b");
            rule.SetPoint.PickUpDelaySeconds = 30;

            // Two sources times two inputs give four configurations, with the sources in the outer
            // loop.
            var configurations = interpreter.CreateAlarmConfigurations(rule);

            Assert.Equal(
                new[] { "Site.Meter Vln a", "Site.Meter Vln b", "Site.Feeder Vln a", "Site.Feeder Vln b" },
                configurations.Select(c => c.InputSourceMeasurements.Single().SourceName() + " " + c.InputSourceMeasurements.Single().Measurement));
            var first = configurations[0];
            // The configuration's source FullName carries a prefix that the rule's filter omits.
            Assert.Equal("IONEnterprise/Site.Meter", first.InputSourceMeasurements[0].Source.FullName);
            // The key with output measurements is "ALM-{RuleId}/{source}/{output measurement}".
            Assert.Equal("ALM-" + rule.RuleId + "/Site.Meter/PC Over Voltage Vln a Status", first.Key);
            Assert.Equal(30, first.PickUpDelaySeconds);
            Assert.IsType<SoftwareAlarms.Core.Evaluation.FixedSetPointEvaluator>(first.Evaluator);

            // without output measurements the key is made from the input
            rule.CreateOutputMeasurements = false;
            // The key without output measurements is "ALM-NORT-{RuleId}/{source}/{input
            // measurement}".
            Assert.Equal("ALM-NORT-" + rule.RuleId + "/Site.Meter/Vln a", interpreter.CreateAlarmConfigurations(rule)[0].Key);

            // no sources: no configurations; a broken rule: none; another rule type: not interpreted
            Assert.Empty(interpreter.CreateConfigurations(Rule("", "Over Voltage", "Vln a")));
            // A rule without a setpoint gives an empty list instead of throwing. Apply changes
            // this rule instance itself.
            Assert.Empty(interpreter.CreateConfigurations(rule.Apply(r => r.SetPoint = null)));
            // Null rather than empty marks a rule that the alarm interpreter does not handle at
            // all.
            Assert.Null(interpreter.CreateConfigurations(new ProcessingRule { RuleType = "Aggregation Rule" }));
        }

        [Fact]
        public void Interpreter_FindsConflicts_OnTheSameSourceAndEffect_OfAnotherEnabledRule()
        {
            var interpreter = new AlarmRuleInterpreter();
            var rule = Rule("Site.Meter,Site.Feeder", "Over Voltage", "Vln a");
            var sameEffect = Rule("Site.Feeder", "Over Voltage", "Vln b");
            var otherEffect = Rule("Site.Feeder", "Under Voltage", "Vln a");
            // The result object collects the details of the conflict found.
            var result = new DataProcessingRuleStoreResult();

            // sameEffect uses a different input, Vln b, but shares the source Site.Feeder and the
            // effect Over Voltage, which is enough for a conflict. The details are a display name,
            // the source and the effect; both rules have the display name "Over Voltage rule".
            Assert.True(interpreter.RuleHasConflicts(rule, new ProcessingRule[] { otherEffect, sameEffect }, result));
            Assert.Equal(new[] { "Over Voltage rule", "Site.Feeder", "Over Voltage" }, result.ResultDetails);

            // A different effect on the same source is no conflict.
            Assert.False(interpreter.RuleHasConflicts(rule, new ProcessingRule[] { otherEffect }, new DataProcessingRuleStoreResult()));
            // A disabled rule no longer conflicts.
            sameEffect.IsEnabled = false;
            Assert.False(interpreter.RuleHasConflicts(rule, new ProcessingRule[] { sameEffect }, new DataProcessingRuleStoreResult()));
            // the rule itself, saved again, is no conflict
            Assert.False(interpreter.RuleHasConflicts(rule, new ProcessingRule[] { rule }, new DataProcessingRuleStoreResult()));

            // the store refuses a conflicting rule
            var store = new AlarmRuleStore();
            // The constructor emptied the store, so the first save succeeds.
            Assert.True(store.SaveAlarmRule(rule).Success);
            // It overlaps on Site.Meter and Over Voltage with the rule just saved, so the store
            // answers Conflict without saving.
            var conflict = store.SaveAlarmRule(Rule("Site.Meter", "Over Voltage", "Vln c"));
            Assert.Equal(DataProcessingRuleStoreResultCode.Conflict, conflict.ResultCode);
            Assert.False(conflict.Success);
        }

        [Fact]
        public void Interpreter_SaysAnUpdateIsSafe_OnlyWhenTheConfigurationStaysCompatible()
        {
            var interpreter = new AlarmRuleInterpreter();
            var original = Rule("Site.Meter", "Over Voltage", "Vln a");
            original.SetPoint.RelativeCompareToMatchedDimensions = new[] { "Hour of Day", "Day of Week" };
            // Each changed rule is a JSON round-trip copy, so a change never reaches original.
            AlarmRule Changed(Action<AlarmRule> change) => AlarmRule.DeserializeAlarmRule(original.SerializeAlarmRule()).Apply(change);

            // A new threshold keeps the configuration compatible.
            Assert.True(interpreter.IsRuleSafeForUpdate(original, Changed(r => r.SetPoint.PickUpThreshhold = 260)));
            // The same dimensions in another order still count as compatible, so order is not
            // compared.
            Assert.True(interpreter.IsRuleSafeForUpdate(original, Changed(r => r.SetPoint.RelativeCompareToMatchedDimensions = new[] { "Day of Week", "Hour of Day" })));
            // Changing the mode, a dimension, the dimension list, the schedule or the rule id each
            // makes the update unsafe.
            Assert.False(interpreter.IsRuleSafeForUpdate(original, Changed(r => r.SetPoint.Mode = SetPointMode.DigitalSetPoint)));
            Assert.False(interpreter.IsRuleSafeForUpdate(original, Changed(r => r.SetPoint.RelativeCompareToMatchedDimensions = new[] { "Minute", "Day of Week" })));
            Assert.False(interpreter.IsRuleSafeForUpdate(original, Changed(r => r.SetPoint.RelativeCompareToMatchedDimensions = null)));
            Assert.False(interpreter.IsRuleSafeForUpdate(original, Changed(r => r.ScheduleId = "Working hours")));
            Assert.False(interpreter.IsRuleSafeForUpdate(original, Changed(r => r.RuleId = "another")));
        }

        [Fact]
        public void Interpreter_MigratesRulesOfVersions2And301_To303()
        {
            var interpreter = new AlarmRuleInterpreter();
            // A version 2.0 rule with prefixed sources, no output measurement, realtime input and
            // output creation off.
            var v2 = Rule("IONEnterprise/Site.Meter,IONEnterprise/Site.Feeder", "Over Voltage", "Vln a");
            v2.Version = 2.0;
            v2.CreateOutputMeasurements = false;
            v2.UpdateDataInputMode = DataInputMode.Realtime;
            v2.Measurements.MeasurementPairs[0].OutputMeasurement = null;

            // CheckVersion returns the migrated rule.
            var migrated = (AlarmRule)interpreter.CheckVersion(v2);

            Assert.True(migrated.IsVersion(3.03));
            // The missing output is filled in with the "PC {effect} {input} Status" pattern.
            Assert.Equal("PC Over Voltage Vln a Status", migrated.Measurements.MeasurementPairs[0].OutputMeasurement);
            // The migration drops the prefix from each source.
            Assert.Equal("Site.Meter,Site.Feeder", migrated.Sources.SourceFilter);
            // It also resets the input mode to Unspecified and turns output creation on.
            Assert.Equal(DataInputMode.Unspecified, migrated.UpdateDataInputMode);
            Assert.True(migrated.CreateOutputMeasurements);

            // 3.01 only takes the last step: its measurements and input mode stay
            var v301 = Rule("Site.Meter", "Over Voltage", "Vln a");
            v301.Version = 3.01;
            v301.CreateOutputMeasurements = false;
            v301.UpdateDataInputMode = DataInputMode.UpdateInterval;
            v301.UpdateDataRollupInterval = DataInputRollupInterval.Hour;
            v301.Measurements.MeasurementPairs[0].OutputMeasurement = "Own Output";
            // Migrating from 3.01 keeps the custom output and the UpdateInterval mode. It resets
            // the rollup interval to Unknown and turns output creation on.
            migrated = (AlarmRule)interpreter.CheckVersion(v301);
            Assert.Equal("Own Output", migrated.Measurements.MeasurementPairs[0].OutputMeasurement);
            Assert.Equal(DataInputMode.UpdateInterval, migrated.UpdateDataInputMode);
            Assert.Equal(DataInputRollupInterval.Unknown, migrated.UpdateDataRollupInterval);
            Assert.True(migrated.CreateOutputMeasurements && migrated.IsVersion(3.03));

            // A rule that is already current needs no migration, so CheckVersion returns null.
            Assert.Null(interpreter.CheckVersion(migrated));
        }

        [Fact]
        public void TemplateFactory_GivesItsTwentyFourTemplates_WithTheirResourceTexts()
        {
            // Templates are asked for the neutral "en" culture.
            var templates = AlarmRuleTemplateFactory.Instance.GetAlarmRuleTemplates(CultureInfo.GetCultureInfo("en"));

            // There are 24 templates with 24 distinct ids. The test expects each name, description
            // and group text to start with its SAC_ prefix.
            Assert.Equal(24, templates.Count);
            Assert.Equal(24, templates.Select(t => t.Id).Distinct().Count());
            Assert.All(templates, t => Assert.StartsWith("SAC_FilterName_", t.Name));
            Assert.All(templates, t => Assert.StartsWith("SAC_FilterDescription_", t.Description));
            Assert.All(templates, t => Assert.StartsWith("SAC_Grouping_", t.GroupDisplayName));

            var first = templates[0];
            // Looking a template up by id returns the very instance from the list.
            Assert.Same(first, AlarmRuleTemplateFactory.Instance.GetAlarmRuleTemplate(first.Id, CultureInfo.GetCultureInfo("en")));
            // a rule of no template (a custom measurement type) has none
            Assert.Null(AlarmRuleTemplateFactory.Instance.GetAlarmRuleTemplate("No Such Template"));
            // A null id gives null instead of throwing.
            Assert.Null(AlarmRuleTemplateFactory.Instance.GetAlarmRuleTemplate(null));
        }

        [Fact]
        public void AlarmRule_JsonKeepsTheModel_AndAPlainRuleConvertsBack()
        {
            var rule = Rule("Site.Meter", "Over Voltage", "Vln a");
            // These fields are set away from their defaults so that the round trip shows they
            // survive.
            rule.SetPoint.RelativeComparisonMethod = Framework.Common.Calculation.AggregationType.Average;
            rule.SetPoint.RelativeComparisonRangeInterval = RelativeComparisonInterval.Months;
            rule.SetPoint.RelativeCompareToMatchedDimensions = new[] { "Hour of Day" };
            rule.Measurements.MeasurementType = "Custom";

            var json = rule.SerializeAlarmRule();
            var read = AlarmRule.DeserializeAlarmRule(json);
            // The second copy is first read as a plain ProcessingRule and then converted, so
            // alarm-specific fields must survive the base type.
            var converted = ProcessingRule.Convert<AlarmRule>(ProcessingRule.Deserialize<ProcessingRule>(json));

            foreach (var copy in new[] { read, converted })
            {
                Assert.Equal(AlarmRule.AlarmRuleType, copy.RuleType);
                Assert.Equal("Site.Meter", copy.Sources.SourceFilter);
                Assert.Equal("PC Over Voltage Vln a Status", copy.Measurements.GetResultMeasurements().Single());
                Assert.Equal("Custom", copy.Measurements.MeasurementType);
                Assert.Equal(RelativeComparisonInterval.Months, copy.SetPoint.RelativeComparisonRangeInterval);
                Assert.Equal(new[] { "Hour of Day" }, copy.SetPoint.RelativeCompareToMatchedDimensions);
                // Both copies must stay configuration-compatible with the rule they came from.
                Assert.True(copy.IsRuleConfigurationCompatible(rule));
            }
        }
    }

    internal static class RuleExtensions
    {
        /// <summary>
        /// Runs change on the instance itself and returns it, so nothing is copied. For example,
        /// older.Apply(r =&gt; r.Version = 3.01) changes older as well.
        /// </summary>
        public static T Apply<T>(this T rule, Action<T> change)
        {
            change(rule);
            return rule;
        }
    }
}
