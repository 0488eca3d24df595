/*
 * Computes the relative set-point thresholds for one alarm state by asking the DataLog for an
 * aggregate of the same input over an earlier time window. GetRelativeSetpointThresholds drives
 * the steps: ConfigureDataRequest looks up the device and topic, converts the latest input time to
 * the device's time zone, derives the window and adds the value, rollup and filter columns;
 * ExecuteDataRequest reads the first result row; then the multiplier is applied. Private fields
 * carry this state between the steps, so the helpers rely on that order. An exception is logged
 * and leaves the thresholds at their defaults.
 */
using Framework.Common.Calculation;
using Framework.Common.Calculation.Requests;
using Framework.Common.ClientServices;
using Framework.Interfaces.DataSourceBus;
using ValreNex.IONServices;
using ValreNex.SystemLog;
using SE.IONServices.DataProcessor;
using SE.IONServices.DataProcessor.Platform;
using SoftwareAlarms.Core.Configuration;
using System;
using System.Data;
using TimeZoneConverter;

namespace SoftwareAlarms.Core.Data
{
    public sealed class DatalogRelativeSetpointData
    {
        #region Private Member Variables

        private const string Identifier = "DatalogRelativeSetpointData";

        /// <summary>
        /// The alarm state and its first input source measurement, both captured once in the
        /// constructor.
        /// </summary>
        private AlarmDataState dataState;
        private SourceMeasurement smp = null;
        private TimeZoneInfo deviceTimezone = null;
        private Reading latestInputValue;
        /// <summary>
        /// Latest valid input time in the device's zone; both the query window and the dimension
        /// filters are derived from it.
        /// </summary>
        private DateTime latestInputValueLocalTime;
        private DateTime endLocal;
        private DateTime startLocal;

        /// <summary>
        /// Stays null when the device or topic lookup fails, which makes
        /// GetRelativeSetpointThresholds skip the query.
        /// </summary>
        private DataRequest dataRequest = null;

        /// <summary>
        /// Holds the raw aggregate after the query and is then overwritten with the final
        /// threshold; NaN means no usable value.
        /// </summary>
        private double compareResultValue = double.NaN; // relative setpoint
        /// <summary>
        /// Average column read only for the StdevAverageSum method; NaN when that column is missing
        /// or empty.
        /// </summary>
        private double stdevAverageValue = double.NaN;
        #endregion



         #region Public Methods

        public DatalogRelativeSetpointData(AlarmDataState alarmDataState)
        {
            dataState = alarmDataState;
            smp = dataState.InputSourceMeasurement;
        }

        /// <summary>
        /// When a value is found, both outputs get the same threshold: with StdevAverageSum, a
        /// DataValue of 4, a DataValue AVG of 50 and multiplier 2 give 50 + 2 × 4 = 58; with any
        /// other method, an aggregate of 50 and multiplier 1.5 give 75.
        /// </summary>
        public void GetRelativeSetpointThresholds(out double relativeSetpointPickupThreshold, out double relativeSetpointDropoutThreshold)
        {
            // Defaults should never trigger
            relativeSetpointPickupThreshold = double.MaxValue;
            relativeSetpointDropoutThreshold = double.MinValue;

            try
            {
                // Build a DataRequest to query DataLog for setpoint value
                ConfigureDataRequest();

                if (dataRequest != null)
                {
                    // Execute the DataRequest and get resulting value
                    ExecuteDataRequest();

                    // Initialize the compare (setpoint) thresholds
                    if (!double.IsNaN(compareResultValue))
                    {
                        if (dataState.AlarmConfiguration.RelativeComparisonMethod == AggregationType.StdevAverageSum)
                        {
                            if (!double.IsNaN(stdevAverageValue))
                            {
                                // use this as the comparison threshold
                                compareResultValue = stdevAverageValue + dataState.AlarmConfiguration.RelativeComparisonMethodMultiplier * compareResultValue;
                            }
                            else
                            {
                                // With no average available, both outputs below become NaN instead
                                // of keeping their defaults.
                                compareResultValue = double.NaN;
                            }
                        }
                        else
                        {
                            // Multiply aggregated value with multiplier
                            compareResultValue = dataState.AlarmConfiguration.RelativeComparisonMethodMultiplier * compareResultValue;
                        }

                        relativeSetpointPickupThreshold = compareResultValue;
                        relativeSetpointDropoutThreshold = compareResultValue;
                    }
                }
            }
            catch (Exception ex)
            {
                // Defaults were assigned before the try, so a failure anywhere in the query still
                // returns them.
                LogError(ex, "Error processing SW Alarm Datalog Relative Setpoint value. Source: {0}, Quantity: {1}", smp.Source.Name, smp.Measurement);
            }
        }

