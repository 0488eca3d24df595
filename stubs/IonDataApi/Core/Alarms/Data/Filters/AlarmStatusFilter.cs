// Stand-in for the maker's IonDataApi library: which alarms the alarm viewer's status banner counts
// (AlarmStatusLocalizationFactory.GetAlarmCounts): those of the devices, in the priority bands given.
using System.Collections.Generic;
using IonDataApi.Core.IonSources.Data.Filters;

namespace IonDataApi.Core.Alarms.Data.Filters
{
    public class AlarmStatusFilter
    {
        /// <summary>Sources of the alarms counted.</summary>
        public DeviceFilter DeviceFilter { get; set; } = new DeviceFilter();

        /// <summary>Priority bands; a missing or empty list is no condition.</summary>
        public List<PriorityRange> PriorityFilter { get; set; } = new List<PriorityRange>();
    }
}
