namespace Framework.Common.Calculation
{
    /// <summary>
    /// Details what type of column request this is.  This is used to determine how results are returned out of the process method for sorting and 
    /// combining other columns.
    /// </summary>
    public enum ColumnType
    {
        /// <summary>
        /// No Data is available.
        /// </summary>
        None,

        /// <summary>
        /// Any raw data value
        /// </summary>
        Data,

        /// <summary>
        /// The list of values for this column that comes from the Time Dimension.
        /// </summary>
        TimeDimension,

        /// <summary>
        /// When a column has performed a calculation on its data(usually need to to combine the results
        /// of another column
        /// </summary>
        Calculated,

        /// <summary>
        /// Used when returning the series of data that shows which columns appear in the result table.
        /// </summary>
        SeriesFilter,

        /// <summary>
        /// A timestamp, as commonly referenced in the CommonDataStructures (Timestamp). These timestamps are long values
        /// and contain a special property where the index can be positive, negative, or no index.
        /// </summary>
        Timestamp
    }
}