        #endregion

        private void ExecuteDataRequest()
        {
            // Only the first row is read; a null table or zero rows leave compareResultValue
            // unchanged.
            DataTable dataTable = dataRequest.PerformRequest();

            // Only one row should be returned. Get the value and assign to compareResultValue
            if ((dataTable != null) && (dataTable.Rows.Count > 0))
            {
                DataRow dataRow = dataTable.Rows[0];

                if (dataRow["DataValue"] != DBNull.Value) // Database result contains a value, so attempt to compare by using DataLog Comparison
                {
                    compareResultValue = Convert.ToDouble(dataRow["DataValue"]);

                    if (dataState.AlarmConfiguration.RelativeComparisonMethod == AggregationType.StdevAverageSum)
                    {
                        // make sure the COLUMNNAME is in the resultset
                        string averageColumnName = "DataValue AVG";

                        // The column is checked first because indexing a DataRow by a column name
                        // it does not have throws.
                        if (dataTable.Columns.Contains(averageColumnName) && (dataRow[averageColumnName] != DBNull.Value))
                        {
                            stdevAverageValue = Convert.ToDouble(dataRow[averageColumnName]);
                            // use stdevAverageValue and compareResultValue to calc comparison threshold
                        }
                        else
                        {
                            stdevAverageValue = double.NaN;
                        }
                    }

                }
                else
                {
                    compareResultValue = double.NaN;
                }
            }
        }

        private void ConfigureDataRequest()
        {
            // Get Device information for logging
            DsbDevice device = DeviceTopicCache.Instance.GetDevice(smp.Source.Name);
            
            TopicInformation topic = DeviceTopicCache.Instance.GetTopic(smp.Measurement);

            // A missing device or topic is logged and leaves dataRequest null, so no query runs
            // and the thresholds keep their defaults.
            if ((device == null) || (topic == null))
            {
                LogError(new ArgumentNullException("SourceMeasurement"),
                    "Invalid SourceMeasurement. Source: {0}, Quantity: {1}", smp.Source.Name, smp.Measurement);
                dataRequest = null;
                return;
            }

            // Determine the appropriate time range to perform the DataLog query
            latestInputValue = dataState.InputValue;
            // TZConvert resolves the device's zone id whether it is given as an IANA or a Windows
            // name.
            deviceTimezone = TZConvert.GetTimeZoneInfo(device.TimeZoneId);
            latestInputValueLocalTime = TimeZoneInfo.ConvertTime(latestInputValue.LatestValidValueTimeUtc(), deviceTimezone);
            // Writes straight into the startLocal and endLocal fields used to build the
            // DataRequest below.
            calculateRequestStartAndEndLocalDates(out startLocal, out endLocal);

            // Initialize the DataRequest using our custom time range
            dataRequest = new DataRequest(startLocal, endLocal, deviceTimezone);

            // DataLog queries should also use aggregation and data integrity settings
            dataRequest.AggregationEnabled = true;
            dataRequest.DataIntegrityChecksEnabled = true;

            // Add actual Data Columns
            var dataValueColumn = new LogicalDeviceRequestColumn("DataValue");
            dataValueColumn.LogicalDeviceId = device.LogicalDeviceId;
            dataValueColumn.TopicId = topic.TopicId;
            dataValueColumn.IsCumulative = topic.IsCumulative();
            // The configured comparison method is the aggregation asked for over the window; for
            // StdevAverageSum, ExecuteDataRequest also looks for a DataValue AVG column.
            dataValueColumn.AggregationMethod = dataState.AlarmConfiguration.RelativeComparisonMethod;
            dataRequest.AddRequestColumn(dataValueColumn);

            // When rollup dimensions were added, the value column also gets a rollup method taken
            // from the topic's own time aggregation method.
            if (addRollupColumns()) 
            {
                var aggregationMethod = topic.GetTimeAggregationMethod();

                dataValueColumn.RollupMethod = DataRequest.ConvertAggregationMethodToAggregationType(aggregationMethod);
            }

            // Add dimension filters (if applicable)
            addIntervalFilters();
        }


