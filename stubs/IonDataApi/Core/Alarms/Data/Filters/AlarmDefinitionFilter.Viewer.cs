// Stand-in for the maker's IonDataApi library: the conditions the alarm viewer adds to an alarm definition filter
// (sources, priority bands, alarm types, alarm activity in a time range); AlarmDefinitionFactory applies them with the
// others. Each condition given narrows the answer; a missing or empty list or a missing time is no condition.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IonDataApi.Core.IonSources.Data.Filters;

namespace IonDataApi.Core.Alarms.Data.Filters
{
    public partial class AlarmDefinitionFilter
    {
        /// <summary>Sources of the definitions; null for every source.</summary>
        [DataMember]
        public DeviceFilter DeviceFilter { get; set; } = new DeviceFilter();

        /// <summary>Teams whose devices the user wants; null for all the user's teams (the viewer narrows DeviceFilter with them).</summary>
        [DataMember]
        public List<Guid> TeamIds { get; set; }

        /// <summary>Priority bands the definition's priority must fall in.</summary>
        [DataMember]
        public List<PriorityRange> PriorityFilter { get; set; } = new List<PriorityRange>();

        /// <summary>Alarm types of the definitions' alarms (without case).</summary>
        [DataMember]
        public List<string> AlarmTypes { get; set; } = new List<string>();

        /// <summary>With EndTimeUtc: only definitions with an alarm active at some time from this time (UTC, included).</summary>
        [DataMember]
        public DateTime? StartTimeUtc { get; set; }

        /// <summary>With StartTimeUtc: only definitions with an alarm active at some time before this time (UTC).</summary>
        [DataMember]
        public DateTime? EndTimeUtc { get; set; }

        /// <summary>Most definitions the viewer gets (those last active); 0 or less for no limit.</summary>
        [DataMember]
        public int MaxResults { get; set; }

        private bool MatchesViewerConditions(AlarmDefinition definition)
        {
            if (DeviceFilter != null && !DeviceFilter.Matches(definition.Source))
            {
                return false;
            }
            if (!PriorityRange.Allows(PriorityFilter, definition.Priority))
            {
                return false;
            }
            if (AlarmTypes != null && AlarmTypes.Count > 0 && !AlarmTypes.Any(t => string.Equals(t, definition.Type, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }
            if (StartTimeUtc == null && EndTimeUtc == null)
            {
                return true;
            }

            lock (DataStore.SyncRoot)
            {
                return new StoreView().AlarmsOf(definition).Any(a => StoreView.IsActiveWithin(a, StartTimeUtc, EndTimeUtc));
            }
        }
    }
}
