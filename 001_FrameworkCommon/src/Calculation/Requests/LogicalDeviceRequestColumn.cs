/*
 * Fetches raw values for one logical device and topic from the data source bus and turns them into
 * a local-time result table. RetrieveColumnData first queries the bus for the requested range,
 * converted to UTC and widened when IsCumulative is set. It then builds the table, converting
 * cumulative readings to intervals, mapping NaN to DBNull and adding a UTC column when data
 * integrity checks are on. The time range getters re-tag their values with a kind matching
 * TimeZone, so the UTC conversions and offset constructions accept them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Framework.Common.Calculation.Requests;
using Framework.Common.Calculation.Validation;
using Framework.Common.ClientServices;
using Framework.Common.Time;
using Framework.Interfaces.CommonDataStructures;
using Framework.Interfaces.DataSourceBus;

namespace Framework.Common.Calculation.Requests
{
    public sealed class LogicalDeviceRequestColumn : RequestColumn
    {
        private const string COLUMN_NAME_TIMESTAMP_UTC = "TimestampUTC";

        #region Properties

        public override DataValidationResultIdentifier DataIntegritySourceIdentifier
        {
            get
            {
                return new LogicalDeviceDataValidationResultIdentifier(this, LogicalDeviceId, TopicId);
            }
        }

        public override string TimestampUtcColumnName
        {
            get
            {
                return COLUMN_NAME_TIMESTAMP_UTC;
            }
        }

        public long LogicalDeviceId { get; set; }

        public long TopicId { get; set; }

        // Get this property by querying the current LogicalDeviceRequestColumn
        public bool HasData { get; private set; }

        public decimal Weight { get; set; }

        public bool IsCumulative { get; set; }

        
        /// <summary>
        /// Maps TimeZone to a DateTimeKind: Utc for the UTC zone, Local for the local zone,
        /// Unspecified for any other. ConvertTimeToUtc rejects a Utc or Local kind whose zone
        /// differs from the source zone, so Unspecified lets any other zone be applied.
        /// </summary>
        private DateTimeKind DateTimeKind {
            get
            {
                DateTimeKind kind;
                if (TimeZone == TimeZoneInfo.Utc)
                {
                    kind = DateTimeKind.Utc;
                }
                else if (TimeZone == TimeZoneInfo.Local)
                {
                    kind = DateTimeKind.Local;
                }
                else
                {
                    kind = DateTimeKind.Unspecified;
                }
                return kind;
            }
        }

        #endregion Properties

        #region Constructors

        public LogicalDeviceRequestColumn(string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName))
            {
                throw new ArgumentNullException(nameof(displayName));
            }

            DisplayName = displayName;
        }

        #endregion Constructors

        #region Overrides

        protected override void RetrieveColumnData()
        {
            var transportDataObject = GetDataSourceBusData();
            GenerateResultTable(transportDataObject);
        }

        public override ColumnType RequestColumnType
        {
            get { return ColumnType.Data; }
        }

        public override DateTime TimeRangeStart
        {
            get
            {
                // The stored value is re-tagged, not converted: the ticks stay the same and only
                // the kind changes.
                return DateTime.SpecifyKind(base.TimeRangeStart, DateTimeKind);
            }
            set
            {
                base.TimeRangeStart = value;
            }
        }

        public override DateTime TimeRangeEnd
        {
            get
            {
                return DateTime.SpecifyKind(base.TimeRangeEnd, DateTimeKind);
            }
            set
            {
                base.TimeRangeEnd = value;
            }
        }
        #endregion Overrides

        private TransportDataObject GetDataSourceBusData()
        {
            // if this is cumulative, we need to expand the search a bit to ensure that we get the next raw 
            // value outside the request in order to calculate the delta.
            var start = IsCumulative ? CumulativeCorrection.AdjustStartTime(TimeRangeStart) : TimeRangeStart;
            var end = IsCumulative ? CumulativeCorrection.AdjustEndTime(TimeRangeEnd) : TimeRangeEnd;

            // The bus query takes Timestamp values, so both ends are converted from TimeZone to
            // UTC ticks first.
            var timestampStart = GetUtcTimestamp(start);
            var timestampEnd = GetUtcTimestamp(end);

            // The factory is disposed when the block ends, after the returned object has been
            // received; only one device and one topic are requested.
            using (var factory = new ServiceFactory("LogicalDeviceRequestColumn"))
            {
                var client = factory.ResolveService<IDataSourceBus>();
                var transportDataObject = client.GetRawData(new[] { LogicalDeviceId }, new[] { TopicId }, timestampStart, timestampEnd);
                return transportDataObject;
            }
        }

        private Timestamp GetUtcTimestamp(DateTime dateTime)
        {
            return new Timestamp(TimeZoneInfo.ConvertTimeToUtc(dateTime, TimeZone).Ticks);
        }

        private void GenerateResultTable(TransportDataObject transportDataObject)
        {
            ResultTable = DataRequest.BuildEmptyTimestampValueTable();
            if (DataIntegrityChecksEnabled)
            {
                ResultTable.Columns.Add(new DataColumn(TimestampUtcColumnName, typeof(DateTime)));
            }

            ResultTable.BeginLoadData();

            // The finally block ends load mode even if a lookup or the cumulative conversion
            // throws. When the device or topic is absent, the table stays empty and HasData is not
            // assigned, so it keeps its prior value.
            try
            {
                if (transportDataObject.Devices.Contains(LogicalDeviceId))
                {
                    if (transportDataObject.Devices[LogicalDeviceId].Contains(TopicId))
                    {
                        IList<TimeValuePair> pairs = transportDataObject.Devices[LogicalDeviceId][TopicId].Values;

                        if (IsCumulative)
                        {
                            // Each end takes the zone's offset at that instant, so the two offsets
                            // may differ across a daylight saving change. The kind set by the
                            // getters keeps DateTimeOffset from rejecting the pair, since a Utc or
                            // Local kind only arises when the offset matches.
                            var requestStart = new DateTimeOffset(TimeRangeStart,
                                TimeZone.GetUtcOffset(TimeRangeStart));

                            var requestEnd = new DateTimeOffset(TimeRangeEnd, TimeZone.GetUtcOffset(TimeRangeEnd));

                            pairs = CumulativeCorrection.IntervalFromCumulativeData(pairs, requestStart, requestEnd);
                        }

                        AddTimeValuePairsToTable(pairs);
                    }
                }
            }
            finally
            {

                ResultTable.EndLoadData();
            }
        }

        private void AddTimeValuePairsToTable(IEnumerable<TimeValuePair> pairs)
        {
            foreach (var pair in pairs)
            {
                AddResultTableRow(pair);
            }
            // Counts rows after all pairs are added, so an empty pair list leaves HasData false.
            HasData = ResultTable.Rows.Count > 0;
        }

        private void AddResultTableRow(TimeValuePair timeValuePair)
        {
            // NaN readings become null cells. For example, a NaN at 12:00 UTC, with a zone at
            // UTC+1 and integrity checks on, gives the row 13:00, DBNull, 12:00.
            var value = double.IsNaN(timeValuePair.Value) ? DBNull.Value : (object)timeValuePair.Value;
            var localDateTime = GetLocalDateTime(timeValuePair.TimestampUtc.ToDateTime());

            if (DataIntegrityChecksEnabled)
            {
                var utcDateTime = timeValuePair.TimestampUtc.ToDateTime();

                ResultTable.Rows.Add(new object[] { localDateTime, value, utcDateTime });
            }
            else
            {
                ResultTable.Rows.Add(new object[] { localDateTime, value });
            }
        }

        private DateTime GetLocalDateTime(DateTime timestampUtc)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(timestampUtc, TimeZone);
        }
    }
}
