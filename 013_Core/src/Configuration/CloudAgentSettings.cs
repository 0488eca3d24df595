namespace DraveDex.Cloud.Core.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    using Commands;

    /// <summary>
    /// Provides access to the agent settings
    /// </summary>
    public static class CloudAgentSettings
    {
        /// <summary>
        /// settings manager.
        /// </summary>
        private static CloudAgentSettingsManager _manager;

        /// <summary>
        /// Occurs when one or more settings values is changed.
        /// </summary>
        public static event EventHandler<CloudSettingsChangedEventArgs> Changed;

        /// <summary>
        /// Initializes the agent settings processing.
        /// </summary>
        /// <param name="settingProvider">The settings provider.</param>
        public static void Initialize(ICloudAgentSettingProvider settingProvider)
        {
            // Replaces any manager already in place, whether set by an earlier call or created
            // lazily by a getter, and rebinds the Changed relay to the new one.
            UpdateSettingProvider(settingProvider);
        }

        /// <summary>
        /// Gets the manager.
        /// </summary>
        /// <value>The manager.</value>
        private static CloudAgentSettingsManager Manager
        {
            get
            {
                // Reached only through GetValue, SetValue, CollectConfiguration and
                // SaveConfiguration. TryGetValue and SafeSetValue check the field directly, so
                // they never create this fallback.
                if (_manager == null)
                {
                    // The fallback provider reads app settings only. Its setters do nothing, and
                    // it lists no tokens or addresses.
                    UpdateSettingProvider(new ConfigurationManagerAgentSettings());
                }

                return _manager;
            }
        }

        /// <summary>
        /// Updates the setting provider.
        /// </summary>
        /// <param name="provider">The provider.</param>
        private static void UpdateSettingProvider(ICloudAgentSettingProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            // Unhooks the old manager so that, once replaced, it can no longer raise Changed
            // through this class.
            if (_manager != null)
            {
                _manager.Changed -= OnSettingsChanged;
            }

            _manager = new CloudAgentSettingsManager(provider);
            _manager.Changed += OnSettingsChanged;
        }

        /// <summary>
        /// Attempts to get the value of the setting without throwing exceptions
        /// </summary>
        /// <typeparam name="T">The type of the setting</typeparam>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="value">On output, the current value</param>
        /// <returns>True if the value was obtained from the settings provider</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool TryGetValue<T>(this string settingName, out T value)
        {
            value = default(T);

            // Before any manager exists, this returns false with the default value instead of
            // building the config-file fallback.
            if (_manager == null)
            {
                return false;
            }

            // Declared as an extension on string, so it can be called as name.TryGetValue(out v).
            return Manager.TryGetValue(settingName, out value);
        }

        /// <summary>
        /// Gets the value of the setting.
        /// This function ensures a value for the specified setting. If the setting does not exist or cannot
        /// be parsed into the specified type, the value returned is the specified default and the setting
        /// is set to the provided default.
        /// </summary>
        /// <typeparam name="T">The type of the setting</typeparam>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>A valid value of the provided type. The valid value is the value of the specified setting or the default
        /// provided if no setting exists or the setting cannot be cast to the specified type.
        /// If the setting is not present or not able to be parsed for the type,
        /// the settings provider is updated to use the default value for subsequent calls.</returns>
        public static T GetValue<T>(string settingName, T defaultValue)
        {
            // Defaults setIfMissing to true, so a missing or unparsable setting is written back as
            // the default.
            return GetValue(settingName, defaultValue, true);
        }

        /// <summary>
        /// Gets the value of the setting.
        /// This function ensures a value for the specified setting. If the setting does not exist or cannot
        /// be parsed into the specified type, the value returned is the specified default and the setting
        /// is set to the provided default if the setIfMissing is set.
        /// </summary>
        /// <typeparam name="T">The type of the setting</typeparam>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="setIfMissing">Determines if the default value is set in the settings provider if the setting does not exist</param>
        /// <returns>A valid value of the provided type. The valid value is the value of the specified setting or the default
        /// provided if no setting exists or the setting cannot be cast to the specified type.
        /// If the setting is not present or not able to be parsed for the type, and setIfMissing is <b>true</b> the settings provider
        /// is updated to use the default value for subsequent calls.</returns>
        public static T GetValue<T>(string settingName, T defaultValue, bool setIfMissing)
        {
            return Manager.GetValue(settingName, defaultValue, setIfMissing);
        }

        /// <summary>
        /// Safely sets a value to the settings provider.
        /// This function suppresses all exceptions and returns a success/failure
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="value">The value to set.</param>
        /// <returns>True if the value was set</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool SafeSetValue(string settingName, object value)
        {
            // Same early exit as TryGetValue: no manager means false, and no fallback manager is
            // created.
            if (_manager == null)
            {
                return false;
            }

            return Manager.SafeSetValue(settingName, value);
        }

        /// <summary>
        /// Sets the value of a setting.
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="InvalidOperationException">If the setter did not work</exception>
        public static void SetValue(string settingName, object value)
        {
            Manager.SetValue(settingName, value);
        }

        /// <summary>
        /// Collects the configuration.
        /// </summary>
        /// <param name="tokenNames">The list of token names.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="addresses">The addresses.</param>
        public static void CollectConfiguration(IList<string> tokenNames, IDictionary<string, string> settings, IDictionary<string, string> addresses)
        {
            // The manager takes these arguments in a different order (settings, addresses,
            // tokenNames) than this method.
            Manager.CollectConfiguration(settings, addresses, tokenNames);
        }

        /// <summary>
        /// Applies the update command configuration.
        /// </summary>
        /// <param name="command">The command.</param>
        public static void ApplyUpdateCommand(CloudCommand command)
        {
            var update = command as UpdateAgentConfigurationCommand;
            // Commands of any other type are ignored silently, with nothing saved and no error.
            if (update == null)
            {
                return;
            }

            var source = GetUpdateCommandSource(update);

            SaveConfiguration(update.Settings, update.Addresses, update.Tokens, source);
        }

        /// <summary>
        /// Saves the configuration.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="addresses">The addresses.</param>
        /// <param name="tokens">The tokens.</param>
        public static void SaveConfiguration(IDictionary<string, string> settings, IDictionary<string, string> addresses, IDictionary<string, string> tokens)
        {
            // No source description is given when saving directly rather than through an update
            // command.
            SaveConfiguration(settings, addresses, tokens, null);
        }

        /// <summary>
        /// Saves the configuration.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="addresses">The addresses.</param>
        /// <param name="tokens">The tokens.</param>
        /// <param name="source">The source for the settings.</param>
        public static void SaveConfiguration(IDictionary<string, string> settings, IDictionary<string, string> addresses, IDictionary<string, string> tokens, string source)
        {
            Manager.SaveConfiguration(settings, addresses, tokens, source);
        }

        /// <summary>
        /// Gets the value of the setting constrained to the minimum and maximum value (inclusive).
        /// </summary>
        /// <typeparam name="T">The type of the setting</typeparam>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="minimumValue">The minimum value.</param>
        /// <param name="maximumValue">The maximum value.</param>
        /// <returns>A value that is constrained to the provided bounds</returns>
        public static T GetValue<T>(string settingName, T defaultValue, T minimumValue, T maximumValue) where T : IComparable
        {
            return Manager.GetValue(settingName, defaultValue, minimumValue, maximumValue);
        }

        /// <summary>
        /// Called when the internal settings manager indicates settings have changed
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CloudSettingsChangedEventArgs"/> instance containing the event data.</param>
        private static void OnSettingsChanged(object sender, CloudSettingsChangedEventArgs e)
        {
            // Forwards the manager as sender. Handlers attached to this static event stay attached
            // when the provider is replaced.
            Changed?.Invoke(sender, e);
        }

        /// <summary>
        /// Gets the source name for configuration updates.
        /// </summary>
        /// <param name="command">The update command.</param>
        /// <returns>The name of the update source</returns>
        private static string GetUpdateCommandSource(CloudCommand command)
        {
            // For trigger "T" and correlation "7" this yields "'T' with correlation '7'". With
            // both null it yields an empty string.
            var trigger = command?.TriggerAction != null ? $"'{command.TriggerAction}'" : string.Empty;
            var correlation = command?.CorrelationId != null ? $" with correlation '{command.CorrelationId}'" : string.Empty;

            return $"{trigger}{correlation}";
        }
    }
}
