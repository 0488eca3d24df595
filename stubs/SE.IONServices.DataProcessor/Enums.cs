// Stand-in for SE.IONServices.DataProcessor's input-mode, rollup and configuration-removal enums.
namespace SE.IONServices.DataProcessor
{
    /// <summary>How a rule's configurations receive their input data.</summary>
    public enum DataInputMode
    {
        Unspecified = 0,
        Realtime,
        UpdateInterval,
        PreComputedAggregate
    }

    /// <summary>The rollup interval used when input data is aggregated.</summary>
    public enum DataInputRollupInterval
    {
        Unknown = 0,
        Raw,
        Hour,
        Day
    }

    /// <summary>Why the host closes a configuration.</summary>
    public enum ConfigurationRemoveReason
    {
        Unknown = 0,
        RuleChanged,
        RuleDeleted,
        ConfigurationDeleted,
        ServiceStopped,
        ScheduleInactive
    }
}
