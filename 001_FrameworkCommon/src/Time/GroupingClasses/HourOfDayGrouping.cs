using Framework.Interfaces.Time;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Framework.Common.Time.GroupingClasses
{
    /// <summary>
    /// 24 fixed bins, "0" to "23". Each name equals its sort order, and the hour is read from the
    /// adjusted local time.
    /// </summary>
    public class HourOfDayGroupingBins : GroupingBinsBase
    {
        public HourOfDayGroupingBins(CultureInfo cultureInfo, IntervalType intervalType)
            : base(cultureInfo, intervalType)
        {
            CreateNumericBins(0, 23);
        }

        protected override string DetermineBinName(DateTimeOffset dateTimeOffset)
        {
            return dateTimeOffset.Hour.ToString(CultureInfo);
        }
    }
    /// <summary>
    /// This class was put in place to ensure that when a user asked for a range of adjacent hours, we didn't generate the same bin twice.
    /// This occurs because daylight savings needs to know the hour.
    /// For example:  from 3/11/2012 1:59:59 to 3/11/2012 4:59:59 PST should generate bins shown below:
    /// 
    /// 01/00:00 => 01/01:00
    /// 1         (x3),
    /// ....
    /// 2:00:00 => 3:00:00
    /// 3         (x2),
    /// 3:00:1 => 4:00:00
    /// 4         (x1),
    /// 
    /// The Original HourOfDayGrouping wanted to create two bins for - one reading taken at 3:00 and another one taken at 3:15
    /// even though both reading are clearly during the 3:00 hour.  This caused the 3:00 hour to have duplicate bins.
    /// </summary>
    public class HourOfDayGrouping : GroupingBinsBase
    {
        private TimeZoneInfo TimeZoneInformation { get; set; }
        private GroupingDimension Dimension { get; set; }
        private IGroupingCalculator Calculator { get; set; }
        private ReadOnlyCollection<DateTimeOffset> Boundaries { get; set; }

        private IDateRangeSimpleParser DateRangeSimpleParser { get; set; }
        private string DateExpression { get; set; }
        private DateTimeOffset CalculationDateLocal { get; set; }

        public HourOfDayGrouping(string dateExpression,
                                 CultureInfo cultureInfo, TimeZoneInfo timeZoneInfo,
                                 GroupingDimension groupingDimension, 
                                 DateTimeOffset startTime, DateTimeOffset endTime,
                                 IntervalType intervalType, DateTimeOffset calculationDateLocal)
            : base(cultureInfo, intervalType)
        {
            this.TimeZoneInformation = timeZoneInfo;
            this.Dimension = groupingDimension;
            this.Calculator = Framework.Common.Factory.ObjectFactory.Resolve<IGroupingCalculator>();
            this.DateRangeSimpleParser = Framework.Common.Factory.ObjectFactory.Resolve<IDateRangeSimpleParser>();
            this.DateExpression = dateExpression;
            this.CalculationDateLocal = calculationDateLocal;
           
            this.Boundaries = this.Calculator.GetGroupingByDimension(startTime, endTime, this.Dimension, CultureInfo, this.TimeZoneInformation);
            // The ticks are relabelled as UTC without conversion, so the parsed interval keeps the
            // same wall-clock values as the calculation date.
            var calculationDateUtc = new DateTime(this.CalculationDateLocal.Ticks, DateTimeKind.Utc);
            // just keeping this a utc value, because since we are only interested in the UTC parts, I didn't want to convert it
            var calcTimeInterval = this.DateRangeSimpleParser.InterpretDateRange(this.DateExpression, TimeZoneInfo.Utc, CultureInfo.InvariantCulture,
                                                                           calculationDateUtc);

            BuildBins(calcTimeInterval);
        }

        public HourOfDayGrouping(CultureInfo cultureInfo, 
                                 TimeZoneInfo timeZoneInfo, GroupingDimension groupingDimension, 
                                 DateTime startTime, DateTime endTime,
                                 IntervalType intervalType, DateTimeOffset calculationDateLocal)
            : base(cultureInfo, intervalType)
        {
            this.TimeZoneInformation = timeZoneInfo;
            this.Dimension = groupingDimension;
            this.Calculator = Framework.Common.Factory.ObjectFactory.Resolve<IGroupingCalculator>();
            this.DateRangeSimpleParser = Framework.Common.Factory.ObjectFactory.Resolve<IDateRangeSimpleParser>();
            this.CalculationDateLocal = calculationDateLocal;
            this.Boundaries = this.Calculator.GetGroupingByDimension(startTime, endTime, this.Dimension, CultureInfo, this.TimeZoneInformation);
            // Here the start and end are taken as UTC as given; no interval is parsed.
            var calcTimeInterval = new TimeInterval(startTime, endTime, TimeZoneInfo.Utc, false, true);
            BuildBins(calcTimeInterval);
        }

        
        /// <summary>
        /// One bin per hour from the interval start to the last boundary. Each bin is named after
        /// the end of its hour. Example: a start of 01:00 gives the first bin "…-02" with sort
        /// order 0.
        /// </summary>
        private void BuildBins(TimeInterval timeInterval)
        {
            if (this.Boundaries == null || this.Boundaries.Count < 2)
                throw new ArgumentException("List of bin dates is empty");

            // just converting to dateTime to make sure our boundaries are correctly done.
            // I would want to add timezone support, except for the lack of comparison operator made it difficult.
            var enddt = new DateTime(this.Boundaries[this.Boundaries.Count - 1].Ticks, DateTimeKind.Utc);

            // Offsets are dropped on both ends, so the loop steps through wall-clock hours without
            // daylight-saving jumps.
            var dt = new DateTime(timeInterval.Start.DateTime.Ticks, DateTimeKind.Utc);

            int maxbin = 0;
            while (dt < enddt)
            {
                var dtxStart = new DateTimeOffset(dt);
                var dtxEnd = dtxStart.AddHours(1);
                var name = DateTimeFormat.GetHourOfDayLabel(CultureInfo, dtxEnd);
                string binName = FormatBinName(dtxEnd);
                // A repeated name is skipped by AddBin, but maxbin still advances, so sort orders
                // stay unique.
                AddBin(binName, name, maxbin);
                dt = dt.AddHours(1);
                maxbin++;
            }

        }

        private static string FormatBinName(DateTimeOffset date)
        {
            // Invariant culture keeps the name free of culture-specific digits. Example:
            // 2012-03-11 04:00 gives "20120311-04".
            var myCi = (CultureInfo) CultureInfo.InvariantCulture.Clone();

            return date.Year.ToString("0000", myCi) +
                   date.Month.ToString("00", myCi) +
                   date.Day.ToString("00", myCi) +
                   "-" + date.Hour.ToString("00", myCi);
        }

        /// <summary>
        /// Copies the wall-clock fields and discards the offset.
        /// </summary>
        private static DateTime CreateDateTime(DateTimeOffset date, DateTimeKind kind)
        {
            return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.Millisecond,
                                kind);
        }

        /// <summary>
        /// With TimeSpan.Zero the wall-clock time acts as UTC, so AddHours below is plain
        /// arithmetic with no daylight-saving shift.
        /// </summary>
        private static DateTimeOffset CreateDateTimeOffset(DateTimeOffset date, TimeSpan span)
        {
            return new DateTimeOffset(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second,
                                      date.Millisecond, span);
        }

        /// <summary>
        /// Generates the name of the hour bin a reading belongs to.
        /// 
        /// A reading past the start of its hour goes to the bin of the next hour.
        /// A reading exactly on the hour depends on the length of the previous hour,
        /// which differs from one hour around daylight saving changes.
        /// </summary>
        /// <param name="dateTimeOffset"></param>
        /// <returns></returns>
        private string GenerateBinName(DateTimeOffset dateTimeOffset)
        {
            DateTime startOfThisHour = new DateTime(dateTimeOffset.Year, dateTimeOffset.Month,
                                                    dateTimeOffset.Day, dateTimeOffset.Hour, 0, 0, 0, DateTimeKind.Local);
            DateTime dateTime = CreateDateTime(dateTimeOffset, DateTimeKind.Local);

            DateTimeOffset dtx = CreateDateTimeOffset(dateTimeOffset, TimeSpan.Zero);
            DateTimeOffset dtxUpper = dtx.AddHours(1);
            DateTimeOffset dtxLower = dtx.AddHours(-1);

            // DateTime comparison ignores Kind, so this compares wall-clock fields only. Example:
            // 03:15 is past 03:00, so the reading goes to the bin ending 04:00.
            if (dateTime > startOfThisHour)
                return FormatBinName(dtxUpper);

            // Only readings exactly on the hour get here. The last hour's length is looked up in
            // the configured zone.
            TimeInterval forEdgeCaseTimeInterval =
                DateRangeSimpleParser.InterpretDateRange("from startof (last hour) to startof (this hour)",
                                                         TimeZoneInformation, CultureInfo, dateTimeOffset.UtcDateTime);

            var lastHourStart = CreateDateTime(forEdgeCaseTimeInterval.Start, DateTimeKind.Utc);

            // Measured on wall-clock fields with the offsets dropped.
            var lastHourTimespan = CreateDateTime(forEdgeCaseTimeInterval.End, DateTimeKind.Utc) - lastHourStart;

            var oneHour = new TimeSpan(0, 1, 0, 0);

            // A previous hour longer than one hour shifts the reading back one bin; one shorter
            // shifts it forward.
            if (lastHourTimespan > oneHour)
                return FormatBinName(dtxLower);


            if (lastHourTimespan < oneHour)
                return FormatBinName(dtxUpper);

            return FormatBinName(dtx);
        }

        protected override string DetermineBinName(DateTimeOffset dateTimeOffset)
        {
            return this.GenerateBinName(dateTimeOffset);
        }

        /// <summary>
        /// Every valid bin is built in the constructor, so an unknown name throws instead of
        /// creating a bin. timeZoneInfo and the interval-type adjustment are not used here.
        /// </summary>
        public override void AddValue(DateTimeOffset timestamp, double value, TimeZoneInfo timeZoneInfo)
        {
            string binName = DetermineBinName(timestamp);
            if (!BinsByName.ContainsKey(binName))
            {
                // It should already exist, since we generated it based on the startTime and endTime of the data.
                throw new InvalidOperationException("Illegal bin requested");

            }

            BinsByName[binName].AddReading(timestamp, value);
        }
    }
}
