// Stand-in for the maker's IonDataApi library: which acknowledgements the alarm viewer lists
// (AcknowledgementLocalizationFactory.GetAcknowledgementsForAlarmDefinition). Bound by MVC from the query string. Each
// condition given narrows the answer; an empty list or a missing time is no condition.
using System;
using System.Collections.Generic;

namespace IonDataApi.Core.Alarms.Data.Filters
{
    public class AcknowledgementFilter
    {
        /// <summary>Alarm definitions whose alarms were acknowledged.</summary>
        public List<int> AlarmDefinitionIds { get; set; } = new List<int>();

        /// <summary>Only acknowledgements made at or after this time (UTC).</summary>
        public DateTime? StartTimeUtc { get; set; }

        /// <summary>Only acknowledgements made before this time (UTC).</summary>
        public DateTime? EndTimeUtc { get; set; }

        /// <summary>Most acknowledgements returned (the latest); 0 or less for no limit.</summary>
        public int MaxResults { get; set; }
    }
}
