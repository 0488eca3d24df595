// Stand-in for the maker's IonDataApi library: the alarm definitions of the in-memory store that a filter covers.
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.Alarms.Data;
using IonDataApi.Core.Alarms.Data.Filters;

namespace IonDataApi.Core.Alarms
{
    public partial class AlarmDefinitionFactory
    {
        /// <summary>The definitions (as GetAlarmDefinitions(DateTime) gives them) that meet the filter's conditions.</summary>
        public IReadOnlyCollection<AlarmDefinition> GetAlarmDefinitions(AlarmDefinitionFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }
            return GetAlarmDefinitions(filter.ChangedAfterUtc ?? DateTime.MinValue).Where(filter.Matches).ToList();
        }
    }
}
