// Stand-in for SE.IONServices.DataProcessor.ProcessingRule: the stored data-processing rule and its JSON round trip.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SE.IONServices.DataProcessor
{
    /// <summary>
    /// A data-processing rule. Properties a subclass adds (e.g. an alarm rule's set point) survive
    /// being read as a plain ProcessingRule: they are kept as extension data and written back by Serialize,
    /// so Convert&lt;T&gt; can turn the plain rule into the subclass again.
    /// </summary>
    public class ProcessingRule
    {
        private const double VersionTolerance = 1e-9;

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        [JsonExtensionData]
        private IDictionary<string, JToken> _additionalData;

        public string RuleId { get; set; }

        public string RuleType { get; set; }

        public string DisplayName { get; set; }

        public bool IsEnabled { get; set; } = true;

        public string ScheduleId { get; set; }

        public double Version { get; set; }

        /// <summary>Update interval in seconds.</summary>
        public int UpdateInterval { get; set; }

        public DataInputMode UpdateDataInputMode { get; set; }

        public DataInputRollupInterval UpdateDataRollupInterval { get; set; }

        /// <summary>True when the rule's version equals <paramref name="version"/>.</summary>
        public bool IsVersion(double version)
        {
            return Math.Abs(Version - version) < VersionTolerance;
        }

        /// <summary>True when the rule's version is lower than <paramref name="version"/>.</summary>
        public bool IsOlderThan(double version)
        {
            return Version < version - VersionTolerance;
        }

        public static string Serialize(ProcessingRule rule)
        {
            if (rule == null)
                throw new ArgumentNullException(nameof(rule));

            return JsonConvert.SerializeObject(rule, rule.GetType(), Settings);
        }

        public static T Deserialize<T>(string json) where T : ProcessingRule
        {
            if (json == null)
                throw new ArgumentNullException(nameof(json));

            return JsonConvert.DeserializeObject<T>(json, Settings);
        }

        /// <summary>
        /// Returns a new instance of <typeparamref name="T"/> holding the data of <paramref name="rule"/>
        /// (including properties only the subclass knows); null for null.
        /// </summary>
        public static T Convert<T>(ProcessingRule rule) where T : ProcessingRule
        {
            if (rule == null)
                return null;

            return Deserialize<T>(Serialize(rule));
        }
    }
}
