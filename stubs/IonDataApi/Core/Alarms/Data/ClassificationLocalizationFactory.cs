// Stand-in for the maker's IonDataApi library: the alarm and incident types (classifications) the alarm viewer offers
// as categories, with the names they are shown with: the alarm framework's own types, the classifications of the store's
// table "dbo.StringClassification" and the types of the store's alarms, definitions and incidents. The framework's types
// have English names; any other type is named from its code ("ALM_OVER_VOLTAGE" gives "Over Voltage", in the current UI
// culture's title case).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IonDataApi.Core.Alarms.AlarmTypes;
using IonDataApi.Core.Alarms.AlarmTypes.PowerQuality;
using IonDataApi.Core.Incidents.Data;

namespace IonDataApi.Core.Alarms.Data
{
    /// <summary>A type and the name it is shown with.</summary>
    public class ClassificationDisplay
    {
        /// <summary>The type's code, e.g. "ALM_SAG".</summary>
        public string Type { get; set; }

        public string DisplayName { get; set; }
    }

    public class ClassificationLocalizationFactory
    {
        private static readonly Dictionary<string, string> s_Names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "ALM_GENERIC", "Generic" },
            { SetpointAlarm.TypeName, "Setpoint" },
            { "ALM_SAG", "Sag" },
            { "ALM_SWELL", "Swell" },
            { "ALM_TRANSIENT", "Transient" },
            { "ALM_INTERRUPTION", "Interruption" },
            { "ALM_PQ_UNKNOWN", "Power Quality (Unknown)" },
            { LooseDropoutEventAlarm.TypeName, "Unassociated Drop-out" },
            { GenericIncident.TypeName, "Generic" },
            { PowerQualityIncident.TypeName, "Power Quality" },
        };

        private static readonly string[] s_AlarmTypes =
        {
            "ALM_GENERIC", SetpointAlarm.TypeName, "ALM_SAG", "ALM_SWELL", "ALM_TRANSIENT", "ALM_INTERRUPTION", "ALM_PQ_UNKNOWN", LooseDropoutEventAlarm.TypeName
        };

        private static readonly string[] s_IncidentTypes = { GenericIncident.TypeName, PowerQualityIncident.TypeName };

        public static ClassificationLocalizationFactory Instance { get; } = new ClassificationLocalizationFactory();

        /// <summary>The alarm types, by name.</summary>
        public List<ClassificationDisplay> GetAlarmClassificationData()
        {
            var types = new List<string>(s_AlarmTypes);
            lock (DataStore.SyncRoot)
            {
                foreach (var row in DataStore.Rows("dbo.StringClassification"))
                {
                    if (row.TryGetValue("Classification", out var classification) && classification != null)
                    {
                        types.Add(Convert.ToString(classification, CultureInfo.InvariantCulture));
                    }
                }
                types.AddRange(DataStore.Alarms.Where(a => a != null).Select(a => a.Type));
                types.AddRange(DataStore.AlarmDefinitions.Where(d => d != null).Select(d => d.Type));
            }
            return Displays(types, GetAlarmTypeDisplayName);
        }

        /// <summary>The incident types, by name.</summary>
        public List<ClassificationDisplay> GetIncidentClassificationData()
        {
            var types = new List<string>(s_IncidentTypes);
            lock (DataStore.SyncRoot)
            {
                types.AddRange(DataStore.Incidents.Where(i => i != null && !i.IsDeleted).Select(i => i.Type));
            }
            return Displays(types, GetIncidentTypeDisplayName);
        }

        /// <summary>The name an alarm type is shown with.</summary>
        public string GetAlarmTypeDisplayName(string type)
        {
            return NameOf(type, "ALM_");
        }

        /// <summary>The name an incident type is shown with.</summary>
        public string GetIncidentTypeDisplayName(string type)
        {
            return NameOf(type, "INC_");
        }

        private static List<ClassificationDisplay> Displays(IEnumerable<string> types, Func<string, string> name)
        {
            return types.Where(t => !string.IsNullOrWhiteSpace(t))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(t => new ClassificationDisplay { Type = t, DisplayName = name(t) })
                .OrderBy(c => c.DisplayName, StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(c => c.Type, StringComparer.Ordinal)
                .ToList();
        }

        private static string NameOf(string type, string prefix)
        {
            if (string.IsNullOrWhiteSpace(type))
            {
                return string.Empty;
            }
            if (s_Names.TryGetValue(type, out var name))
            {
                return name;
            }

            string words = type.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? type.Substring(prefix.Length) : type;
            words = words.Replace('_', ' ').Trim();
            if (words.Length == 0)
            {
                return type;
            }
            TextInfo text = CultureInfo.CurrentUICulture.TextInfo;
            return text.ToTitleCase(text.ToLower(words));
        }
    }
}
