namespace DraveDex.Cloud.Core.ExtractionProfile
{
    using System.Collections.Generic;

    /// <summary>
    /// The list of tags that should be extracted from a portal
    /// </summary>
    public interface IExtractionProfile
    {
        /// <summary>
        /// Determines whether the specified tag is requested.
        /// </summary>
        /// <param name="tag">The tag to check.</param>
        /// <returns><b>true</b> if the tag should be included in the extract, otherwise <b>false</b>.</returns>
        bool IsRequested(IExtractTag tag);

        /// <summary>
        /// Gets the list of  tags that are requested in the extraction profile.
        /// </summary>
        /// <returns>A collection of all the tags requested</returns>
        IEnumerable<IExtractTag> GetRequestedTags();
    }
}
