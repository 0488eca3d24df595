namespace Framework.Interfaces.CommonDataStructures
{
    /// <summary>
    /// Types of groups to utilize when grouping data.
    /// </summary>
    public enum Grouping
    {
        /// <summary>
        /// No grouping should occur and no special aggregation method is needed. This mimics the raw data request operation.
        /// </summary>
        None,

		/// <summary>
		/// The data should be grouped by time intervals. The data request IsMatch property represents
		/// the interval span by which to group.
		/// </summary>
		ByInterval,

        /// <summary>
        /// Data should be grouped by hour of day. The three caldendar widget value should specify which hour of the
        /// day to group by. Resultant dates should be taken from the first value within each group.
        /// </summary>
        ByHourOfDay,

        /// <summary>
        /// Data should be grouped by day of week. The three caldendar widget value should specify which day of the
        /// week to group by. Resultant dates should be taken from the first value within each group.
        /// </summary>
        ByDayOfWeek,

        /// <summary>
        /// Data should be grouped by day of month. The three caldendar widget value should specify which day of the
        /// month to group by. Resultant dates should be taken from the first value within each group.
        /// </summary>
        ByDayOfMonth,

        /// <summary>
        /// Data should be grouped by week of year. The three caldendar widget value should specify which week of the
        /// year to group by. Resultant dates should be taken from the first value within each group.
        /// </summary>
        ByWeekOfYear,

        /// <summary>
        /// Data should be grouped by month of year. The three caldendar widget value should specify which month of the
        /// year to group by. Resultant dates should be taken from the first value within each group.
        /// </summary>
        ByMonthOfYear,

        /// <summary>
        /// Data should be grouped by year. The three caldendar widget value should specify which year to group by.
        /// Resultant dates should be taken from the first value within each group.
        /// </summary>
        ByYear,

        /// <summary>
        /// Data should be grouped by week of month. The three caldendar widget value should specify which week of
        /// the month to group by. Resultant dates should be taken from the first value within each group.
        /// </summary>
        ByWeekOfMonth,

        /// <summary>
        /// Indicates no specific grouping was desired and that the system should return all data available for
        /// a given time range.
        /// </summary>
        AllData,

        /// <summary>
        /// Data should be grouped by absolute date. This grouping method is unique in that it does not aggregate the data;
        /// rather, it only returns the values which fall within the month and day specified.
        /// </summary>
        ByAbsoluteDayOfMonth,

        /// <summary>
        /// Data should be grouped in five minute intervals.
        /// </summary>
        FiveMinute,

        /// <summary>
        /// Data should be grouped in ten minute intervals.
        /// </summary>
        TenMinute,

        /// <summary>
        /// Data should be grouped in fifteen minute intervals.
        /// </summary>
        FifteenMinute
    }
}
