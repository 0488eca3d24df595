// Stand-in for SE.IONServices.DataProcessor.Interfaces: the contracts between the IONDataProcessor host and its processors.
using System;
using System.Collections.Generic;
using SE.IONServices.DataProcessor.Data;
using SE.IONServices.DataProcessor.EventLog;
using ValreNex.IONServices;

namespace SE.IONServices.DataProcessor.Interfaces
{
    /// <summary>A unit of processing the host creates from a rule (one per input, e.g. source and measurement).</summary>
    public interface IProcessingConfiguration
    {
        string RuleId { get; }

        string Key { get; }

        /// <summary>The rule this configuration was made from (set by the host).</summary>
        ProcessingRule Rule { get; set; }

        string ScheduleId { get; }

        IList<SourceMeasurement> InputSourceMeasurements { get; }

        SourceMeasurement ResultSourceMeasurement { get; }

        /// <summary>The configuration's single run-time state, created on first use.</summary>
        DataState GetDataState();
    }

    public interface IRuleStore
    {
        IList<ProcessingRule> GetRules();

        ProcessingRule GetRule(string ruleId);

        DataProcessingRuleStoreResult SaveRule(ProcessingRule rule, IRuleInterpreter interpreter);

        DataProcessingRuleStoreResult RemoveRule(string ruleId);
    }

    public interface IRuleInterpreter
    {
        bool IsSupported(string ruleType);

        void UpdateRulesIfNeeded(IRuleStore ruleStore, List<ProcessingRule> rules);

        bool RuleHasConflicts(ProcessingRule rule, IList<ProcessingRule> existingRules, DataProcessingRuleStoreResult result);

        IList<IProcessingConfiguration> CreateConfigurations(ProcessingRule rule);

        bool IsRuleSafeForUpdate(ProcessingRule originalRule, ProcessingRule updatedRule);

        /// <summary>Returns the rule brought up to the current version, or null when it already is.</summary>
        ProcessingRule CheckVersion(ProcessingRule rule);
    }

    public interface IDiagnosticFormatter
    {
        string DisplayName { get; }

        IList<string> GetColumns();

        IList<string> GetValues(DataState dataState);
    }

    /// <summary>
    /// A processor the host runs. The host calls SetEventLogWriter, then BeginInitialization,
    /// InitializeForConfiguration for each configuration, EndInitialization, ActivateConfiguration for each;
    /// then for each reading DataState.NewData(reading) and ProcessData; CloseConfiguration when one goes away; Stop.
    /// </summary>
    public interface IDataProcessor : IDisposable
    {
        string Identifier { get; }

        bool IsBusy { get; }

        IRuleInterpreter Interpreter { get; }

        IDiagnosticFormatter DiagnosticFormatter { get; }

        void Start();

        void Stop();

        bool IsReadyForWork();

        void SetEventLogWriter(IEventLogWriter eventLogWriter);

        bool IsSupported(DataState data);

        void BeginInitialization();

        void InitializeForConfiguration(IProcessingConfiguration configuration);

        void EndInitialization();

        void ActivateConfiguration(IProcessingConfiguration configuration);

        void ProcessData(DataState data, Reading newReading);

        void CloseConfiguration(IProcessingConfiguration configuration, ConfigurationRemoveReason reason);
    }
}
