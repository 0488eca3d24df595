namespace Framework.Common.Time
{
    /// <summary>
    /// Both ends stay unparsed, unchecked text and are null until set.
    /// </summary>
    public class DateRangeDisplay
    {
        /// <summary>
        /// Start date as string
        /// </summary>
        public string StartDateText { get; set; }

        /// <summary>
        /// End date as string
        /// </summary>
        public string EndDateText { get; set; }
    }
}
