namespace DraveDex.Cloud.Core.ExtractionProfile
{
    /// <summary>
    /// Tag (or item) being extracted from a data connection portal.
    /// </summary>
    public interface IExtractTag
    {
        /// <summary>
        /// Gets the key for the tag.
        /// </summary>
        string Key { get; }
    }
}
