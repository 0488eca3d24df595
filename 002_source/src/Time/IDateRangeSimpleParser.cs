namespace Framework.Interfaces.Time
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Interprets a date range expression, such as "from startof (last hour) to startof (this hour)".
    /// </summary>
    public interface IDateRangeSimpleParser
    {
        TimeInterval InterpretDateRange(string dateRangeExpression);

        /// <summary>
        /// calculationDateUtc is passed in rather than read from the clock, so one expression can
        /// be evaluated against any chosen instant.
        /// </summary>
        TimeInterval InterpretDateRange(string dateRangeExpression, TimeZoneInfo timeZone, CultureInfo culture, DateTime calculationDateUtc);
    }
}
