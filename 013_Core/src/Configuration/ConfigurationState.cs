namespace DraveDex.Cloud.Core.Configuration
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Maintains state about the current configuration.
    /// This class is used to cache information about the configuration and determine if there have been changes
    /// </summary>
    public class ConfigurationState
    {
        /// <summary>
        /// settings that have been sent to this object.
        /// </summary>
        private readonly Dictionary<string, string> _settings = new Dictionary<string, string>();

        /// <summary>
        /// Addresses that have been sent to this object
        /// </summary>
        private readonly Dictionary<string, string> _addresses = new Dictionary<string, string>();

        /// <summary>
        /// Updates the cached configuration using the provider.
        /// </summary>
        /// <param name="provider">The configuration settings provider.</param>
        /// <param name="changedSettings">The changed settings.</param>
        /// <param name="changedAddresses">The changed addresses.</param>
        /// <returns>True if changes are found, false otherwise</returns>
        public bool Update(ICloudAgentSettingProvider provider, IList<string> changedSettings, IList<string> changedAddresses)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            // The non-short-circuit | makes both caches update and record changes even when
            // settings already changed.
            return UpdateStatus(this._settings, provider.ListSettings(), changedSettings)
                | UpdateStatus(this._addresses, provider.ListAddresses(), changedAddresses);
        }

        /// <summary>
        /// Updates the status information.
        /// </summary>
        /// <param name="cache">The cache to update</param>
        /// <param name="current">The current set of values.</param>
        /// <param name="changed">The list of changed items.  If no list is passed, nothing is recorded.</param>
        /// <returns>True if changes are found, false otherwise</returns>
        private static bool UpdateStatus(IDictionary<string, string> cache, IDictionary<string, string> current, IList<string> changed)
        {
            var found = false;

            foreach (var currentItem in current)
            {
                string cachedValue;

                // A new key or a different value counts as a change. Keys absent from current stay
                // cached and are never reported.
                if (!cache.TryGetValue(currentItem.Key, out cachedValue) ||
                    currentItem.Value != cachedValue)
                {
                    // changed may be null; the cache is still updated and the result still counts.
                    changed?.Add(currentItem.Key);

                    cache[currentItem.Key] = currentItem.Value;
                    found = true;
                }
            }

            // Example: cache {a:1}, current {a:1, b:2} gives changed [b] and returns true. A
            // second identical call returns false.
            return found;
        }
    }
}
