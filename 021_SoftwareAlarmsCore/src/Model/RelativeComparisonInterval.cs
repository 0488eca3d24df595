namespace SoftwareAlarms.Core.Model
{
    /// <summary>
    /// Time intervals for comparison
    /// </summary>
    public enum RelativeComparisonInterval
    {
        /// <summary>
        /// Raw value, no time interval.
        /// </summary>
        Raw = byte.MinValue,

        /// <summary>
        /// Minutes, every minute.
        /// </summary>
        Minutes,

        /// <summary>
        /// Hours, every hour.
        /// </summary>
        Hours,

        /// <summary>
        /// Days, every day.
        /// </summary>
        Days,

        /// <summary>
        /// Weeks, every week.
        /// </summary>
        Weeks,

        /// <summary>
        /// Months, every month.
        /// </summary>
        Months,

        /// <summary>
        /// Years, every year.
        /// </summary>
        Years,
    }
}
