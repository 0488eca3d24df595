namespace DraveDex.Cloud.Core.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Threading;

    /// <summary>Manages agent settings and publishes changes.</summary>
    public sealed class CloudAgentSettingsManager : IDisposable
    {
        private const string LOG_TARGET = "Cloud Settings Manager";

        private readonly ICloudAgentSettingProvider _settingProvider;
        private bool _loggedNoInstance;
        private readonly Timer _settingUpdateTimer;
        private readonly TimeSpan _settingUpdatePeriod = TimeSpan.FromMinutes(5);
        private readonly SingleMessageLogger _singleLogger = new SingleMessageLogger(LOG_TARGET);

        /// <summary>
        /// Snapshot of the provider. It is taken at construction and refreshed after each raised
        /// Changed. CheckSettings asks it whether the provider differs and raises Changed only
        /// then.
        /// </summary>
        private readonly ConfigurationState _state = new ConfigurationState();

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudAgentSettingsManager"/> class.
        /// </summary>
        /// <param name="settingProvider">The settings provider.</param>
        public CloudAgentSettingsManager(ICloudAgentSettingProvider settingProvider)
        {
            if (settingProvider == null)
            {
                throw new ArgumentNullException(nameof(settingProvider));
            }

            this._settingProvider = settingProvider;
            // Initial snapshot with no change lists, so values already present at startup are
            // never reported as changes.
            this._state.Update(this._settingProvider, null, null);

            // The key invariants of the timer are:
            //   The initial timer callback does not occur before the constructor has finished executing
            //      This is important because we don't want to call back for changes if the client has not subscribed to the Changed event fully.
            //   On each timeout, we will check the settings
            //   At the end of each timeout, we won't check the settings until the timeout is complete
            // We do this using the arguments to the timer implementation:
            //   The initial timeout is the update period
            //   The period is infinite, so the timer does not repeat on its own
            // At the end of the time out, we change the timer to the proper timeout
            this._settingUpdateTimer = new Timer(this.CheckSettings, null, this._settingUpdatePeriod, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Event raised when one or more settings are changed.
        /// WARNING:
        /// The listener is responsible for not updating configuration that will cause a stack overflow due to the
        /// infinite recursion.
        /// </summary>
        public event EventHandler<CloudSettingsChangedEventArgs> Changed;

        /// <summary>
        /// Attempts to get the value of the setting without throwing exceptions
        /// </summary>
        /// <typeparam name="T">The type of the setting.</typeparam>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="value">On output, the current value</param>
        /// <returns>True if the value was obtained from the settings provider</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool TryGetValue<T>(string settingName, out T value)
        {
            // The output stays default(T) on every failure path. Callers must check the return
            // value rather than rely on the output.
            value = default(T);

            try
            {
                var strValue = this._settingProvider.GetValue(settingName);
                if (strValue == null)
                {
                    return false;
                }

                if (typeof(T) == typeof(bool))
                {
                    value = (T)ToBoolean(strValue);
                }

                if (typeof(T) == typeof(int))
                {
                    value = (T)ToInt32(strValue);
                }

                if (typeof(T) == typeof(double))
                {
                    value = (T)ToDouble(strValue);
                }
                else
                {
                    value = (T)Convert.ChangeType(strValue, typeof(T));
                }

                return true;
            }
            catch (FormatException)
            {
            }
            catch (InvalidCastException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            catch (Exception)
            {
            }

            // Every provider or parse failure ends up here as false, and nothing is logged.
            return false;
        }

        /// <summary>
        /// Gets the value of the setting.
        /// This function ensures a value for the specified setting. If the setting does not exist or cannot
        /// be parsed into the specified type, the value returned is the specified default and the setting
        /// is set to the provided default if requested.
        /// </summary>
        /// <typeparam name="T">The type of the setting.</typeparam>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="setIfMissing">Determines if the default value is set in the settings provider if the setting does not exist</param>
        /// <returns>
        /// A valid value. The valid value is the value of the specified setting or the default
        /// provided if no setting exists or the setting cannot be cast to the specified type.
        /// If the setting is not present or not able to be parsed for the type, the settings provider
        /// is updated to use the default value for subsequent calls.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "3#")]
        public T GetValue<T>(string settingName, T defaultValue, bool setIfMissing)
        {
            T value;

            // A missing or unparsable value is replaced by defaultValue. With setIfMissing the
            // default is written back, which can raise Changed for that name.
            if (this.TryGetValue(settingName, out value) == false)
            {
                value = defaultValue;

                if (setIfMissing)
                {
                    this.SafeSetValue(settingName, value);
                }
            }

            return value;
        }

        /// <summary>
        /// Safely sets a value to the settings provider.
        /// This function suppresses all exceptions and returns a success/failure
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="value">The value to set.</param>
        /// <returns>True if the value was set</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool SafeSetValue(string settingName, object value)
        {
            try
            {
                this.SetValue(settingName, value);
                return true;
            }
            catch (Exception ex)
            {
                CloudLog.WriteVerbose(LOG_TARGET, $"Could not update setting {settingName}: {ex.Message}", ex);
            }

            return false;
        }

        /// <summary>
        /// Sets the value of a setting.
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="InvalidOperationException">If the setter did not work</exception>
        public void SetValue(string settingName, object value)
        {
            // Only the outermost guard on this thread raises Changed. A SetValue made from inside
            // a Changed handler stores the value but raises no nested event.
            using (var guard = new EventGuard())
            {
                // Values are stored as invariant-culture strings so the invariant parsers in
                // TryGetValue can read them back whatever the thread culture. For example, 1.5 is
                // stored as "1.5", never "1,5".
                var current = GetInvariantValue(value);
                this._settingProvider.SetValue(settingName, current);
                this.OnChange(guard, new[] { settingName }, null, null);
            }
        }

        /// <summary>
        /// Gets the value of the setting guaranteeing it to be between the minimum and maximum value (inclusive).
        /// This function ensures a value for the specified setting. The setting is written to the provided default
        /// value if it doesn't exist; the value is trimmed to be within the specified range and the setting is updated.
        /// </summary>
        /// <typeparam name="T">The type of the setting.</typeparam>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="minimumValue">The minimum value (inclusive).</param>
        /// <param name="maximumValue">The maximum value (inclusive).</param>
        /// <returns>A value that is constrained to the provided bounds</returns>
        public T GetValue<T>(string settingName, T defaultValue, T minimumValue, T maximumValue) where T : IComparable
        {
            var current = this.GetValue(settingName, defaultValue, true);

            // For non-nullable value types such as int, these null checks are always true.
            if (minimumValue != null && maximumValue != null && minimumValue.CompareTo(maximumValue) >= 0)
            {
                throw new ArgumentException("Minimum value must be less than maximum value.");
            }

            if (minimumValue != null)
            {
                if (current != null && current.CompareTo(minimumValue) < 0)
                {
                    current = minimumValue;
                    this.SetValue(settingName, current);
                }
            }

            if (maximumValue != null)
            {
                if (current != null && current.CompareTo(maximumValue) > 0)
                {
                    current = maximumValue;
                    this.SetValue(settingName, current);
                }
            }

            return current;
        }

        /// <summary>
        /// Saves the settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="source">The source for the settings.</param>
        /// <exception cref="ArgumentNullException"><paramref name="settings"/> is <b>null</b>.</exception>
        public void SaveSettings(IDictionary<string, string> settings, string source)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            using (var guard = new EventGuard())
            {
                // Changed is raised only if at least one entry was written, and it lists every key
                // passed in.
                if (this.InnerSaveSettings(settings, source) > 0)
                {
                    this.OnChange(guard, settings.Keys, null, null);
                }
            }
        }

        /// <summary>
        /// Saves the addresses.
        /// </summary>
        /// <param name="addresses">The addresses.</param>
        /// <param name="source">The source for the addresses.</param>
        /// <exception cref="ArgumentNullException"><paramref name="addresses"/> is <b>null</b>.</exception>
        public void SaveAddresses(IDictionary<string, string> addresses, string source)
        {
            if (addresses == null)
            {
                throw new ArgumentNullException(nameof(addresses));
            }

            using (var guard = new EventGuard())
            {
                if (this.InnerSaveAddresses(addresses, source) > 0)
                {
                    this.OnChange(guard, null, addresses.Keys, null);
                }
            }
        }

        /// <summary>
        /// Saves the tokens.
        /// </summary>
        /// <param name="tokens">The tokens.</param>
        /// <param name="source">The source for the tokens.</param>
        /// <exception cref="ArgumentNullException"><paramref name="tokens"/> is <b>null</b>.</exception>
        public void SaveTokens(IDictionary<string, string> tokens, string source)
        {
            if (tokens == null)
            {
                throw new ArgumentNullException(nameof(tokens));
            }

            using (var guard = new EventGuard())
            {
                if (this.InnerSaveTokens(tokens, source) > 0)
                {
                    this.OnChange(guard, null, null, tokens.Keys);
                }
            }
        }

        /// <summary>
        /// Saves the configuration.
        /// Reports the changed settings for all updates
        /// </summary>
        /// <param name="settings">Configuration settings.</param>
        /// <param name="addresses">Configuration addresses.</param>
        /// <param name="tokens">Configuration tokens.</param>
        /// <param name="source">The source of the settings</param>
        public void SaveConfiguration(IDictionary<string, string> settings, IDictionary<string, string> addresses, IDictionary<string, string> tokens, string source)
        {
            // This outer guard owns the thread, so the three inner saves raise no events of their
            // own. One combined Changed is raised at the end if any dictionary was non-empty. Null
            // dictionaries are treated as empty.
            using (var guard = new EventGuard())
            {
                settings = settings ?? new Dictionary<string, string>();
                addresses = addresses ?? new Dictionary<string, string>();
                tokens = tokens ?? new Dictionary<string, string>();

                this.SaveSettings(settings, source);
                this.SaveAddresses(addresses, source);
                this.SaveTokens(tokens, source);

                if (settings.Count + addresses.Count + tokens.Count > 0)
                {
                    this.OnChange(guard, settings.Keys, addresses.Keys, tokens.Keys);
                }
            }
        }

        /// <summary>
        /// Collects the configuration.
        /// </summary>
        /// <param name="settings">The collection of settings.</param>
        /// <param name="addresses">The collection of addresses.</param>
        /// <param name="tokenNames">The list of token names.</param>
        public void CollectConfiguration(IDictionary<string, string> settings, IDictionary<string, string> addresses, IList<string> tokenNames)
        {
            // Null collections are skipped. Entries are appended with Add, so a Dictionary that
            // already holds a listed key throws.
            if (tokenNames != null)
            {
                foreach (var tokenName in this._settingProvider.ListTokens())
                {
                    tokenNames.Add(tokenName);
                }
            }

            if (settings != null)
            {
                foreach (var setting in this._settingProvider.ListSettings())
                {
                    settings.Add(setting);
                }
            }

            if (addresses != null)
            {
                foreach (var setting in this._settingProvider.ListAddresses())
                {
                    addresses.Add(setting);
                }
            }
        }

        /// <summary>
        /// Execute the On Change event handler in a thread safe manner.
        /// </summary>
        /// <param name="guard">The guard against recursing callback.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="addresses">The addresses.</param>
        /// <param name="tokens">The tokens.</param>
        private void OnChange(EventGuard guard, IEnumerable<string> settings, IEnumerable<string> addresses, IEnumerable<string> tokens)
        {
            if (guard == null)
            {
                throw new ArgumentNullException(nameof(guard));
            }

            // With no subscribers the method returns here, and the snapshot is not refreshed
            // either.
            if (this.Changed == null)
            {
                return;
            }

            // Nested calls on the owning thread return here, leaving the event to the outermost
            // caller.
            if (guard.IsOwner == false)
            {
                return;
            }

            // The event arguments take tokens before addresses, unlike this method's parameter
            // order.
            this.Changed(this, new CloudSettingsChangedEventArgs(settings?.ToList(), tokens?.ToList(), addresses?.ToList()));

            // Refreshed after the handlers run, so changes they made are absorbed and not reported
            // again by CheckSettings.
            this._state.Update(this._settingProvider, null, null);
        }

        /// <summary>
        /// Checks the settings for any changes since the last call to this function.
        /// </summary>
        /// <param name="state">The state.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void CheckSettings(object state)
        {
            // Runs on a thread-pool thread. Every exception is caught, because one escaping a
            // timer callback would end the process.
            try
            {
                var changed = new List<string>();
                var addresses = new List<string>();

                if (this._state.Update(this._settingProvider, changed, addresses))
                {
                    using (var guard = new EventGuard())
                    {
                        this.OnChange(guard, changed, addresses, new List<string>());
                    }
                }
            }
            catch (Exception ex)
            {
                this._singleLogger.WriteInformation($"Problem updating settings: {ex.Message}", ex);
            }

            // Once the timer is disposed, Change throws ObjectDisposedException, and that is
            // ignored so a callback already in progress ends quietly.
            try
            {
                this._settingUpdateTimer.Change(this._settingUpdatePeriod, Timeout.InfiniteTimeSpan);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Saves the tokens.
        /// </summary>
        /// <param name="tokens">The tokens.</param>
        /// <param name="source">The source for the operation.</param>
        /// <returns>The number of tokens that were saved</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private int InnerSaveTokens(IDictionary<string, string> tokens, string source)
        {
            var count = 0;
            var suffix = BuildLogSuffixFromSource(source);
            // "none" names the entry in the failure log when the loop fails before reaching its
            // first item.
            var current = new KeyValuePair<string, string>("none", string.Empty);

            try
            {
                // Stops at the first failure. Entries before it stay written and are counted, and
                // later ones are skipped.
                foreach (var token in tokens)
                {
                    current = token;

                    this._settingProvider.SetAccessToken(token.Key, token.Value);

                    count++;

                    CloudLog.WriteInformation(LOG_TARGET, $"Updated token '{token.Key}'{suffix}.");
                }
            }
            catch (InvalidOperationException ioe)
            {
                // All three save methods pass the same _loggedNoInstance flag, so they share one
                // logged state for this warning.
                this._singleLogger.WriteWarning(ref this._loggedNoInstance, ioe.Message, ioe);
            }
            catch (Exception ex)
            {
                // Only the key is logged here, never the token value.
                CloudLog.WriteVerbose(LOG_TARGET, $"Could not update token '{current.Key}'.", ex);
            }

            return count;
        }

        /// <summary>
        /// Saves the settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="source">The source for the operation.</param>
        /// <returns>The number of settings that were saved</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private int InnerSaveSettings(IDictionary<string, string> settings, string source)
        {
            var count = 0;
            var suffix = BuildLogSuffixFromSource(source);
            var current = new KeyValuePair<string, string>("none", string.Empty);

            try
            {
                foreach (var setting in settings)
                {
                    current = setting;

                    this._settingProvider.SetValue(setting.Key, setting.Value);

                    count++;

                    CloudLog.WriteInformation(LOG_TARGET, $"Updated setting '{setting.Key}' to '{setting.Value}'{suffix}.");
                }
            }
            catch (InvalidOperationException ioe)
            {
                this._singleLogger.WriteWarning(ref this._loggedNoInstance, ioe.Message, ioe);
            }
            catch (Exception ex)
            {
                CloudLog.WriteVerbose(LOG_TARGET, $"Could not update address '{current.Key}' to '{current.Value}'.", ex);
            }
            
            return count;
        }

        /// <summary>
        /// Saves the addresses.
        /// </summary>
        /// <param name="addresses">The addresses.</param>
        /// <param name="source">The source for the operation.</param>
        /// <returns>The number of addresses that were saved</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private int InnerSaveAddresses(IDictionary<string, string> addresses, string source)
        {
            var count = 0;
            var suffix = BuildLogSuffixFromSource(source);
            var current = new KeyValuePair<string, string>("none", string.Empty);

            try
            {
                foreach (var address in addresses)
                {
                    current = address;

                    this._settingProvider.SetAddress(address.Key, address.Value);

                    count++;

                    CloudLog.WriteInformation(LOG_TARGET, $"Updated address '{address.Key}' to '{address.Value}'{suffix}.");
                }
            }
            catch (InvalidOperationException ioe)
            {
                this._singleLogger.WriteWarning(ref this._loggedNoInstance, ioe.Message, ioe);
            }
            catch (Exception ex)
            {
                CloudLog.WriteVerbose(LOG_TARGET, $"Could not update address '{current.Key}' to '{current.Value}'.", ex);
            }

            return count;
        }

        /// <summary>
        /// Build the log suffix from a source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>The log suffix</returns>
        private static string BuildLogSuffixFromSource(string source)
        {
            // A null or whitespace source gives an empty suffix. For example, "cloud" gives " from
            // cloud".
            if (string.IsNullOrWhiteSpace(source))
            {
                return string.Empty;
            }

            return $" from {source}";
        }

        /// <summary>
        /// Convert the value to an invariant string. This conversion eliminates
        /// issues with localization of the output strings from the getter
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The invariant string value</returns>
        private static string GetInvariantValue(object value)
        {
            if (value == null)
            {
                return null;
            }

            // Strings are checked before the numeric tests, so numeric-looking strings are stored
            // unchanged rather than reformatted.
            if (value is string)
            {
                return value.ToString();
            }

            if (value is bool)
            {
                return ((bool)value).ToString(CultureInfo.InvariantCulture);
            }

            // Any value whose invariant text parses as an int is stored through Convert.ToInt32.
            // For example, 42L becomes "42" and the double 3.0 becomes "3", while 1.5 falls
            // through to the double branch.
            if (IsInteger(value))
            {
                return Convert.ToInt32(value).ToString(CultureInfo.InvariantCulture);
            }

            if (IsDouble(value))
            {
                return Convert.ToDouble(value).ToString(CultureInfo.InvariantCulture);
            }

            return value.ToString();
        }

        /// <summary>
        /// Determines whether the value can be converted to an integer.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns><b>true</b> if the value can be converted to a integer, otherwise <b>false</b>.</returns>
        private static bool IsInteger(object value)
        {
            if (value == null)
            {
                return false;
            }

            int intValue;
            return int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out intValue);
        }

        /// <summary>
        /// Determines whether the value can be converted to a double.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns><b>true</b> if the value can be converted to a double, otherwise <b>false</b>.</returns>
        private static bool IsDouble(object value)
        {
            if (value == null)
            {
                return false;
            }

            double doubleValue;
            return double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out doubleValue);
        }

        /// <summary>
        /// Parses the string value into a boolean.
        /// </summary>
        /// <param name="value">The set value.</param>
        /// <returns>The parsed boolean value.</returns>
        /// <exception cref="FormatException">If the value cannot be parsed</exception>
        private static object ToBoolean(string value)
        {
            // Accepts "true" or "false" in any letter case, with surrounding whitespace ignored.
            // Anything else throws FormatException, which TryGetValue reports as false.
            return bool.Parse(value);
        }

        /// <summary>
        /// Parses the string value into a integer.
        /// </summary>
        /// <param name="value">The set value.</param>
        /// <returns>The parsed integer value.</returns>
        /// <exception cref="FormatException">If the value cannot be parsed by the invariant culture conventions</exception>
        private static object ToInt32(string value)
        {
            // Uses the default integer style, so thousands separators and decimal points are
            // rejected. For example, "1,000" fails.
            return int.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the string value into a double.
        /// </summary>
        /// <param name="value">The set value.</param>
        /// <returns>The parsed double value.</returns>
        /// <exception cref="FormatException">If the value cannot be parsed by the invariant culture conventions</exception>
        private static object ToDouble(string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Frees, releases, or resets unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Stops the polling timer only. A callback already running still finishes, and its
            // attempt to re-arm the timer is ignored.
            this._settingUpdateTimer.Dispose();
        }

        /// <summary>
        /// Guards the callback of the changed events to ensure that the configuration is updated on the
        /// root event and not recursively.
        /// </summary>
        /// <remarks>
        /// This class is used to fix the problem where a callback that is subscribing to <see cref="CloudAgentSettingsManager.Changed"/>, also
        /// calls an Update function on the CloudAgentSettingsManager.  The guard forces the Update to occur after the
        /// callback has completed processing
        /// </remarks>
        private sealed class EventGuard : IDisposable
        {
            /// <summary>
            /// Ownership is per thread. Saves on different threads each raise their own events, and
            /// only re-entry on the same thread is suppressed.
            /// </summary>
            [ThreadStatic]
            private static object _ownerToken;

            private readonly object _token;

            /// <summary>
            /// Initializes a new instance of the <see cref="EventGuard"/> class.
            /// </summary>
            public EventGuard()
            {
                this._token = new object();
                // Only the first guard on a thread takes ownership. Nested guards never own, and
                // their Dispose leaves the owner in place.
                if (_ownerToken == null)
                {
                    _ownerToken = this._token;
                }
            }

            /// <summary>
            /// Releases the ownership of the critical section.
            /// </summary>
            public void Dispose()
            {
                if (this.IsOwner)
                {
                    _ownerToken = null;
                }
            }

            /// <summary>
            /// Gets a value indicating whether the current call is the owner of the critical section.
            /// </summary>
            public bool IsOwner => this._token == _ownerToken;
        }
    }
}
