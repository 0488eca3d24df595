namespace DraveDex.Cloud.Core.ExtractionProfile
{
    /// <summary>
    /// Parser for a portal tag key.
    /// </summary>
    public interface IExtractTagParser
    {
        /// <summary>
        /// Gets the platform.
        /// </summary>
        string Platform { get; }

        /// <summary>
        /// Attempts to set the key for the tag parser.
        /// If the key cannot be set, the values remain untouched (source/measure).
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns><b>true</b> is the key can be parsed, otherwise <b>false</b>.</returns>
        bool SetKey(string key);

        /// <summary>
        /// Sets the source and measure to the specified names.
        /// This flips the parser into source / measure mode where these items are concatenated
        /// into the key.
        /// </summary>
        /// <param name="source">The name of the source.</param>
        /// <param name="measure">The name of the measure.</param>
        void SetSourceMeasure(string source, string measure);

        /// <summary>
        /// Gets the source.
        /// </summary>
        string Source { get; }

        /// <summary>
        /// Gets the measure.
        /// </summary>
        string Measure { get; }

        /// <summary>
        /// Gets the key of the tag.
        /// </summary>
        string Key { get; }
    }
}
