// Stand-in for the maker's IonDataApi library: the alarm definitions of an incident's alarms, for the alarm viewer.
using System.Collections.Generic;
using System.Linq;

namespace IonDataApi.Core.Incidents
{
    public partial class IncidentFactory
    {
        /// <summary>The ids (ascending, each once) of the alarm definitions of the incident's alarms; empty when it has none.</summary>
        public List<int> GetIncidentUniqueAlarmDefinitionIds(int incidentId)
        {
            lock (DataStore.SyncRoot)
            {
                var view = new StoreView();
                return view.AlarmsOfIncident(incidentId)
                    .Select(view.DefinitionOf)
                    .Where(d => d != null)
                    .Select(d => d.Id)
                    .Distinct()
                    .OrderBy(id => id)
                    .ToList();
            }
        }
    }
}
