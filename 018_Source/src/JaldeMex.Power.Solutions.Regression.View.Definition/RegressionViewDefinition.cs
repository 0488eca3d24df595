/*
 * Names the Regression view and its thirteen arguments. Every argument name begins with "@", and
 * GetArgumentNames returns all thirteen.
 */
namespace JaldeMex.Power.Solutions.Regression.View.Definition
{
    /// <summary>The Regression view: its name and the arguments it reads.</summary>
    public static class RegressionViewDefinition
    {
        public const string ViewName = "ReportView_Regression";

        public const string XDeviceIdArgument = "@XDeviceID";
        public const string XMeasurementIdArgument = "@XMeasurementID";
        public const string YDeviceIdArgument = "@YDeviceID";
        public const string YMeasurementIdArgument = "@YMeasurementID";
        public const string DateRangeArgument = "@DateRange";
        public const string XAxisCalculationMethodArgument = "@XAxisCalculationMethod";
        public const string DegreeDaysPivotPointArgument = "@DegreeDaysPivotPoint";
        public const string YAxisCalculationMethodArgument = "@YAxisCalculationMethod";
        public const string AggregationMethodArgument = "@AggregationMethod";
        public const string RegressionTypeArgument = "@RegressionType";
        /// <summary>
        /// The value ends in lower-case "percent", unlike the constant's own name; lookups must use
        /// this exact text.
        /// </summary>
        public const string ExcludeDaysWithLessThan80PercentArgument = "@ExcludeDaysWithLessThan80percent";
        public const string ExcludeDaysWithStopLesserThanStartArgument = "@ExcludeDaysWithStopLesserThanStart";
        public const string ExcludeIncompleteWeeksArgument = "@ExcludeIncompleteWeeks";

        /// <summary>
        /// Builds a new array on each call, in a fixed order: X device and measurement, Y device
        /// and measurement, date range, then the axis, aggregation, regression type and exclusion
        /// settings.
        /// </summary>
        public static string[] GetArgumentNames()
        {
            return new[]
            {
                XDeviceIdArgument, XMeasurementIdArgument, YDeviceIdArgument, YMeasurementIdArgument, DateRangeArgument,
                XAxisCalculationMethodArgument, DegreeDaysPivotPointArgument, YAxisCalculationMethodArgument, AggregationMethodArgument,
                RegressionTypeArgument, ExcludeDaysWithLessThan80PercentArgument, ExcludeDaysWithStopLesserThanStartArgument,
                ExcludeIncompleteWeeksArgument
            };
        }
    }
}
