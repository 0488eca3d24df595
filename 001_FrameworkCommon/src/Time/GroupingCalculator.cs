using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Framework.Common.Exceptions;
using Framework.Common.Factory;
using Framework.Interfaces.Time;
using System.ComponentModel.Composition;
using System.Globalization;

namespace Framework.Common.Time
{
    /// <summary>
    /// Pairs a value with its position so the position survives a later Where filter.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1025:AvoidExcessiveParametersOnGenericTypes")]
    [DebuggerDisplay("Offset={Offset}, Index={Index}")]
    class IndexedOffset<T,U>
    {
        public IndexedOffset(T offset, U index)
        {
            Offset = offset;
            Index = index;
        }
        public T Offset { get; private set; }
        public U Index { get; private set; }
    }

    [FactoryProductionTarget(typeof(IGroupingCalculator))]
    public class GroupingCalculator : IGroupingCalculator
    {
        private IDateRangeSimpleParser DateRangeSimpleParser { get; set; }

        public GroupingCalculator()
        {
            // The parser is resolved once here, and every grouping and DST-adjusted interval goes
            // through it.
            DateRangeSimpleParser = ObjectFactory.Resolve<IDateRangeSimpleParser>();
        }

        /// <summary>
        /// Calculates the next group given the date/time and the grouping dimension.
        /// If the next date/time falls on or after the end of the requested time interval, a null
        /// value is returned indicating that no more groupings remain.
        /// </summary>
        private DateTimeOffset NextGroup(DateTimeOffset dateTimeOffset, GroupingDimension groupingDimension, CultureInfo cultureInfo, TimeZoneInfo timeZoneInfo)
        {
            string groupingDimensionAsString;
            // Maps the dimension to the word used in the parser expression. Any value not listed,
            // Years included, falls back to "year".
            switch (groupingDimension)
            {
                case GroupingDimension.Minutes:
                    groupingDimensionAsString = "minute";
                    break;
                case GroupingDimension.Hours:
                    groupingDimensionAsString = "hour";
                    break;
                case GroupingDimension.Days:
                    groupingDimensionAsString = "day"; 
                    break;
                case GroupingDimension.Weeks:
                    groupingDimensionAsString = "week";
                    break;
                case GroupingDimension.Months:
                    groupingDimensionAsString = "month";
                    break;
                default:
                    groupingDimensionAsString = "year";
                    break;
            }

            // For Days this yields "from now to startof (next day)". Only End is returned, so the
            // result is the start of the following group, e.g. 10:15 gives 11:00 for Hours.
            var dateRangeString = string.Format("from now to startof (next {0})", groupingDimensionAsString);
            TimeInterval timeInterval;
            try
            {
                timeInterval = DateRangeSimpleParser.InterpretDateRange(dateRangeString, timeZoneInfo, cultureInfo, dateTimeOffset.UtcDateTime);
                if (null != timeInterval && 
                    groupingDimension == GroupingDimension.Hours &&
                    timeInterval.Start.Hour == timeInterval.End.Hour)
                {
                    // A bit of a hack here - need an start offset to calculate the interval to avoid DST issues (specifying 'now' as the current point in time
                    // can cause an invalid offset to be calculated, e.g. an hour late, when the system time is in-between DST changes.
                    // We calculate the grouping differently here (from hour start to hour start) 
                    // so we might get an hour range of 10:00 - 10:00, for instance.
                    timeInterval = DateRangeSimpleParser.InterpretDateRange(dateRangeString, timeZoneInfo, cultureInfo, timeInterval.End.UtcDateTime);
                }
                // A null interval is turned into an exception. The catch below wraps it, like any
                // parser failure, in a ModuleException that carries the original as its inner
                // exception.
                if (null == timeInterval)
                {
                    throw new InvalidOperationException("Parsing time expression returned null");
                }
                return timeInterval.End;
            }
            catch (Exception ex)
            {
                throw new ModuleException("Error parsing time expression", ex);
            }
        }

        /// <summary>
        /// Localizes a date time that does not have a timezone offset.
        /// </summary>
        protected static DateTimeOffset LocalizeUnspecifiedDateTime(DateTime dateTime, TimeZoneInfo zoneInfo)
        {
            // Only Unspecified is accepted because the ticks are read as wall-clock time in
            // zoneInfo. Utc or Local would already pin them to another clock.
            if (dateTime.Kind != DateTimeKind.Unspecified)
            {
                throw new InvalidOperationException("Date must be unspecified");
            }

            if (zoneInfo == null)
            {
                throw new ArgumentNullException("zoneInfo");
            }

            if (zoneInfo.IsInvalidTime(dateTime))
            {
                // Spring forward - clocks jumped ahead so this is an invalid spot in time.  
                // I'll return the 1st valid time after the jump.
                dateTime = dateTime.AddHours(1);
                // The offset is read after the one-hour shift, so the result carries the offset in
                // force after the jump, e.g. an invalid 02:30 becomes 03:30 with the new offset.
                var utcOffset = zoneInfo.GetUtcOffset(dateTime);
                return new DateTimeOffset(dateTime.Ticks, utcOffset);
            }
            
            // Taking the offset from one day earlier gives the offset in force before the clocks
            // went back.
            if (zoneInfo.IsAmbiguousTime(dateTime))
            {
                // Fall back - clocks went back (i.e. during the summer turn BACK to standard time).  
                // I'll just return the earlier 
                // offset, which reprents the DST time.
                return new DateTimeOffset(dateTime.Ticks, zoneInfo.GetUtcOffset(dateTime.AddDays(-1)));
            }

            // Valid and unambiguous: the wall-clock ticks are kept and only the zone's offset is
            // attached.
            return new DateTimeOffset(dateTime.Ticks, zoneInfo.GetUtcOffset(dateTime));
        }

