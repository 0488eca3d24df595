// The EPSS view definitions: the names of the arguments each view reads (and, where its callers name them, the view's name
// and argument names as constants).
namespace JaldeMex.Power.Solutions.EPSS.View.Definition
{
    public static class ATSDetailViewDefinition
    {
        /// <summary>
        /// "RunInformation" and "ATSSummaryArgument" are written out here with the same text as
        /// RunInformationArgument.ArgumentName and ATSSummaryArgument.ArgumentName. A change to
        /// either constant has to be made here too, and in the other definitions that list them,
        /// for the names to stay equal.
        /// </summary>
        public static string[] GetArgumentNames() => new[] { "RunInformation", "ATSSummaryArgument" };
    }

    public static class ActivitySummaryViewDefinition
    {
        public static string[] GetArgumentNames() => new[] { "RunStartDate", "RunEndDate" };
    }

    public static class BatteryWaveformViewDefinition
    {
        /// <summary>
        /// The one argument carries a GeneratorStartArgument: the group, and either the latest
        /// NumberOfStarts or the selected start and reference waveforms.
        /// </summary>
        public static string[] GetArgumentNames() => new[] { "GeneratorStartArgument" };
    }

    public static class BatteryWaveformComparisonViewDefinition
    {
        /// <summary>
        /// Reads the same single argument as BatteryWaveformViewDefinition.
        /// </summary>
        public static string[] GetArgumentNames() => new[] { "GeneratorStartArgument" };
    }

    public static class GeneratorChartSummaryViewDefinition
    {
        /// <summary>
        /// Returns GeneratorTestSummaryViewDefinition's list, so this view and the next three read
        /// the same four names, and an edit there changes all of them. Each call builds a fresh
        /// array, so a caller that changes its copy does not affect the other views.
        /// </summary>
        public static string[] GetArgumentNames() => GeneratorTestSummaryViewDefinition.GetArgumentNames();
    }

    public static class GeneratorDataDetailsViewDefinition
    {
        public static string[] GetArgumentNames() => GeneratorTestSummaryViewDefinition.GetArgumentNames();
    }

    public static class GeneratorDataSummaryRollupViewDefinition
    {
        public static string[] GetArgumentNames() => GeneratorTestSummaryViewDefinition.GetArgumentNames();
    }

    public static class GeneratorEngineDataDetailsViewDefinition
    {
        public static string[] GetArgumentNames() => GeneratorTestSummaryViewDefinition.GetArgumentNames();
    }

    public static class GeneratorDataViewDefinition
    {
        /// <summary>
        /// The first three names equal the values of GeneratorTestSummaryViewDefinition.Arguments,
        /// written out. The fourth is "ReportDateRange" where the test summary reads
        /// "RunInformation".
        /// </summary>
        public static string[] GetArgumentNames() => new[] { "GeneratorID", "GeneratorStart", "GeneratorStop", "ReportDateRange" };
    }

    public static class GeneratorHistoricalDataViewDefinition
    {
        /// <summary>
        /// An empty array rather than null, so callers can loop over it without a check.
        /// </summary>
        public static string[] GetArgumentNames() => new string[0];
    }

    public static class GeneratorRunInformationSummaryViewDefinition
    {
        public static string[] GetArgumentNames() => new[] { "RunInformation", "GeneratorSummary" };
    }

    public static class GeneratorRunSummaryViewDefinition
    {
        public static string[] GetArgumentNames() => new[] { "RunInformation" };
    }

    public static class GeneratorRunTimeViewDefinition
    {
        public static string[] GetArgumentNames() => new[] { "LogicalGroupArgument", "DateRangeArgument" };
    }

    public static class GeneratorStartHistoryViewDefinition
    {
        public static string[] GetArgumentNames() => new[] { "LogicalGroupIdArgument" };
    }

    public static class LoadLogicalSourceViewDefinition
    {
        public static string[] GetArgumentNames() => new[] { "DateRangeArgument", "LogicalGroupArgument", "DailyRollupMode" };
    }

    public static class LogicalGroupConfigurationSummaryViewDefinition
    {
        /// <summary>
        /// Lists "DateRange", while GeneratorRunTime and LoadLogicalSource list "DateRangeArgument"
        /// for their range.
        /// </summary>
        public static string[] GetArgumentNames() => new[] { "LogicalGroupArgument", "DateRange" };
    }

