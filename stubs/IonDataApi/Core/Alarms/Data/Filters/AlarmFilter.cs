// Stand-in for the maker's IonDataApi library: which alarms the alarm viewer asks for (AlarmLocalizationFactory.GetAlarms).
// Bound by MVC from the viewer's JSON post. Each condition given narrows the answer; a missing or empty list, a missing
// time or flag is no condition.
using System;
using System.Collections.Generic;
using IonDataApi.Core.IonSources.Data.Filters;

namespace IonDataApi.Core.Alarms.Data.Filters
{
    public class AlarmFilter
    {
        /// <summary>Sources of the alarms.</summary>
        public DeviceFilter DeviceFilter { get; set; } = new DeviceFilter();

        /// <summary>Teams whose devices the user wants; null for all the user's teams (the viewer narrows DeviceFilter with them).</summary>
        public List<Guid> TeamIds { get; set; }

        /// <summary>Priority bands the alarm's priority must fall in.</summary>
        public List<PriorityRange> PriorityFilter { get; set; } = new List<PriorityRange>();

        /// <summary>Alarm types (e.g. "ALM_SETPOINT", "ALM_SAG"; without case).</summary>
        public List<string> AlarmTypes { get; set; } = new List<string>();

        /// <summary>Start of the time range (UTC, included).</summary>
        public DateTime? StartTimeUtc { get; set; }

        /// <summary>End of the time range (UTC, excluded).</summary>
        public DateTime? EndTimeUtc { get; set; }

        /// <summary>False: an alarm must start in the time range; true: it must be active at some time in it.</summary>
        public bool IncludeAllActivityWithinTimeRange { get; set; }

        /// <summary>Only active (true) or only ended (false) alarms.</summary>
        public bool? IsActive { get; set; }

        /// <summary>Only acknowledged (true) or only unacknowledged (false) alarms.</summary>
        public bool? IsAcknowledged { get; set; }

        /// <summary>Most alarms returned (the latest started); 0 or less for no limit.</summary>
        public int MaxResults { get; set; }

        /// <summary>Whether each alarm carries its events.</summary>
        public bool IncludeEvents { get; set; }

        /// <summary>Whether each alarm carries its power quality event.</summary>
        public bool IncludePQEvents { get; set; }
    }
}
