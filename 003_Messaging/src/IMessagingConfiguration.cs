namespace ValreNex.Messaging
{
    /// <summary>
    /// Defines a method by which the ValreNex.Messaging library can persist user configuration.
    /// </summary>
    public interface IMessagingConfiguration
    {
        /// <summary>
        /// Saves the specified <paramref name="value"/> for the specified <paramref name="key"/>
        /// name. Must not perform this operation asynchronously.
        /// </summary>
        void Save(string section, string key, string value);

        /// <summary>
        /// Reads the value of the specified <paramref name="key"/>.
        /// </summary>
        /// <returns>The value of the specified <paramref name="key"/>.</returns>
        string Read(string section, string key);
    }
}
