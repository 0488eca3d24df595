namespace Framework.Interfaces.CommonDataStructures
{
    /// <summary>
    /// Types of aggregation methods supported.
    /// </summary>
    public enum AggregationMethod
    {
        /// <summary>
        /// No special aggregation should be done. This mimics the raw data request operation.
        /// </summary>
        None,

        /// <summary>
        /// A minimum value within a grouping should be computed.
        /// </summary>
        Minimum,

        /// <summary>
        /// A maximum value within a grouping should be computed.
        /// </summary>
        Maximum,

        /// <summary>
        /// A arithmetic mean should be computed for the values within a grouping.
        /// </summary>
        Average,

        /// <summary>
        /// The sum of all the values within a grouping should be computed.
        /// </summary>
        Sum,

        /// <summary>
        /// The value associated with the earliest timestamp within a grouping should be used.
        /// </summary>
        Earliest,

        /// <summary>
        /// The value associated with the latest timestamp within a grouping should be used.
        /// </summary>
        Latest
    }
}
