// Stand-in for the maker's IonDataApi library: which alarm types are power quality types, and the type a power
// quality event classifies its alarm as.
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.Alarms.Data;
using IonDataApi.Core.PQEvents;

namespace IonDataApi.Core.Alarms
{
    public static class PowerQualityHelper
    {
        internal static readonly IReadOnlyDictionary<PQEventType, string> AlarmTypes = new Dictionary<PQEventType, string>
        {
            { PQEventType.Sag, "ALM_SAG" },
            { PQEventType.Swell, "ALM_SWELL" },
            { PQEventType.Transient, "ALM_TRANSIENT" },
            { PQEventType.Interruption, "ALM_INTERRUPTION" },
        };

        /// <summary>The alarm type of the power quality event's type; ALM_PQ_UNKNOWN for an unknown one.</summary>
        public static string GetAlarmCategoryFromPQEvent(PQEventType eventType)
        {
            return AlarmTypes.TryGetValue(eventType, out var type) ? type : "ALM_PQ_UNKNOWN";
        }

        public static bool IsPowerQualityAlarm(Alarm alarm)
        {
            return alarm != null && (alarm.Type == "ALM_PQ_UNKNOWN" || AlarmTypes.Values.Contains(alarm.Type));
        }
    }
}
