namespace Framework.Common.Time.GroupingClasses
{
    /// <summary>
    /// Identifies how the interval should be identified
    /// </summary>
    public enum IntervalType
    {
        /// <summary>
        /// Do not statically set the interval type
        /// </summary>
        None,

        /// <summary>
        /// Leave the DateTime as is
        /// </summary>
        IntervalBeginning,

        /// <summary>
        /// Modify the DateTime into the beginning of the interval
        /// </summary>
        IntervalEnding
    }
}
