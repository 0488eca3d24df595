// Stand-in for the maker's IonDataApi library: the alarm definitions of the in-memory store as the alarm viewer's alarm
// summary shows them (those AlarmDefinitionFactory gives for the filter, with a summary of their alarms).
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.Alarms.Data.Filters;

namespace IonDataApi.Core.Alarms.Data
{
    public partial class AlarmDefinitionLocalizationFactory
    {
        /// <summary>The definitions that meet the filter's conditions, last occurred first (never occurred last), up to its MaxResults.</summary>
        public IReadOnlyList<AlarmDefinitionDisplay> GetAlarmDefinitions(AlarmDefinitionFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            var definitions = AlarmDefinitionFactory.Instance.GetAlarmDefinitions(filter);
            lock (DataStore.SyncRoot)
            {
                var view = new StoreView();
                var displays = definitions.Select(d => AlarmDefinitionDisplay.Create(d, view))
                    .OrderByDescending(d => d.LastOccurrenceUtc ?? DateTime.MinValue)
                    .ThenBy(d => d.Id);
                return StoreView.Limit(displays, filter.MaxResults);
            }
        }

        /// <summary>The definition with the id (one whose source the store knows); null when none.</summary>
        public AlarmDefinitionDisplay GetAlarmDefinition(int alarmDefinitionId)
        {
            var definition = AlarmDefinitionFactory.Instance.GetAlarmDefinitions().FirstOrDefault(d => d.Id == alarmDefinitionId);
            if (definition == null)
            {
                return null;
            }
            lock (DataStore.SyncRoot)
            {
                return AlarmDefinitionDisplay.Create(definition, new StoreView());
            }
        }
    }
}