        /// <summary>
        /// Hour rollup adds hour-of-day, day-of-year and year dimensions, Day rollup adds
        /// day-of-year and year, and any other interval adds none and returns false so no rollup
        /// method is set.
        /// </summary>
        private bool addRollupColumns()
        {
            var addOtherDimensions = false;

            if (dataState.Configuration.UpdateDataRollupInterval == DataInputRollupInterval.Hour)
            {
                var hourDimensionColumn = new DimensionRequestColumn("RU_Hour of Day", "Hour of Day", true, true);
                hourDimensionColumn.RollupLabelToLargestTimestamp = true; // force rollup timestamps to be correct even though ordered by label
                dataRequest.AddRequestColumn(hourDimensionColumn);

                var dayDimensionColumn = new DimensionRequestColumn("RU_Day of Year", "Day of Year", true, true);
                dayDimensionColumn.RollupLabelToLargestTimestamp = true; // force rollup timestamps to be correct even though ordered by label
                dataRequest.AddRequestColumn(dayDimensionColumn);

                addOtherDimensions = true;
            }
            else if (dataState.Configuration.UpdateDataRollupInterval == DataInputRollupInterval.Day)
            {
                var dayDimensionColumn = new DimensionRequestColumn("RU_Day of Year", "Day of Year", true, true);
                dayDimensionColumn.RollupLabelToLargestTimestamp = true; // force rollup timestamps to be correct even though ordered by label
                dataRequest.AddRequestColumn(dayDimensionColumn);

                addOtherDimensions = true;
            }

            if (addOtherDimensions)
            {
                var yearDimensionColumn = new DimensionRequestColumn("RU_Year", "Year", true, true);
                yearDimensionColumn.RollupLabelToLargestTimestamp = true; // force rollup timestamps to be correct even though ordered by label
                dataRequest.AddRequestColumn(yearDimensionColumn);
            }

            return addOtherDimensions;
        }

        /// <summary>
        /// Each non-empty configured dimension becomes a global filter for the current period; for
        /// example "Hour of Day" restricts the aggregate to rows from the same hour as the latest
        /// input, and a null or empty list adds no filters.
        /// </summary>
        private void addIntervalFilters()
        {
            if ((dataState.AlarmConfiguration.RelativeCompareToMatchedDimensions == null) ||
                (dataState.AlarmConfiguration.RelativeCompareToMatchedDimensions.Length == 0))
            {
                return;
            }

            foreach (string filterDimensionName in dataState.AlarmConfiguration.RelativeCompareToMatchedDimensions)
            {
                if (!string.IsNullOrEmpty(filterDimensionName))
                {
                    var filterDimensionColumn = new DimensionRequestColumn("Filter_" + filterDimensionName, filterDimensionName, true, false);
                    filterDimensionColumn.Filter = getDimensionFilterForCurrentDataState(filterDimensionName);
                    filterDimensionColumn.IsGlobalFilter = true;
                    dataRequest.AddRequestColumn(filterDimensionColumn);
                }
            }
            
        }

