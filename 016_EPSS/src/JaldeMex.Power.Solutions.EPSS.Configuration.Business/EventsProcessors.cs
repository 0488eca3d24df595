// The EPSS event rules. A generator's or transfer switch's status logical measurements are two-state signals (active when
// the recorded value equals the measurement's ActiveValue). The dual event states (one row per recorded status value) become
// interim event states: one row per change of a signal, with the state of every signal of the source ("Active"/"Inactive",
// empty while unknown) and their bit sum (InterimEventState). The changes at one time of a source then become events:
// - generator (Starting 1, Running 2, Stopped 4): it runs while Starting or Running is active and Stopped is not; Start when
//   it begins to run, Stop when it ends; EpsAvailable when its EPS Available signal becomes active;
// - transfer switch (Test 1, Emergency 2, Normal 4; Test is the utility power outage signal when a run is judged as an
//   outage): Test and Emergency becoming active at once is TestingAlternateSource, else Test becoming active is
//   PreferredSourceDroppedOut and Emergency becoming active AlternateSourceConnected; Emergency becoming inactive is
//   AlternateSourceDroppedOut; Normal becoming active is PreferredSourceConnected.
// A signal's first known state counts as a change when it is active. Recorded times that go backwards are reported.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace JaldeMex.Power.Solutions.EPSS.Configuration.Business
{
    public abstract class EventsProcessorBase
    {
        private const string Active = "Active";
        private const string Inactive = "Inactive";

        /// <summary>The interim state columns, in the order of their bits.</summary>
        protected abstract string[] StateColumns { get; }

        /// <summary>The interim state column a status type sets; null for none.</summary>
        protected abstract string StateColumn(LogicalMeasurementTypes type, bool isTestMode);

        /// <summary>The events of a change of the states at one time.</summary>
        protected abstract IEnumerable<EventStates> Transitions(Func<string, bool> before, Func<string, bool> after);

        protected void ProcessInterim(DataTable rawEvents, DataTable interimEvents, bool isTestMode, List<string> messages)
        {
            foreach (var source in rawEvents.Rows.Cast<DataRow>().GroupBy(r => r["LogicalSourceId"]))
            {
                foreach (var signal in source.GroupBy(r => r["LogicalMeasurementTypeId"]))
                {
                    // Times are checked in table order, before sorting. Only the first backward
                    // step of a signal is reported, for example 10:00, 10:05, 10:02 reports "after
                    // 10:05".
                    var times = signal.Select(Time).ToList();
                    int back = times.Zip(times.Skip(1), (a, b) => b < a).ToList().IndexOf(true);
                    if (back >= 0) messages.Add(string.Format(CultureInfo.InvariantCulture, "The recorded times of {0} go backwards after {1:u}.", signal.First()["LogicalSourceName"], times[back]));
                }
                // States start unknown (null). The first known value of a signal, active or not,
                // therefore differs and writes a row.
                var states = StateColumns.ToDictionary(c => c, c => (bool?)null);
                // OrderBy is stable, so rows at equal times keep their table order.
                foreach (var row in source.OrderBy(Time))
                {
                    string column = StateColumn((LogicalMeasurementTypes)Convert.ToInt32(row["LogicalMeasurementTypeId"]), isTestMode);
                    bool active = IsActive(row);
                    // Rows of types without a column, and repeats of the current state, add no
                    // row.
                    if (column == null || states[column] == active) continue;
                    states[column] = active;
                    var interim = Copy(row, interimEvents);
                    // Bits follow StateColumns order, and unknown counts 0. For example, Test and
                    // Emergency active with Normal inactive gives 1 + 2 = 3.
                    int sum = 0, bit = 1;
                    foreach (var state in states)
                    {
                        interim[state.Key] = state.Value == null ? (object)DBNull.Value : state.Value.Value ? Active : Inactive;
                        sum += state.Value == true ? bit : 0;
                        bit *= 2;
                    }
                    interim["InterimEventState"] = sum;
                    interimEvents.Rows.Add(interim);
                }
            }
        }

        protected void ProcessFinal(DataTable interimEvents, DataTable events, bool isTestMode)
        {
            foreach (var source in interimEvents.Rows.Cast<DataRow>().GroupBy(r => r["LogicalSourceId"]))
            {
                DataRow before = null;
                // Only the last row at each time is used, since it holds the states after all
                // changes at that time.
                foreach (var atOneTime in source.OrderBy(Time).GroupBy(Time))
                {
                    DataRow after = atOneTime.Last();
                    // With no earlier time, or an unknown state, the signal counts as inactive.
                    // Signals active at the first time therefore count as becoming active.
                    foreach (var state in Transitions(c => before != null && !before.IsNull(c) && (string)before[c] == Active, c => !after.IsNull(c) && (string)after[c] == Active))
                    {
                        AddEvent(events, after, state, isTestMode);
                    }
                    before = after;
                }
            }
        }

        protected static void AddEvent(DataTable events, DataRow from, EventStates state, bool isTestMode)
        {
            var row = Copy(from, events);
            row["EventStateId"] = (int)state;
            // The label depends on isTestMode.
            row["EventState"] = EventStateHelpers.GetEventStateLabel((int)state, isTestMode);
            events.Rows.Add(row);
        }

        /// <summary>Whether a recorded status value is the measurement's active value (compared as numbers when both are).</summary>
        protected static bool IsActive(DataRow row)
        {
            // A numeric ActiveValue with a non-null Value compares as numbers, so "1" matches 1.0.
            // A non-numeric Value then throws. Otherwise the values are compared as invariant
            // text.
            string active = Convert.ToString(row["ActiveValue"], CultureInfo.InvariantCulture);
            return double.TryParse(active, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) && !row.IsNull("Value")
                ? Convert.ToDouble(row["Value"], CultureInfo.InvariantCulture) == number
                : Convert.ToString(row["Value"], CultureInfo.InvariantCulture) == active;
        }

        /// <summary>The row's time: TimeStampUtc and its fraction of a second.</summary>
        protected static DateTime Time(DataRow row) =>
            ((DateTime)row["TimeStampUtc"]).AddTicks((long)((row.IsNull("FractionOfASecond") ? 0 : Convert.ToDouble(row["FractionOfASecond"])) * TimeSpan.TicksPerSecond));

        /// <summary>A new row of the table with the values of the columns it shares with the given row.</summary>
        private static DataRow Copy(DataRow from, DataTable table)
        {
            var row = table.NewRow();
            foreach (DataColumn column in table.Columns)
            {
                // Columns are matched by name. Columns the source row lacks keep the new row's
                // defaults.
                if (from.Table.Columns.Contains(column.ColumnName)) row[column] = from[column.ColumnName];
            }
            return row;
        }
    }

    public class GeneratorEventsProcessor : EventsProcessorBase
    {
        protected override string[] StateColumns => new[] { "Starting", "Running", "Stopped" };

        protected override string StateColumn(LogicalMeasurementTypes type, bool isTestMode) =>
            type == LogicalMeasurementTypes.Starting || type == LogicalMeasurementTypes.Running || type == LogicalMeasurementTypes.Stopped ? type.ToString() : null;

        protected override IEnumerable<EventStates> Transitions(Func<string, bool> before, Func<string, bool> after)
        {
            // Stopped overrides the other two, so Starting plus Stopped active is not running.
            bool wasRunning = (before("Starting") || before("Running")) && !before("Stopped");
            bool isRunning = (after("Starting") || after("Running")) && !after("Stopped");
            // This yields at most one event per time.
            if (isRunning != wasRunning) yield return isRunning ? EventStates.Start : EventStates.Stop;
        }

        /// <summary>
        /// Generator processing always uses the test-mode labels and columns.
        /// </summary>
        public void ProcessInterimEvents(DataTable rawEvents, DataTable interimEvents, ReportBusinessLogic businessLogic, List<string> messages) =>
            ProcessInterim(rawEvents, interimEvents, true, messages);

        public void ProcessEvents(DataTable interimEvents, DataTable events, ReportBusinessLogic businessLogic, List<string> warnings) =>
            ProcessFinal(interimEvents, events, true);

        /// <summary>Adds an EpsAvailable event where the EPS Available signal of a generator that has one becomes active.</summary>
        public void AddEpsAvailableEvents(ReportBusinessLogic businessLogic, DataTable events, DataTable dualEvents, List<string> warnings)
        {
            foreach (var source in dualEvents.Rows.Cast<DataRow>().GroupBy(r => Convert.ToInt32(r["LogicalSourceId"])))
            {
                // Generators that are not configured, or have no enabled EPS Available
                // measurement, are skipped.
                if (businessLogic.GetGenerator(source.Key)?.SupportsEpsAvailable(businessLogic) != true) continue;
                var signal = source.Where(r => Convert.ToInt32(r["LogicalMeasurementTypeId"]) == (int)LogicalMeasurementTypes.EpsAvailable).OrderBy(Time).ToList();
                if (signal.Count == 0) warnings.Add(string.Format("No EPS available status was recorded for generator {0}.", source.First()["LogicalSourceName"]));
                // Starting at false makes an active first row an event.
                bool wasActive = false;
                foreach (var row in signal)
                {
                    if (IsActive(row) && !wasActive) AddEvent(events, row, EventStates.EpsAvailable, true);
                    wasActive = IsActive(row);
                }
            }
        }
    }

    public class TransferSwitchEventsProcessor : EventsProcessorBase
    {
        protected override string[] StateColumns => new[] { "Test", "Emergency", "Normal" };

        protected override string StateColumn(LogicalMeasurementTypes type, bool isTestMode)
        {
            // Only one of Test and UtilityPowerOutage feeds the Test column. The other is ignored.
            if (type == (isTestMode ? LogicalMeasurementTypes.Test : LogicalMeasurementTypes.UtilityPowerOutage)) return "Test";
            return type == LogicalMeasurementTypes.Emergency || type == LogicalMeasurementTypes.Normal ? type.ToString() : null;
        }

        protected override IEnumerable<EventStates> Transitions(Func<string, bool> before, Func<string, bool> after)
        {
            bool testBegins = after("Test") && !before("Test"), emergencyBegins = after("Emergency") && !before("Emergency");
            // Test and Emergency beginning together give one TestingAlternateSource instead of two
            // events.
            if (testBegins && emergencyBegins) yield return EventStates.TestingAlternateSource;
            else if (testBegins) yield return EventStates.PreferredSourceDroppedOut;
            else if (emergencyBegins) yield return EventStates.AlternateSourceConnected;
            // These checks are independent. Emergency ending with Normal beginning yields
            // AlternateSourceDroppedOut, then PreferredSourceConnected.
            if (before("Emergency") && !after("Emergency")) yield return EventStates.AlternateSourceDroppedOut;
            if (after("Normal") && !before("Normal")) yield return EventStates.PreferredSourceConnected;
        }

        public void ProcessInterimEvents(DataTable rawEvents, DataTable interimEvents, ReportBusinessLogic businessLogic, bool isTestMode, List<string> messages) =>
            ProcessInterim(rawEvents, interimEvents, isTestMode, messages);

        public void ProcessEvents(DataTable interimEvents, DataTable events, ReportBusinessLogic businessLogic, bool isTestMode, List<string> warnings) =>
            ProcessFinal(interimEvents, events, isTestMode);
    }
}
