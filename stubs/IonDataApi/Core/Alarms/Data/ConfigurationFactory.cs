// Stand-in for the maker's IonDataApi library: the alarm framework's settings in the product database, kept in
// DataStore.Settings (name -> value, names without case).
using System;
using System.Globalization;

namespace IonDataApi.Core.Alarms.Data
{
    public class ConfigurationFactory
    {
        /// <summary>The setting the alarm processor sets once it has back-filled all events.</summary>
        public const string FullBackfillCompleteSetting = "AlarmProcessorHasCompletedFullBackfill";

        private static readonly ConfigurationFactory s_Instance = new ConfigurationFactory();

        public static ConfigurationFactory Instance => s_Instance;

        /// <summary>True once the setting "AlarmProcessorHasCompletedFullBackfill" is true (a Boolean, "true" or a non-zero number).</summary>
        public bool IsFullPQBacklogProcessingComplete()
        {
            object value;
            lock (DataStore.SyncRoot)
            {
                if (!DataStore.Settings.TryGetValue(FullBackfillCompleteSetting, out value) || value == null)
                {
                    return false;
                }
            }

            if (value is bool)
            {
                return (bool)value;
            }
            string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            bool flag;
            if (bool.TryParse(text, out flag))
            {
                return flag;
            }
            long number;
            return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) && number != 0;
        }

        /// <summary>Reads the settings again (the in-memory store is always current: nothing to read).</summary>
        public void LoadSettingValues(bool force)
        {
        }

        /// <summary>The setting as a whole number; the default when it is missing or not a number.</summary>
        public int GetSettingAsInt(string name, int defaultValue)
        {
            lock (DataStore.SyncRoot)
            {
                return DataStore.Settings.TryGetValue(name, out var value) && value != null &&
                       int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out var number)
                    ? number
                    : defaultValue;
            }
        }

        /// <summary>The setting "OldestConsideredPQEventTimeUtc": power quality events before it are not associated; DateTime.MinValue when unset.</summary>
        public DateTime GetOldestConsideredPQEventTimeUtc()
        {
            lock (DataStore.SyncRoot)
            {
                return DataStore.Settings.TryGetValue("OldestConsideredPQEventTimeUtc", out var value) && value != null
                    ? DateTime.SpecifyKind(Convert.ToDateTime(value, CultureInfo.InvariantCulture), DateTimeKind.Utc)
                    : DateTime.MinValue;
            }
        }

        /// <summary>How many sources the processors work on at once: the setting "MaxParallelismProcessing", else the processor count.</summary>
        public int MaxParallelismProcessing()
        {
            return GetSettingAsInt("MaxParallelismProcessing", Environment.ProcessorCount);
        }

        /// <summary>Sets (adds or replaces) the setting's value.</summary>
        public void SetSettingValue(string name, object value)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("A setting name is required.", nameof(name));
            }
            lock (DataStore.SyncRoot)
            {
                DataStore.Settings[name] = value;
            }
        }
    }
}
