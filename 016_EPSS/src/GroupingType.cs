namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// The Grouping Type
    /// </summary>
    public enum GroupingType
    {
        /// <summary>
        /// Daily
        /// </summary>
        Daily,

        /// <summary>
        /// Weekly
        /// </summary>
        Weekly,

        /// <summary>
        /// Monthly
        /// </summary>
        Monthly,
    }
}
