// Stand-in for the reporting platform's view definitions (ValreNex.Reporting.View.Definition): the arguments each view reads.
namespace ValreNex.Reporting.View.Definition
{
    public static class ViewDrivenDropDownListViewDefinition
    {
        public static string[] ArgumentNames => new string[0];
    }

    public static class LoadProfileSummaryViewDefinition
    {
        public static string[] GetArgumentNames() => new[] { "MultipleSources", "DateRange", "MeasurementSet" };
    }

    public static class PeriodOverPeriodViewDefinition
    {
        public static string[] GetArgumentNames() => new[] { "MultipleSources", "SingleMeasurement", "PeriodOverPeriod" };
    }

    public static class ShiftEnergyViewDefinition
    {
        public static string[] GetArgumentNames() => new[] { "MultipleSources", "SingleMeasurement", "DateRange", "Rollup", "ShiftList" };
    }
}