        /// <summary>
        /// Returns group boundaries: the start, each group start computed by NextGroup, then the
        /// end. For Hours from 10:15 to 12:00 the result is [10:15, 11:00, 12:00].
        /// </summary>
        public ReadOnlyCollection<DateTimeOffset> GetGroupingByDimension(DateTimeOffset startTimeExclusive, DateTimeOffset endTimeInclusive, GroupingDimension groupingDimension, CultureInfo cultureInfo, TimeZoneInfo timeZoneInfo)
        {
            // Requiring start < end guarantees at least one loop pass, so the result always has at
            // least two entries.
            if (startTimeExclusive >= endTimeInclusive)
            {
                throw new InvalidOperationException("Start time must be less than end time");
            }
            if (cultureInfo == null)
            {
                throw new ArgumentNullException("cultureInfo");
            }
            if (timeZoneInfo == null)
            {
                throw new ArgumentNullException("timeZoneInfo");
            }

            var current = startTimeExclusive;
            List<DateTimeOffset> calculatedGroupings = new List<DateTimeOffset>();
            while (current < endTimeInclusive)
            {
                calculatedGroupings.Add(current);
                current = NextGroup(current, groupingDimension, cultureInfo, timeZoneInfo);
            }
            // The end is appended even when the last computed boundary lies beyond it, so the
            // final group can be shorter than one dimension unit.
            calculatedGroupings.Add(endTimeInclusive);
            // guaranteed at least length 2
            return new ReadOnlyCollection<DateTimeOffset>(calculatedGroupings);
        }

        /// <summary>
        /// Returns i where sorted[i] &lt; date &lt;= sorted[i + 1], matching the exclusive start
        /// and inclusive end of the boundaries. For [10:00, 11:00, 12:00], 11:00 gives 0 and 11:30
        /// gives 1, while 10:00 and 12:30 throw.
        /// </summary>
        public int FindGroupingIndex(ReadOnlyCollection<DateTimeOffset> grouping, DateTimeOffset dateTimeOffset)
        {
            if (grouping == null || grouping.Count < 2)
            {
                throw new InvalidOperationException("grouping must contain at least a beginning and ending date range");
            }
            // Sorting means the input order does not matter, and the returned index refers to
            // sorted order. Distinct then shrinks the count whenever two boundaries are equal.
            var orderedSet = (grouping.OrderBy(n => n).Distinct());
            if (orderedSet.Count() != grouping.Count)
            {
                throw new InvalidOperationException("Duplicate dates not allowed in date range");
            }
            // The query is deferred, so Count() and Last() below each enumerate it again.
            var indices = orderedSet.Select((o, i) => new IndexedOffset<DateTimeOffset, int>(o, i)).Where(d => d.Offset < dateTimeOffset)
                .Select(d => d.Index);
            if (indices.Count() == 0)
            {
                throw new InvalidOperationException("Date is outside lower range");
            }
            var result = indices.Last();
            // Matching only the last boundary means the date lies after the end.
            if (result == grouping.Count-1)
            {
                throw new InvalidOperationException("Date is outside upper range");
            }
            return result;
        }

        public TimeInterval GetDstAdjustedTimeInterval(string dateExpression, TimeZoneInfo zone, 
            CultureInfo culture, DateTimeOffset calculationDate)
        {
            if (string.IsNullOrWhiteSpace(dateExpression))
            {
                throw new ArgumentNullException("dateExpression");
            }
            if (zone == null)
            {
                throw new ArgumentNullException("zone");
            }
            if (culture == null)
            {
                throw new ArgumentNullException("culture");
            }

            // The ticks of calculationDate are relabelled as UTC without applying its offset, so
            // the expression is evaluated on a clock with no DST jumps.
            var calculationLocal = new DateTime(calculationDate.Ticks, DateTimeKind.Utc);
            var utcTime = DateRangeSimpleParser.InterpretDateRange(dateExpression, TimeZoneInfo.Utc, culture, calculationLocal);
            // The kinds are stripped so the parsed UTC clock readings become wall-clock values for
            // the target zone.
            var start = new DateTime(utcTime.Start.Ticks, DateTimeKind.Unspecified);
            var end = new DateTime(utcTime.End.Ticks, DateTimeKind.Unspecified);

            // Wall-clock values that fall in a DST gap or overlap are resolved by
            // LocalizeUnspecifiedDateTime.
            var startOffset = LocalizeUnspecifiedDateTime(start, zone);
            var endOffset = LocalizeUnspecifiedDateTime(end, zone);

            return new TimeInterval(startOffset, endOffset, false, true);
        }
    }

}
