/*
 * Groups readings by year, either pre-creating a range of numeric year bins or starting empty and
 * adding a bin for each new year as readings arrive.
 */
using System;
using System.Globalization;

namespace Framework.Common.Time.GroupingClasses
{
    public class YearBins : GroupingBinsBase
    {
        public YearBins(CultureInfo cultureInfo, IntervalType intervalType) : base(cultureInfo, intervalType) {}

        public YearBins(CultureInfo cultureInfo, IntervalType intervalType, int minYear, int maxYear) : base(cultureInfo, intervalType)
        {
            CreateNumericBins(minYear, maxYear);
        }

        public YearBins(CultureInfo cultureInfo, IntervalType intervalType, TimeZoneInfo timeZoneInfo, params DateTime[] dates) : base(cultureInfo, intervalType)
        {
            if (dates == null)
                throw new ArgumentNullException("dates");
            // An empty list leaves no bins; readings then create them on demand.
            if (dates.Length == 0)
                return;

            int minYear = int.MaxValue;
            int maxYear = int.MinValue;
            foreach (DateTime dateTime in dates)
            {
                // Each date is shifted for the interval type first: with IntervalEnding and a UTC
                // zone, a UTC-kind 2013-01-01 00:00 becomes 2012-12-31 23:59:59.998, so year 2012
                // opens the range.
                int year = AdjustForIntervalType(dateTime, timeZoneInfo).Year;
                if (year < minYear)
                    minYear = year;
                if (year > maxYear)
                    maxYear = year;
            }
            
            CreateNumericBins(minYear, maxYear);
        }

        protected override string DetermineBinName(DateTimeOffset dateTimeOffset)
        {
            return dateTimeOffset.Year.ToString(CultureInfo);
        }
    }
}
