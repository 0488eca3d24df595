namespace DraveDex.Cloud.Core.ExtractionProfile
{
    /// <summary>
    /// Holds only a key, such as "measure@source" from SourceMeasureTagParser.
    /// </summary>
    public class SimpleExtractTag : IExtractTag
    {
        /// <summary>
        /// A unique key for the extraction tag.
        /// </summary>
        public string Key { get; set; }
    }
}
