namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>The columns of an event states table (EventStatesViewSchema) that the views read by these names.</summary>
    public static class EventStatesViewSchemaBase
    {
        /// <summary>
        /// These aliases always take their values from EventStatesViewSchema, so renaming a column
        /// there renames it here.
        /// </summary>
        public const string TimeStampUtc = EventStatesViewSchema.TimestampUtcColumn;
        public const string FractionOfASecond = EventStatesViewSchema.FractionOfASecondColumn;
        public const string EventStateId = EventStatesViewSchema.EventStateIDColumn;
    }

    /// <summary>The longest continuous load results of a generator run: the generator test summary table.</summary>
    public class LongestContinuousLoadSummaryViewSchema : GeneratorTestSummaryViewSchema
    {
    }
}

namespace JaldeMex.Power.Solutions.EPSS.View.Provider.Common.Resources
{
    /// <summary>
    /// Argument names shared by the views, kept in one place.
    /// </summary>
    public static class ArgumentNames
    {
        /// <summary>
        /// Bound to RunInformationArgument.ArgumentName, so it cannot drift from the argument's own
        /// name.
        /// </summary>
        public const string RunInformation = JaldeMex.Power.Solutions.EPSS.View.Argument.RunInformationArgument.ArgumentName;
    }
}

namespace JaldeMex.Power.Solutions.EPSS.EEMTMWrapper
{
    /// <summary>The EPSS wrapper of the EEM/TM interface is imported by the event views, which call none of it; this marks its namespace.</summary>
    internal static class NamespaceMarker
    {
    }
}