        /// <summary>
        /// The end is one update interval before the latest input, rounded down to the rollup
        /// period, and the start steps back by the configured range. For example, a latest input at
        /// 10:37:20 with UpdateInterval 900 gives 10:22:20; Hour rollup then ends at 10:00 and a
        /// 7-day range starts at 10:00 seven days earlier, while Day rollup would end at midnight
        /// of that date.
        /// </summary>
        private void calculateRequestStartAndEndLocalDates(out DateTime startLocal, out DateTime endLocal)
        {
            // Start Local time is a default -1 update interval.
            var requestStartLocal = latestInputValueLocalTime.AddSeconds(-1 * dataState.UpdateInterval);
            if (dataState.AlarmConfiguration.UpdateDataRollupInterval == DataInputRollupInterval.Hour)
            {
                // local date: round to the beginning of the hour
                endLocal = requestStartLocal.Date.AddHours(requestStartLocal.Hour);
            }
            else if (dataState.AlarmConfiguration.UpdateDataRollupInterval == DataInputRollupInterval.Day)
            {
                // local date: round to the beginning of the day
                endLocal = requestStartLocal.Date;
            }
            else
            {
                endLocal = requestStartLocal;
            }

            switch (dataState.AlarmConfiguration.RelativeComparisonRangeInterval)
            {
                // subtract the range to get the start local time
                case SoftwareAlarms.Core.Model.RelativeComparisonInterval.Minutes:
                    startLocal = endLocal.AddMinutes(-1 * dataState.AlarmConfiguration.RelativeComparisonRangeValue);
                    break;

                case SoftwareAlarms.Core.Model.RelativeComparisonInterval.Hours:
                    startLocal = endLocal.AddHours(-1 * dataState.AlarmConfiguration.RelativeComparisonRangeValue);
                    break;

                case SoftwareAlarms.Core.Model.RelativeComparisonInterval.Days:
                    startLocal = endLocal.AddDays(-1 * dataState.AlarmConfiguration.RelativeComparisonRangeValue);
                    break;

                case SoftwareAlarms.Core.Model.RelativeComparisonInterval.Weeks:
                    startLocal = endLocal.AddDays(-7 * dataState.AlarmConfiguration.RelativeComparisonRangeValue);
                    break;

                case SoftwareAlarms.Core.Model.RelativeComparisonInterval.Months:
                    // AddMonths clamps to the month's last day, so an end of 31 March with a
                    // one-month range starts on the last day of February.
                    startLocal = endLocal.AddMonths(-1 * dataState.AlarmConfiguration.RelativeComparisonRangeValue);
                    break;

                case SoftwareAlarms.Core.Model.RelativeComparisonInterval.Years:
                    startLocal = endLocal.AddYears(-1 * dataState.AlarmConfiguration.RelativeComparisonRangeValue);
                    break;

                // Raw, and any interval value not listed above, queries a zero-length window at
                // the latest input time and replaces the rounded end.
                default:
                case SoftwareAlarms.Core.Model.RelativeComparisonInterval.Raw:
                    // StartLocal time is today @ latestInputValueLocalTime (EndLocal = StartLocal)
                    startLocal = latestInputValueLocalTime;
                    endLocal = latestInputValueLocalTime;
                    break;
            }
        }

        /// <summary>
        /// One millisecond is subtracted so a time exactly on a boundary falls in the preceding
        /// period: 11:00:00.000 filters on hour 10 and minute 59, and midnight on a Monday filters
        /// on Sunday.
        /// </summary>
        private DimensionFilter getDimensionFilterForCurrentDataState(string filterDimensionName)
        {
            // Determine the MINUTE, HOUR, DAY OF WEEK based upon the same calendar info as the alarm state
            var subtract1Millisecond = latestInputValueLocalTime.AddMilliseconds(-1);
            string[] dimensionLabels;

            switch (filterDimensionName)
            {
                case "Minute":
                    dimensionLabels = new string[] { subtract1Millisecond.Minute.ToString() };
                    break;

                case "Hour of Day":
                    dimensionLabels = new string[] { subtract1Millisecond.Hour.ToString() };
                    break;
                    
                case "Day of Week":
                    dimensionLabels = new string[] { subtract1Millisecond.DayOfWeek.ToString() };
                    break;

                // Any other dimension name filters on the hour of day.
                default:
                    dimensionLabels = new string[] { subtract1Millisecond.Hour.ToString() };
                    break;
            }

            return new DimensionFilter(filterDimensionName, dimensionLabels);
        }

        /// <summary>
        /// Logging helpers send messages through MessageHub under this class's identifier.
        /// </summary>
        private void LogVerbose(string log, params object[] args)
        {
            MessageHub.SendVerbose(Identifier, log, args);
        }

        private void LogError(Exception exception, string log, params object[] args)
        {
            MessageHub.SendError(Identifier, exception, log, args);
        }
        private void Log(string log, params object[] args)
        {
            MessageHub.Send(Identifier, log, args);
        }
    }
}
