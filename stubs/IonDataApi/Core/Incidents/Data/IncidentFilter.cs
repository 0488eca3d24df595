// Stand-in for the maker's IonDataApi library: which incidents the alarm viewer asks for
// (IncidentLocalizationFactory.GetIncidentDisplays). Bound by MVC from the viewer's JSON post. Each condition given
// narrows the answer; a missing or empty list, a missing time or flag is no condition.
using System;
using System.Collections.Generic;
using IonDataApi.Core.Alarms.Data.Filters;
using IonDataApi.Core.IonSources.Data.Filters;

namespace IonDataApi.Core.Incidents.Data
{
    public class IncidentFilter
    {
        /// <summary>Sources of the incidents.</summary>
        public DeviceFilter DeviceFilter { get; set; } = new DeviceFilter();

        /// <summary>Teams whose devices the user wants; null for all the user's teams (the viewer narrows DeviceFilter with them).</summary>
        public List<Guid> TeamIds { get; set; }

        /// <summary>Priority bands the incident's priority (its highest alarm priority) must fall in.</summary>
        public List<PriorityRange> PriorityFilter { get; set; } = new List<PriorityRange>();

        /// <summary>Incident types (e.g. "INC_GENERIC", "INC_POWER_QUALITY"; without case).</summary>
        public List<string> IncidentTypes { get; set; } = new List<string>();

        /// <summary>Start of the time range (UTC, included).</summary>
        public DateTime? StartTimeUtc { get; set; }

        /// <summary>End of the time range (UTC, excluded).</summary>
        public DateTime? EndTimeUtc { get; set; }

        /// <summary>False: an incident must start in the time range; true: it must be active at some time in it.</summary>
        public bool IncludeAllActivityWithinTimeRange { get; set; }

        /// <summary>Only active (true) or only ended (false) incidents.</summary>
        public bool? IsActive { get; set; }

        /// <summary>Only incidents whose alarms are all acknowledged (true), or with one that is not (false).</summary>
        public bool? IsAcknowledged { get; set; }

        /// <summary>Most incidents returned (the latest started); 0 or less for no limit.</summary>
        public int MaxResults { get; set; }
    }
}
