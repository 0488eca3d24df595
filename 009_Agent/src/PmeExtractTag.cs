/*
 * Identifies one requested stream as a source and measurement pair with a text key of the form
 * "measurement@source". The two constructors with arguments either build the key from the parts or
 * split a key back into them. The parameterless constructor and public setters let deserializers
 * fill the properties directly.
 */
using System;
using DraveDex.Cloud.Core.ExtractionProfile;

namespace DraveDex.Cloud.Agent.Pme
{
    public class PmeExtractTag : IExtractTag
    {
        public const string EventLogMeasurement = "Device Event Log";
        public const string SourceSettingsMeasurement = "Source Settings";
        public const string BurstDataMeasurement = "Burst RMS Data";

        public PmeExtractTag()
        {

        }

        public PmeExtractTag(string source, string measurement)
        {
            if (string.IsNullOrWhiteSpace(source))
            {
                throw new ArgumentNullException("source");
            }
            if (string.IsNullOrWhiteSpace(measurement))
            {
                throw new ArgumentNullException("measurement");
            }
            Source = source;
            Measurement = measurement;
            Key = PmeExtractTag.GetKey(Source, Measurement);
        }

        /// <summary>
        /// Splits at the first '@'. An index below 1 means there is no '@' or nothing before it; an
        /// index at the last character means nothing follows it. For "Device Event Log@Meter1" the
        /// split is at 16, giving measurement "Device Event Log" and source "Meter1".
        /// </summary>
        public PmeExtractTag(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException("key");
            }
            int split = key.IndexOf('@');
            if (split < 1 || split >= key.Length - 1)
            {
                throw new FormatException("Key was not in the correct format: 'measurement@source'.");
            }
            Measurement = key.Substring(0, split);
            Source = key.Substring(split + 1);
            Key = PmeExtractTag.GetKey(Source, Measurement);
        }

        /// <summary>
        /// A tag from the parameterless constructor stays invalid until all three properties hold
        /// non-blank text.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(Key) && !string.IsNullOrWhiteSpace(Source) &&
                   !string.IsNullOrWhiteSpace(Measurement);
        }
        public string Source { get; set; }

        public string Measurement { get; set; }

        public string Key { get; set; }

        public override string ToString()
        {
            return Key;
        }

        public static string GetKey(string source, string measurement)
        {
            if (string.IsNullOrWhiteSpace(source))
            {
                throw new ArgumentNullException("source");
            }
            if (string.IsNullOrWhiteSpace(measurement))
            {
                throw new ArgumentNullException("measurement");
            }
            return string.Format("{0}@{1}", measurement, source);
        }
    }
}
