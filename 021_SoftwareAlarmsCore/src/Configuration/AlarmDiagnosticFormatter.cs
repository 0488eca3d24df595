/*
 * Supplies the alarm processor's part of a diagnostic table: GetColumns returns the header names
 * and GetValues returns one row of text for a single alarm state. Both put their own 18 entries
 * first and then append the base formatter's entries, so the two lists line up by position and
 * must be changed together.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SE.IONServices.DataProcessor;
using SE.IONServices.DataProcessor.Data;
using System.Globalization;

namespace SoftwareAlarms.Core.Configuration
{
    public class AlarmDiagnosticFormatter : DiagnosticFormatter
    {
        public override string DisplayName
        {
            get { return "Alarm Processor"; }
        }

        public override IList<string> GetColumns()
        {
            var columns = new List<string>();

            columns.AddRange(new string[] {
                    "Dormant",
                    "Rule Name", 
                    "Alarm Name", 
                    "Alarm Status",
                    "Setpoint Status",
                    "Input Source",
                    "Input Measurement",
                    "Input Value",
                    "Input Status",
                    "Input Timestamp",
                    "Result Source",
                    "Result Measurement",
                    "Result Value",
                    "Result Timestamp",
                    "Update Interval (s)",
                    "Last Interval (s)",
                    "Average Interval (s)",
                    "Key"
                });

            var baseColumns = base.GetColumns();

            columns.AddRange(baseColumns);

            return columns;
        }

        public override IList<string> GetValues(DataState dataState)
        {
            var values = new List<string>();

            var alarmDataState = dataState as AlarmDataState;
            // A null state, or a state of any other type, raises ArgumentNullException instead of
            // producing a row.
            if (alarmDataState == null)
                throw new System.ArgumentNullException("AlarmDataState");

            // Dormant reads "Yes" when the configuration is not active; Alarm Status shows the
            // configured active or inactive label (ON/OFF by default), while Setpoint Status shows
            // the raw status name such as DropoutDelay. The input columns join the cached readings
            // with commas and are empty when none is cached. The result timestamp is shown in
            // local time. Interval columns use N3 with the invariant culture, so 900 becomes
            // "900.000" and 1234.5 becomes "1,234.500".
            values.AddRange(new string[] {
                    alarmDataState.AlarmConfiguration.IsConfigurationActive ? "No" : "Yes",
                    alarmDataState.AlarmConfiguration.RuleDisplayName, 
                    alarmDataState.AlarmConfiguration.AlarmEffectLabel, 
                    alarmDataState.IsActive ? 
                        alarmDataState.AlarmConfiguration.AlarmActiveConditionLabel : 
                        alarmDataState.AlarmConfiguration.AlarmInactiveConditionLabel,
                    alarmDataState.CurrentStatus.ToString(),
                    dataState.DisplayNames.InputSource,
                    dataState.DisplayNames.InputMeasurement,
                    string.Join(",", alarmDataState.InputValues.Select(s => s.Value.ValueText())),
                    string.Join(",", alarmDataState.InputValues.Select(s => s.Value.StatusText())),
                    string.Join(",", alarmDataState.InputValues.Select(s => s.Value.TimestampTextLocal())),
                    dataState.DisplayNames.ResultSource,
                    dataState.DisplayNames.ResultMeasurement,
                    dataState.ValueText(),
                    dataState.ResultTimestampUtc.ToLocalTime().TimestampText(),
                    dataState.UpdateInterval.ToString("N3",CultureInfo.InvariantCulture),
                    dataState.LastActualUpdateInterval.TotalSeconds.ToString("N3", CultureInfo.InvariantCulture),
                    dataState.AverageUpdateIntervalSeconds.ToString("N3", CultureInfo.InvariantCulture),
                    dataState.Key
                });

            var baseValues = base.GetValues(dataState);

            values.AddRange(baseValues);

            return values;
        }
    }
}
