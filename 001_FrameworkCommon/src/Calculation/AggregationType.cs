namespace Framework.Common.Calculation
{
    /// <summary>
    /// Identifies what functions we will add to the HierarchyRequest
    /// </summary>
    public enum AggregationType
    {
        /// <summary>
        /// None, GroupByUniqueValues and StdevAverageSum map to no aggregate name in DataRequest,
        /// so none of them adds an aggregate field.
        /// </summary>
        None,
        GroupByUniqueValues,
        Min,
        Max,
        Sum,
        Count,
        Average,
        Midrange,
        StandardDeviation,

        /// <summary>
        /// The standard deviation, average and sum together.
        /// </summary>
        StdevAverageSum
    }
}
