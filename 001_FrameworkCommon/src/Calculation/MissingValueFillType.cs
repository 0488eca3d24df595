namespace Framework.Common.Calculation
{
    /// <summary>
    /// Identifies how missing values are filled.
    /// </summary>
    public enum MissingValueFillType
    {
        /// <summary>
        /// Missing values are left as nulls.
        /// </summary>
        NullValues,

        /// <summary>
        /// Missing values are filled with zero.
        /// </summary>
        ZeroValues,

        /// <summary>
        /// Missing values are filled with the last known value.
        /// </summary>
        LastKnownValue,

        /// <summary>
        /// Missing values are filled with another value.
        /// </summary>
        OtherValue
    }
}
