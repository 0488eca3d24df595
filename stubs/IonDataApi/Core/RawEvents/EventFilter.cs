// Stand-in for the maker's IonDataApi library: which events the alarm viewer asks for
// (RawEventLocalizationFactory.GetRawEventDisplays). Bound by MVC from the viewer's JSON post. Each condition given
// narrows the answer; a missing or empty list, a missing time or flag is no condition.
using System;
using System.Collections.Generic;
using IonDataApi.Core.Alarms.Data.Filters;
using IonDataApi.Core.IonSources.Data.Filters;

namespace IonDataApi.Core.RawEvents
{
    public class EventFilter
    {
        /// <summary>Sources of the events.</summary>
        public DeviceFilter DeviceFilter { get; set; } = new DeviceFilter();

        /// <summary>Teams whose devices the user wants; null for all the user's teams (the viewer narrows DeviceFilter with them).</summary>
        public List<Guid> TeamIds { get; set; }

        /// <summary>Priority bands the event's priority must fall in.</summary>
        public List<PriorityRange> PriorityFilter { get; set; } = new List<PriorityRange>();

        /// <summary>Only events at or after this time (UTC).</summary>
        public DateTime? StartTimeUtc { get; set; }

        /// <summary>Only events before this time (UTC).</summary>
        public DateTime? EndTimeUtc { get; set; }

        /// <summary>Only pick-ups and drop-outs.</summary>
        public bool OnlyAlarmEvents { get; set; }

        /// <summary>Most events returned (the latest); 0 or less for no limit.</summary>
        public int MaxResults { get; set; }
    }
}
