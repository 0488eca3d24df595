namespace DraveDex.Cloud.Core.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>Provides information on the names of the settings that have changed.</summary>
    public class CloudSettingsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloudSettingsChangedEventArgs"/> class.
        /// </summary>
        /// <param name="settings">The list of settings changed.</param>
        /// <param name="tokens">The list of tokens changed.</param>
        /// <param name="addresses">The list of addresses changed.</param>
        public CloudSettingsChangedEventArgs(IList<string> settings, IList<string> tokens, IList<string> addresses)
        {
            // A null list becomes empty, so the properties are never null. ReadOnlyCollection
            // wraps the caller's list rather than copying it.
            this.Settings = new ReadOnlyCollection<string>(settings ?? new string[0]);
            this.Tokens = new ReadOnlyCollection<string>(tokens ?? new string[0]);
            this.Addresses = new ReadOnlyCollection<string>(addresses ?? new string[0]);
        }

        /// <summary>
        /// Gets the settings changed.
        /// </summary>
        public ICollection<string> Settings { get; }

        /// <summary>
        /// Gets the addresses changed.
        /// </summary>
        public ICollection<string> Addresses { get; }

        /// <summary>
        /// Gets the tokens changed.
        /// </summary>
        public ICollection<string> Tokens { get; }

        /// <summary>
        /// Determines if any of the specified setting names have been updated
        /// </summary>
        /// <param name="names">The list of settings to check for.</param>
        /// <returns>true if any of the settings are in the updated list, false otherwise</returns>
        public bool AnySettingChanged(params string[] names)
        {
            // Calling with no names always returns false.
            return Contains(Settings, names);
        }

        /// <summary>
        /// Determines if any of the specified addresses have been updated
        /// </summary>
        /// <param name="names">The list of addresses to check for.</param>
        /// <returns>true if any of the addresses are in the updated list, false otherwise</returns>
        public bool AnyAddressChanged(params string[] names)
        {
            return Contains(Addresses, names);
        }

        /// <summary>
        /// Determines if any of the specified tokens have been updated
        /// </summary>
        /// <param name="names">The list of tokens to check for.</param>
        /// <returns>true if any of the tokens are in the updated list, false otherwise</returns>
        public bool AnyTokenChanged(params string[] names)
        {
            return Contains(Tokens, names);
        }

        /// <summary>
        /// Determines if any of the provided input collection contains one of the provide names
        /// </summary>
        /// <param name="input">The input collection.</param>
        /// <param name="names">A collection of names.</param>
        /// <returns>True if any of the names is in the input collection, otherwise <b>false</b>.</returns>
        private static bool Contains(IEnumerable<string> input, params string[] names)
        {
            // string.Equals here is ordinal and case-sensitive. Null names never match, and an
            // empty input collection gives false.
            return input.Any(s => names.Any(n => n?.Equals(s) ?? false));
        }
    }
}
