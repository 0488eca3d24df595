// Stand-in for the maker's IonDataApi library: the alarm definitions of the in-memory store (DataStore.AlarmDefinitions)
// whose source the store knows.
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.Alarms.Data;

namespace IonDataApi.Core.Alarms
{
    public partial class AlarmDefinitionFactory
    {
        public static AlarmDefinitionFactory Instance { get; } = new AlarmDefinitionFactory();

        public IReadOnlyCollection<AlarmDefinition> GetAlarmDefinitions()
        {
            return GetAlarmDefinitions(DateTime.MinValue);
        }

        /// <summary>The definitions added or changed after the time (UTC).</summary>
        public IReadOnlyCollection<AlarmDefinition> GetAlarmDefinitions(DateTime changedAfterUtc)
        {
            lock (DataStore.SyncRoot)
            {
                return DataStore.AlarmDefinitions
                    .Where(d => (changedAfterUtc == DateTime.MinValue || d.LastUpdatedUtc > changedAfterUtc) && d.RepresentationKey != null && d.Source != null)
                    .ToList();
            }
        }
    }
}
