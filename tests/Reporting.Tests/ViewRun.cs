using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using IonDataApi;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Serialization;
using Xunit;

namespace Reporting.Tests
{
    /// <summary>
    /// Parallel runs are disabled because tests in other classes would clear or add rows in the
    /// same store.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class ReportingCollection
    {
        // the data API's store, which answers the product database's procedures, is one per process
        public const string Name = "Reporting";
    }

    /// <summary>A view's answer: its table and the messages it posted while it worked.</summary>
    public sealed class ViewResult
    {
        public DataTable Table { get; set; }

        public List<ViewMessageHandlerArgs> Messages { get; } = new List<ViewMessageHandlerArgs>();

        public string[] MessageIds => Messages.Select(m => m.MessageId).ToArray();

        /// <summary>The rows, each as its values of the columns separated by spaces; rows separated by '|'.</summary>
        public string Rows(params string[] columns) => string.Join("|", Table.Rows.Cast<DataRow>()
            .Where(r => r.RowState != DataRowState.Deleted)
            .Select(r => string.Join(" ", columns.Select(c => View.Text(r[c])))));
    }

    /// <summary>Runs a view provider as the report engine does, over data put in the store as the product database holds it.</summary>
    internal static class View
    {
        public const string Eastern = "Eastern Standard Time";

        private static readonly IStringSerializer Serializer = ViewSerializerFactory.GetStringSerializer();

        /// <summary>
        /// The view's data for the arguments, each serialized as the platform sends it (a text argument as its text), with
        /// the messages the view posted.
        /// </summary>
        public static ViewResult Run(IViewProvider view, params (string Name, object Value)[] arguments)
        {
            var envelopes = new ArgumentEnvelopeCollection();
            foreach (var argument in arguments)
            {
                // A string goes as its text, and anything else is serialized. A null value throws
                // on GetType, so every argument needs one.
                envelopes.Add(new ArgumentEnvelope(argument.Name, argument.Value as string ?? Serializer.Serialize(argument.Value), argument.Value.GetType().Name));
            }
            var result = new ViewResult();
            // The handler is attached before GetData so that messages posted during the run are
            // kept.
            view.Message += (sender, message) => result.Messages.Add(message);
            result.Table = view.GetData(envelopes);
            return result;
        }

        /// <summary>A row of a table or procedure: column names and values in turn (a name starting with '@' is a parameter the row answers to).</summary>
        public static void Row(string table, params object[] columnsAndValues)
        {
            var row = new Dictionary<string, object>();
            // Names and values must alternate and the count must be even, or the last index
            // throws. A repeated name keeps its last value.
            for (int i = 0; i < columnsAndValues.Length; i += 2)
            {
                row[(string)columnsAndValues[i]] = columnsAndValues[i + 1];
            }
            DataStore.Rows(table).Add(row);
        }

        public static void Source(int id, string name) => Row("Sources", "ID", id, "Name", name);

        /// <summary>
        /// Short and long unit names are both the given unit.
        /// </summary>
        public static void Measurement(int id, string name, string unit, bool cumulative = false, string engineeringName = null) =>
            Row("Measurements", "ID", id, "Name", name, "UnitName", unit, "UnitShortName", unit, "Cumulative", cumulative, "EngineeringName", engineeringName);

        /// <summary>
        /// The kind is set to UTC without shifting the clock time, so a time given without a kind
        /// counts as UTC.
        /// </summary>
        public static void Logged(int source, int measurement, DateTime utc, double value) =>
            Row("LoggedData", "SourceID", source, "QuantityID", measurement, "TimestampUTC", DateTime.SpecifyKind(utc, DateTimeKind.Utc), "Value", value);

        public static SourceIdListArgument Sources(params int[] ids)
        {
            var argument = new SourceIdListArgument();
            ids.ToList().ForEach(argument.AddSourceId);
            return argument;
        }

        public static MeasurementIdListArgument Measurements(params int[] ids) => new MeasurementIdListArgument { MeasurementIdList = ids.ToList() };

        /// <summary>A date range in local time of the time zone (Windows id).</summary>
        public static DateRangeArgument Range(DateTime start, DateTime end, string timeZone = Eastern) => new DateRangeArgument
        {
            StartDateTicks = start.Ticks,
            EndDateTicks = end.Ticks,
            SelectedTimeZone = DateRangeArgument.TimeZoneType.Custom,
            CustomTimeZoneName = timeZone
        };

        public static string Text(object value)
        {
            switch (value)
            {
                // null, DBNull and the empty string all print as "_", so a row string cannot tell
                // them apart.
                case null:
                case DBNull _:
                case "":
                    return "_";
                case DateTime time:
                    // Midnight drops its time ("2026-01-12"), and seconds are never shown.
                    return time.ToString(time.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                case double number:
                    // At most three decimals, rounded, with no trailing zeros: 152.3154… prints
                    // "152.315" and 120.0 prints "120".
                    return number.ToString("0.###", CultureInfo.InvariantCulture);
                case float number:
                    return number.ToString("0.###", CultureInfo.InvariantCulture);
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
