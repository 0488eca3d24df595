/*
 * Produces the grouping boundaries of a span for a dimension, culture and time zone, where the
 * start is exclusive and the end inclusive. It also finds the index of a timestamp within such a
 * boundary list and turns a date expression into a DST-adjusted TimeInterval.
 */
namespace Framework.Interfaces.Time
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;

    public interface IGroupingCalculator
    {
        ReadOnlyCollection<DateTimeOffset> GetGroupingByDimension(
            DateTimeOffset startTimeExclusive,
            DateTimeOffset endTimeInclusive,
            GroupingDimension groupingDimension,
            CultureInfo cultureInfo,
            TimeZoneInfo timeZoneInfo);

        int FindGroupingIndex(ReadOnlyCollection<DateTimeOffset> grouping, DateTimeOffset dateTimeOffset);

        TimeInterval GetDstAdjustedTimeInterval(
            string dateExpression, 
            TimeZoneInfo zone, 
            CultureInfo culture, 
            DateTimeOffset calculationDate);
    }
}
