/*
 * Names the DataAccessName view and its five arguments; ArgumentNames lists all five.
 */
namespace JaldeMex.Reporting.DataAccessNameProviderExtension
{
    /// <summary>The DataAccessName view: its name and the arguments it reads.</summary>
    public static class DataAccessNameDefinition
    {
        public const string ViewName = "ReportView_DataAccessName";

        public const string DateTimeStampArgument = "DateTimeStamp";
        public const string MeasurementNameArgument = "MeasurementName";
        public const string SourceNameArgument = "SourceName";
        public const string LogValueArgument = "LogValue";
        public const string LogTotalsArgument = "LogTotals";

        /// <summary>
        /// A property that builds a new array on each read, so changing a returned array leaves
        /// later reads unchanged.
        /// </summary>
        public static string[] ArgumentNames => new[]
        {
            DateTimeStampArgument, MeasurementNameArgument, SourceNameArgument, LogValueArgument, LogTotalsArgument
        };
    }
}