    public static class LogicalGroupSummaryViewDefinition
    {
        public static string[] GetArgumentNames() => new[] { "RunInformation" };
    }

    public static class ReportInfoViewDefinition
    {
        /// <summary>
        /// Reads all four argument classes that have an ArgumentName (run information, event
        /// summary, ATS summary and generator summary), each by that constant's text.
        /// </summary>
        public static string[] GetArgumentNames() => new[] { "RunInformation", "EventSummary", "ATSSummaryArgument", "GeneratorSummary" };
    }

    public static class RunHistoryViewDefinition
    {
        public static string[] GetArgumentNames() => new[] { "LogicalGroupIdArgument", "RefreshRunHistory" };
    }

    public static class RunResultViewDefinition
    {
        public static string[] GetArgumentNames() => new[] { "RunId" };
    }

    public static class SequenceOfEventsViewDefinition
    {
        public static string[] GetArgumentNames() => new[] { "RunInformation", "EventSummary", "ATSSummaryArgument" };
    }

    public static class UpsBatteryWaveformViewDefinition
    {
        /// <summary>
        /// The first name carries a SourceWaveformInfoArgument, which is a GeneratorStartArgument
        /// plus a source id and a time zone id. The three WaveformDrop names follow it.
        /// </summary>
        public static string[] GetArgumentNames() => new[] { "SourceWaveformInfoArgument", "WaveformDropPercentageArgument", "WaveformDropSampleSizeArgument", "WaveformDropRecoveryValueMultiplierArgument" };
    }

    public static class UpsBatteryWaveformComparisonViewDefinition
    {
        /// <summary>
        /// The same four names in the same order as UpsBatteryWaveformViewDefinition, with
        /// ReturnWaveformDropDataOnlyArgument added at the end.
        /// </summary>
        public static string[] GetArgumentNames() => new[] { "SourceWaveformInfoArgument", "WaveformDropPercentageArgument", "WaveformDropSampleSizeArgument", "WaveformDropRecoveryValueMultiplierArgument", "ReturnWaveformDropDataOnlyArgument" };
    }

    /// <summary>The generator views of one generator run: the generator, its start and stop (UTC) and the run information.</summary>
    public static class GeneratorTestSummaryViewDefinition
    {
        /// <summary>
        /// Used by GetArgumentNames below and, through it, by the four view definitions that return
        /// its list.
        /// </summary>
        public static class Arguments
        {
            public const string GeneratorID = "GeneratorID";
            public const string GeneratorStart = "GeneratorStart";
            public const string GeneratorStop = "GeneratorStop";
        }

        /// <summary>
        /// The Arguments constants come first, then "RunInformation", which is the same text as
        /// RunInformationArgument.ArgumentName.
        /// </summary>
        public static string[] GetArgumentNames() => new[] { Arguments.GeneratorID, Arguments.GeneratorStart, Arguments.GeneratorStop, "RunInformation" };
    }

    public static class EPSSGeneratorCapacityViewDefinition
    {
        public const string Name = "ReportView_EPSS_GeneratorCapacity";
        /// <summary>
        /// Its value is "LogicalGroupArgument", the name the other group views list. DateRange
        /// likewise holds "DateRangeArgument".
        /// </summary>
        public const string LogicalGroupId = "LogicalGroupArgument";
        public const string DateRange = "DateRangeArgument";

        /// <summary>The group, the date range and the aggregation period ("Daily", "Weekly" or "Monthly").</summary>
        public static string[] GetArgumentNames() => new[] { LogicalGroupId, DateRange, "AggregationPeriod" };
    }

    public static class WaveformInfoDefinition
    {
        public const string Name = "ReportView_EPSS_WaveformInfo";
        public const string SourceIdArgument = "SourceIdArgument";
        public const string OptionalNumberOfRecentWaveformsArgument = "OptionalNumberOfRecentWaveformsArgument";

        public static string[] GetArgumentNames() => new[] { SourceIdArgument, OptionalNumberOfRecentWaveformsArgument };
    }
}
