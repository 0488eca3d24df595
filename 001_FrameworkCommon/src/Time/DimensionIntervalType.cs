namespace Framework.Common.Time
{
    /// <summary>
    /// Identifies the interval type attribute of a dimension instance time range.
    /// </summary>
    public enum DimensionIntervalType
    {
        /// <summary>
        /// Interval ending.
        /// </summary>
        IntervalEnding,

        /// <summary>
        /// Interval beginning.
        /// </summary>
        IntervalBeginning
    }
}
