using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using Framework.Common.Time;
using ValreNex.Business.Time;
using ValreNex.Reporting.Aggregation;
using ValreNex.Reporting.Common;
using ValreNex.Reporting.Processor;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Validation;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Reporting.View.Processor;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// This is the base class for all of the EPSS View Providers.
    /// </summary>
    public abstract class EPSSViewProviderBase : ViewProviderBase
    {
        #region -------- Fields -------------
        /// <summary>
        /// Protected so derived providers can change the no-data message, its priority, or turn
        /// posting off.
        /// </summary>
        protected string m_NoDataMessageCode = "NoDataMessageCode";
        protected string m_NoDataMessageDescription = "No data found.";
        protected bool m_PostNoDataMessage = true;
        protected string m_NoDataMessagePriority = "Warning";

        /// <summary>
        /// A column that identifies a timestamp localized to the client's local time zone
        /// </summary>
        protected const string TimestampLocalColumn = "TimestampLocal";

        /// <summary>
        /// A column name that is used to identify an aggregation period
        /// </summary>
        public const string AggregationPeriodColumn = "AggregationPeriod";
        
        /// <summary>
        /// Language code from the server
        /// </summary>
        private static string _languageCode;
        #endregion

        #region --- Protected Methods----
       
        /// <summary>
        /// Check if a data table has rows in it
        /// </summary>
        /// <param name="dataTable">the data table</param>
        /// <returns>true or false</returns>
        protected override bool CheckForNoData(System.Data.DataTable dataTable)
        {
            DataPresenceValidator dataPresenceValidator = new DataPresenceValidator();
            bool hasData = dataPresenceValidator.ValidateTable(dataTable);
            // hasData is returned either way. The flag only controls whether the message is
            // posted.
            if (!hasData && m_PostNoDataMessage)
            {
                //Post message if no data
                PostMessage(new ViewMessageHandlerArgs(m_NoDataMessageCode, m_NoDataMessageDescription, m_NoDataMessagePriority));
            }
            return hasData;
        }

        /// <summary>
        /// Gets the latest run for a group. If there are no runs for a group one is created and returned
        /// </summary>
        /// <param name="groupId">the group id</param>
        /// <param name="rbl">business logic instance to get runs</param>
        /// <returns>the latest run</returns>
        protected JaldeMex.Power.Solutions.EPSS.Configuration.Business.Run GetLatestRun(int groupId, ReportBusinessLogic rbl)
        {
            JaldeMex.Power.Solutions.EPSS.Configuration.Business.Run run = rbl.GetLatestRun(groupId, false, true, null);

            if (run == null)
            {
                // Placeholder used when the group has no runs. RunId -1 marks it, and it covers
                // the year up to now in server local time.
                run = new JaldeMex.Power.Solutions.EPSS.Configuration.Business.Run();
                run.RunId = -1;
                DateTime now = DateTime.Now;
                run.Start = now.AddYears(-1);
                run.End = now;
                run.RunReason = JaldeMex.Power.Solutions.EPSS.Configuration.Business.RunReason.GeneratorStop;
            }
            return run;
        }
        
        /// <summary>
        /// Adds a group by row, and grouping information for a datetime column
        /// </summary>
        /// <param name="dt">The data table</param>
        /// <param name="timeStampColumn">The date time column from which to create the grouping</param>
        /// <param name="type">The type of grouping</param>
        /// <param name="addGroupColumn">Flag indicating whether the grouping column needs to be added</param>
        protected void AddDateTimeGroupInformation(DataTable dt, string timeStampColumn, GroupingType type, bool addGroupColumn)
        {
            if (addGroupColumn)
            {
                AddDateTimeGroupingColumn(dt);
            }
            int timestampColumnIndex = dt.Columns.IndexOf(timeStampColumn);
            int groupColumnIndex = dt.Columns.IndexOf(EPSSViewProviderBase.AggregationPeriodColumn);

            // Both columns are required. On failure an error is posted and no rows are changed,
            // but a column added above stays in the table.
            if (groupColumnIndex == -1 || timestampColumnIndex == -1)
            {
                PostMessage(new ViewMessageHandlerArgs("Can't add grouping information. No group or timestamp columns found", "Error"));
                return;
            }

            IRowProcessor aggregation = null;
            switch (type)
            {
                case GroupingType.Monthly:
                    aggregation = new MonthlyAggregationPeriod(timestampColumnIndex, groupColumnIndex);
                    break;
                case GroupingType.Weekly:
                    aggregation = new WeeklyAggregationPeriod(timestampColumnIndex, groupColumnIndex);
                    break;
                case GroupingType.Daily:
                    aggregation = new DailyAggregationPeriod(timestampColumnIndex, groupColumnIndex);
                    break;
                default:
                    break;
            }
            DataProcessor processor = new DataProcessor(base.IsAbortRequested);
            processor.ProcessRows(dt, aggregation);

            //Create a new column for a date that represents the start date of the grouping
            foreach (DataRow row in dt.Rows)
            {
                // Each AggregationPeriod value is moved back by exactly one period after
                // processing: 1 day, 7 days or 1 calendar month. Any other grouping type leaves it
                // unchanged.
                row[groupColumnIndex] = DecrementDateTime((DateTime) row[groupColumnIndex], type);
            }
        }

        /// <summary>
        /// Gets the maximum value grouping a group of rows together and picking the largest value
        /// </summary>
        /// <param name="loggedData">The logged data</param>
        /// <param name="dateRange">The date range</param>
        /// <param name="timeStampColumn">Column to use for grouping</param>
        /// <param name="type">Type f grouping</param>
        /// <returns>A collection of values with 0's for any missing grouping periods</returns>
        protected List<DateTimeValue> GetMaximums(DataTable loggedData, DateRangeArgument dateRange, string timeStampColumn, GroupingType type)
        {
            List<DateTimeValue> collection = new List<DateTimeValue>();
            AddDateTimeGroupInformation(loggedData, timeStampColumn, type, true);

            // AddDateTimeGroupInformation() call may have posted a message, so check to see if there is data
            if (loggedData.Columns.IndexOf(EPSSViewProviderBase.AggregationPeriodColumn) == -1)
            {
                PostMessage(new ViewMessageHandlerArgs("Can't add grouping information. No group column found", "Error"));
                return collection;
            }

            //build up the grouping with the maximum value only from each grouping period.
            //this is so the trend line can be built with the maximum values
            var query =
                from f in loggedData.AsEnumerable()
                group f by f.Field<DateTime>(EPSSViewProviderBase.AggregationPeriodColumn).Date into grp
                select grp.OrderByDescending(item => item.Field<double>("Value")).First();
            
            //Now we should have a collection of unique dates with their grouped values. fill in any missing dates with 0's
            DateTime currentGroup = dateRange.StartDate.Date;
            DateTimeValue dateTimeValue = null;
            foreach (var row in query)
            {
                // Groups come out in the order their first row appears in the table. Filler
                // entries are therefore placed correctly only when rows are in ascending time
                // order. Example, daily with StartDate Jan 1 and the first group on Jan 3: fillers
                // for Jan 1 and Jan 2 are added, then the real value, and currentGroup becomes Jan
                // 4.
                while ((DateTime)row[EPSSViewProviderBase.AggregationPeriodColumn] > currentGroup)
                {
                    dateTimeValue = new DateTimeValue();
                    dateTimeValue.Timestamp = currentGroup;
                    dateTimeValue.Value = 0; 
                    dateTimeValue.IsFiller = true;
                    collection.Add(dateTimeValue);
                    currentGroup = IncrementDateTime(currentGroup, type);
                }
                
                dateTimeValue = new DateTimeValue();
                // The real entry takes its timestamp from the source timestamp column, not from
                // the period start. Filler entries use the period start instead.
                dateTimeValue.Timestamp = (DateTime)row[timeStampColumn];
                dateTimeValue.Value = (double)row["Value"];
                dateTimeValue.IsFiller = false;
                collection.Add(dateTimeValue);
                
                // currentGroup advances one period per data group, whatever the group's own date
                // is. If two groups fall within one period, the expected sequence drifts ahead of
                // the data.
                currentGroup = IncrementDateTime(currentGroup, type);
            }

            //we haven't accounted for any data before group dates that dont have data, fill in these gaps.
            while (currentGroup <= dateRange.EndDate.Date)
            {
                dateTimeValue = new DateTimeValue();
                dateTimeValue.Timestamp = currentGroup;
                dateTimeValue.Value = 0;
                dateTimeValue.IsFiller = true;
                collection.Add(dateTimeValue);
                currentGroup = IncrementDateTime(currentGroup, type);
            }

            return collection;
        }

        /// <summary>
        /// Decrements the datetime by a set amount according to the grouping type (i.e. decrement by a day, week, or month)
        /// </summary>
        /// <param name="dateTime">Datetime to decrement</param>
        /// <param name="type">Type of grouping</param>
        /// <returns>A decremented datetime</returns>
        private DateTime DecrementDateTime(DateTime dateTime, GroupingType type)
        {
            switch (type)
            {
                case GroupingType.Daily:
                    dateTime = dateTime.AddDays(-1); //subtract 1 day
                    break;
                case GroupingType.Weekly:
                    dateTime = dateTime.AddDays(-7); //subtract 7 day
                    break;
                case GroupingType.Monthly:
                    // AddMonths clamps to the last valid day. Mar 31 becomes Feb 28 (or 29), and
                    // incrementing that again gives Mar 28, not Mar 31.
                    dateTime = dateTime.AddMonths(-1); //subtract 1 month
                    break;
                default:
                    break;
            }
            return dateTime;
        }
        /// <summary>
        /// Increments the datetime by a set amount according to the grouping type (i.e. increment by a day, week, or month)
        /// </summary>
        /// <param name="dateTime">Datetime to increment</param>
        /// <param name="type">Type of grouping</param>
        /// <returns>An incremented datetime</returns>
        private DateTime IncrementDateTime(DateTime dateTime, GroupingType type)
        {
            switch (type)
            {
                case GroupingType.Daily:
                    dateTime = dateTime.AddDays(1); //add 1 day
                    break;
                case GroupingType.Weekly:
                    dateTime = dateTime.AddDays(7); //add 7 day
                    break;
                case GroupingType.Monthly:
                    // Month steps clamp to the last day of the shorter month, so a start on the
                    // 31st drifts to an earlier day after passing a short month.
                    dateTime = dateTime.AddMonths(1); //add 1 month
                    break;
                default:
                    break;
            }
            return dateTime;
        }
        /// <summary>
        /// Returns true if a new group should start, for monthly grouping
        /// </summary>
        private bool Reset(DateTime current, DateTime previous, int type)
        {

            // Only the month numbers are compared and type is ignored. Jan 2023 against Jan 2024
            // gives false.
            return  (current.Month != previous.Month);
        }
        /// <summary>
        /// Gets the logged details for a given logical measurement and range
        /// </summary>
        /// <param name="lm">The logical measurement to get details for</param>
        /// <param name="dateRange">The date range to get logged data for</param>
        /// <returns>Logged data</returns>
        protected DataTable GetHistoricalData(LogicalMeasurement lm, DateRangeArgument dateRange)
        {
            // MeasurementID is cast to int to match the id overload.
            return GetHistoricalData(lm.SourceID, (int)lm.MeasurementID, dateRange);
        }
        
        /// <summary>
        /// Gets historical data for a source and measurement in a date range
        /// </summary>
        /// <param name="sourceId">The source id</param>
        /// <param name="measurementId">The measurement id</param>
        /// <param name="dateRange">The date range</param>
        /// <returns>All logged data for a source and measurement in a range</returns>
        protected DataTable GetHistoricalData(int sourceId, int measurementId, DateRangeArgument dateRange)
        {
            SourceIdListArgument sourceIdListArgument = new SourceIdListArgument();
            sourceIdListArgument.AddSourceId(sourceId);

            MeasurementIdListArgument measurementIdListArgument = new MeasurementIdListArgument();
            measurementIdListArgument.AddMeasurementId(measurementId);

            ValreNex.Reporting.View.Platform.IdentityMappingCollection sourceIdentityMappingCollection = DataAccess.GetSourceIdentityMappingCollection(sourceIdListArgument);
            ValreNex.Reporting.View.Platform.IdentityMappingCollection measurementIdentityMappingCollection = DataAccess.GetMeasurementIdentityMappingCollection(measurementIdListArgument);
            CheckMeasurementDataStoreIds(measurementIdentityMappingCollection);

            return GetLoggedData(DataAccess, sourceIdentityMappingCollection, measurementIdentityMappingCollection, dateRange);
        }
       
        /// <summary>
        /// Adds a new column for the Aggregation period
        /// </summary>
        /// <param name="dt">the data table</param>
        protected void AddDateTimeGroupingColumn(DataTable dt)
        {
            // Columns.Add throws DuplicateNameException if the table already has this column.
            // Callers passing addGroupColumn true must not have added it before.
            dt.Columns.Add(new DataColumn(EPSSViewProviderBase.AggregationPeriodColumn, typeof(DateTime)));
        }
        /// <summary>
        /// Adds a new column to logged data by converting TimestampUTC to TimestampLocal
        /// </summary>
        /// <param name="loggedData">the logged data</param>
        /// <param name="timeZoneInfo">the time zone to which to convert the utc time stamp</param>
        protected void AddLocalTimestamp(DataTable loggedData, TimeZoneInfo timeZoneInfo)
        {
            // Throws if TimestampLocal already exists, so this runs at most once per table.
            loggedData.Columns.Add(new DataColumn(TimestampLocalColumn, typeof(DateTime)));
            int timestampColumnIndex = loggedData.Columns.IndexOf(TimestampLocalColumn);
            // IndexOf returns -1 if the table has no TimestampUtc column.
            int timestampUtcColumnIndex = loggedData.Columns.IndexOf("TimestampUtc");
            TimestampUtcConverter spc = new TimestampUtcConverter();
            spc.TargetTimeZone = timeZoneInfo;
            spc.TimestampOutputColumnIndex = timestampColumnIndex;
            spc.TimestampUtcColumnIndex = timestampUtcColumnIndex;
            DataProcessor processor = new DataProcessor(base.IsAbortRequested);
            processor.ProcessRows(loggedData, spc);
        }

        /// <summary>
        /// Gets the generator events by looking at the run history for the specified run
        /// </summary>
        /// <param name="rbl">The report business logic</param>
        /// <param name="runInformation">the run information that has the run to use</param>
        /// <returns>the generator events for a run</returns>
        protected DataTable GetGeneratorEventsFromRun(ReportBusinessLogic rbl, RunInformationArgument runInformation)
        {
            //turn the run into an event collection format
            DataTable sampleEventState = new EventStatesGeneratorViewProvider().GetSampleDataTable();

            var ids = new List<int>();
            ids.Add(runInformation.RunId);
            var runs = rbl.GetRunHistory(ids);
            // Only when exactly one run matches is the table filled. Otherwise the sample table
            // comes back with no rows added here.
            if (runs.Count == 1)
            {
                Run selectedRun = runs[0];
                DataTable runTable = rbl.GetLogicalSourceEvents(selectedRun);

                foreach (DataRow dataRow in runTable.Rows)
                {
                    int logicalSourceId = (int)dataRow["LogicalSourceId"];
                    // Events whose source is not among the run's active generators are dropped.
                    Generator selectedGenerator = selectedRun.ActiveGenerators.FirstOrDefault(s => (s as LogicalSource).LogicalSourceID == logicalSourceId);
                    if (selectedGenerator != null)
                    {
                        DataRow eventState = sampleEventState.NewRow();
                        eventState["LogicalSourceId"] = logicalSourceId;
                        eventState["LogicalSourceName"] = (selectedGenerator as LogicalSource).LogicalSourceName;
                        int eventStateId = (int)dataRow["EventStateId"];
                        eventState["EventStateId"] = eventStateId;
                        eventState["EventState"] = EventStateHelpers.GetEventStateLabel(eventStateId);
                        DateTime timeStampUtc = (DateTime)dataRow["TimeStampUtc"];
                        double fractionOfASecond = 0.0;
                        // Both values are passed by ref and replaced by the conversion, so the
                        // fraction starts at zero and is filled in by the call.
                        ValreNex.Business.Time.ConversionUtilities.Log2Soe(ref timeStampUtc, ref fractionOfASecond);
                        eventState["TimeStampUtc"] = timeStampUtc;
                        eventState["FractionOfASecond"] = fractionOfASecond;
                        // ToLocalTime uses the server's local time zone, not the client's.
                        eventState["TimeStamp"] = timeStampUtc.ToLocalTime();
                        sampleEventState.Rows.Add(eventState);
                    }
                }
            }
            // Marks the added rows as unchanged, so the table reports no pending changes.
            sampleEventState.AcceptChanges();
            return sampleEventState;
        }
        /// <summary>
        /// Gets the generator server side events table view interface
        /// </summary>
        /// <param name="runInformation">the run information that has the run to get events for</param>
        /// <returns>A generator events table</returns>
        protected DataTable GetGeneratorEvents(RunInformationArgument runInformation, ReportBusinessLogic rbl)
        {
            DataTable sampleEventState = new DataTable();
            if (runInformation.UseDetectedRun)
            {
                // A RunId of 0 means no run was chosen. The detected run's id, times, reason and
                // inactive ids are written back into runInformation, so the caller sees them after
                // this returns.
                if (runInformation.RunId == 0)
                {
                    Run run = GetLatestRun(runInformation.GroupArgument.LogicalGroupId, rbl);   //Get last known run if no run is passed in
                    runInformation.RunId = run.RunId;
                    runInformation.Start = run.Start;
                    runInformation.End = run.End;
                    runInformation.RunReason = run.RunReason;
                    runInformation.GroupArgument.ExcludedGeneratorIds = run.InactiveGeneratorIds.ToList<int>();
                    runInformation.GroupArgument.ExcludedTransferSwitchIds = run.InactiveTransferSwitchIds.ToList<int>();
                }
                sampleEventState = GetGeneratorEventsFromRun(rbl, runInformation);            
            }
            else
            {
                EventStatesGeneratorViewProvider tmpViewProvider = new EventStatesGeneratorViewProvider();
                sampleEventState = tmpViewProvider.GetData(runInformation);
            }
            return sampleEventState;
        }
        
        /// <summary>
        /// Creates a list of start and stop values from a dataview of events
        /// </summary>
        /// <param name="dataView">the dataview the events</param>
        /// <returns>The list of start and stop values</returns>
        protected List<StartStop> GetStartAndStops(DataView dataView)
        {
            bool hasBeenRunning = false;
            DateTime runningStartUtc = DateTime.MinValue;
            DateTime runningStartLocal = DateTime.MinValue;
            List<StartStop> runTimes = new List<StartStop>();

            foreach (DataRowView eventRow in dataView)
            {
                // Rows whose EventStateId is null, DBNull or not a defined EventStates value are
                // skipped without affecting the running state.
                if (((eventRow["EventStateId"] != null) && (System.DBNull.Value != eventRow["EventStateId"])) && Enum.IsDefined(typeof(EventStates), eventRow["EventStateId"]))
                {
                    switch ((EventStates)eventRow["EventStateId"])
                    {
                        case EventStates.Unknown:
                            break;
                        case EventStates.BackwardsTimeDetected:
                            break;
                        case EventStates.Start:
                            // Only the first Start of a run is kept; repeated Starts while running
                            // are ignored. A trailing Start with no Stop produces no entry.
                            if (!hasBeenRunning) //we're not already running, start run
                            {
                                hasBeenRunning = true;
                                runningStartUtc = (DateTime)eventRow["TimeStampUtc"];
                                // FractionOfASecond is in seconds, e.g. 0.25 adds 250 ms.
                                runningStartUtc = runningStartUtc.AddMilliseconds((double)eventRow["FractionOfASecond"] * 1000);
                                runningStartLocal = (DateTime)eventRow["TimeStamp"];
                                runningStartLocal = runningStartLocal.AddMilliseconds((double)eventRow["FractionOfASecond"] * 1000);
                            }
                            break;
                        case EventStates.Stop:
                            if (hasBeenRunning) //only process the stop event if we were in running state. This is because we ONLY want runs to consider Start-Stop events, and not Breaker Open-Stop events.
                            {
                                hasBeenRunning = false;
                                StartStop startStop = new StartStop();
                                // The offset is taken from the machine's local zone at that
                                // moment. A start and a stop on opposite sides of a DST change
                                // therefore get different offsets.
                                startStop.Start = new DateTimeOffset(runningStartLocal, TimeZoneInfo.Local.GetUtcOffset(runningStartLocal));
                                DateTime stopLocal = (DateTime)eventRow["TimeStamp"];
                                stopLocal = stopLocal.AddMilliseconds((double)eventRow["FractionOfASecond"] * 1000);
                                startStop.Stop = new DateTimeOffset(stopLocal, TimeZoneInfo.Local.GetUtcOffset(stopLocal));
                                runTimes.Add(startStop);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            return runTimes;
        }

        /// <summary>
        /// One point of a maximums series. IsFiller marks zero-valued entries added for periods
        /// with no data.
        /// </summary>
        protected class DateTimeValue
        {
            public DateTime Timestamp { get; set; }
            public Double Value   { get; set; }
            public Boolean IsFiller { get; set; }
        }
        #endregion

        /// <summary>
        /// Gets the Language Code value to use for Reporting Server
        /// </summary>
        protected static string GetPmeLanguageCode
        {
            get
            {
                // The looked-up code is cached in a static shared by all providers. An empty
                // result is not cached and is looked up again on the next call.
                if (string.IsNullOrEmpty(_languageCode))
                {
                    _languageCode = Localization.GetDisplayLanguageSpecifier();
                }
                return _languageCode;
            }
        }

        /// <summary>
        /// Gets a TimeZoneInfo form the time zone id
        /// </summary>
        /// <param name="timezoneId">Time zone Id</param>
        protected static TimeZoneInfo GetTimezone(string timezoneId)
        {
            // timezoneId can be empty or invalid when HVTG is not installed
            if (string.IsNullOrEmpty(timezoneId))
            {
                // Callers must handle null for an empty id.
                return null;
            }
            ValreNex.Business.Time.DateRange dateRange = new ValreNex.Business.Time.DateRange();
            dateRange.TimeZoneId = timezoneId;
            return dateRange.GetTimeZoneInfo();
        }

        /// <summary>
        /// Gets time zone name for a given time zone
        /// </summary>
        /// <param name="timezoneId">Time zone Id to retrieve name for</param>
        /// <returns>Name of the time zone</returns>
        protected static string GetTimezoneName(string timezoneId)
        {
            if (string.IsNullOrEmpty(timezoneId))
            {
                return string.Empty;
            }
            TimeZoneInfo tzi = GetTimezone(timezoneId);
            if (tzi == null)
            {
                return string.Empty;
            }
            // The DST-aware name is chosen for the current instant in the target zone. Names can
            // differ between summer and winter.
            DateTime utcNow = TimeZoneInfo.ConvertTime(DateTime.UtcNow, tzi);
            return tzi.GetDstAwareTimeZoneName(utcNow, GetPmeLanguageCode);
        }
    }
}
