// Stand-in for the maker's IonDataApi library: which alarm states a query covers (AlarmStateFactory). Each condition
// given narrows the answer; an empty or missing list, a missing time or a false flag is no condition. Sent to the
// provider engine, so it is a data contract.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IonDataApi.Core.Alarms.Data;

namespace IonDataApi.Core.Alarms.Data.Filters
{
    [DataContract]
    public class AlarmStateFilter
    {
        /// <summary>Ids of the alarms whose states are wanted.</summary>
        [DataMember]
        public List<int> AlarmIds { get; set; } = new List<int>();

        /// <summary>System names of the alarms' sources (without case).</summary>
        [DataMember]
        public List<string> SourceSystemNames { get; set; } = new List<string>();

        /// <summary>Only states at or after this time (UTC).</summary>
        [DataMember]
        public DateTime? StartTimeUtc { get; set; }

        /// <summary>Only states before this time (UTC).</summary>
        [DataMember]
        public DateTime? EndTimeUtc { get; set; }

        /// <summary>Only pick-ups (active states).</summary>
        [DataMember]
        public bool OnlyActive { get; set; }

        /// <summary>Only states not yet acknowledged.</summary>
        [DataMember]
        public bool OnlyUnacknowledged { get; set; }

        /// <summary>True when the state (of the alarm, null when the store has none) meets every condition.</summary>
        internal bool Matches(AlarmState state, Alarm alarm)
        {
            return (AlarmIds == null || AlarmIds.Count == 0 || AlarmIds.Contains(state.AlarmID))
                && (SourceSystemNames == null || SourceSystemNames.Count == 0 || (alarm != null && alarm.Source != null
                    && SourceSystemNames.Any(name => string.Equals(name, alarm.Source.SystemName, StringComparison.OrdinalIgnoreCase))))
                && (StartTimeUtc == null || state.TimestampUtc >= StartTimeUtc.Value)
                && (EndTimeUtc == null || state.TimestampUtc < EndTimeUtc.Value)
                && (!OnlyActive || state.IsActive)
                && (!OnlyUnacknowledged || !state.IsAcknowledged);
        }
    }
}
