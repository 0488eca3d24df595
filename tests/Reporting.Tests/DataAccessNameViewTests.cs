using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Reflection;
using IonDataApi;
using JaldeMex.Reporting.DataAccessNameProviderExtension.Provider;
using ValreNex.Reporting.View.ViewArguments;
using Xunit;
using static Reporting.Tests.View;

namespace Reporting.Tests
{
    /// <summary>
    /// The DataAccessName view (019): writes a data-log value with its own SQL commands to the product database (ION_Data, ION_Network:
    /// the test's settings point them at 127.0.0.1, where no SQL Server answers).
    /// </summary>
    [Collection(ReportingCollection.Name)]
    public sealed class DataAccessNameViewTests
    {
        public DataAccessNameViewTests()
        {
            DataStore.Clear();
        }

        /// <summary>
        /// The parsed arguments are read from the provider's non-public instance fields, so
        /// renaming those fields breaks this test.
        /// </summary>
        private static object Field(object provider, string name) =>
            provider.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(provider);

        [Fact]
        public void DataAccessName_ReadsTheValueToLog_WritesNothingUnlessAskedTo_ThenCreatesTheSourceInIonDataFirst()
        {
            var provider = new DataAccessNameViewProvider();
            (string, object)[] Arguments(bool logTotals) => new (string, object)[]
            {
                ("DateTimeStamp", Range(new DateTime(2026, 1, 12), new DateTime(2026, 1, 13))), ("SourceName", "Custom.Meter"),
                ("MeasurementName", "Daily Total"), ("LogValue", "42.5"), ("LogTotals", logTotals.ToString())
            };

            var result = Run(provider, Arguments(false));

            // The logged time stamp is the end of the date range, in UTC.
            Assert.Equal("Custom.Meter Daily Total 42.5 2026-01-13 05:00", string.Join(" ", Field(provider, "m_SourceName"), Field(provider, "m_MeasurementName"),
                Text(Field(provider, "m_LogValue")), Text(((DateRangeArgument)Field(provider, "m_DateRange")).EndDateUtc)));
            // With LogTotals False, nothing is written, and the table has only its Timestamp
            // column.
            Assert.Equal(0, result.Table.Rows.Count);
            Assert.Equal("Timestamp", result.Table.Columns[0].ColumnName);

            // asked to log: the first statement creates the time zone in ION_Data (InsertTimeZone), over a connection refused here
            var clock = Stopwatch.StartNew();
            // Nothing answers at 127.0.0.1. The elapsed check requires the refusal to come
            // quickly, not after a long timeout.
            var refused = Assert.ThrowsAny<SqlException>(() => Run(provider, Arguments(true)));
            // The stack trace shows that the time zone lookup is the first database step.
            Assert.Contains("GetIonDataTimeZoneId", refused.StackTrace);
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(15), clock.Elapsed.ToString());

            // a time stamp given as text, not as a date range, is logged as it is: the source is still created first
            refused = Assert.ThrowsAny<SqlException>(() => Run(provider, ("DateTimeStamp", "2026-01-13 05:00:00"), ("LogTotals", "True")));
            Assert.Contains("GetIonDataTimeZoneId", refused.StackTrace);
        }
    }
}
