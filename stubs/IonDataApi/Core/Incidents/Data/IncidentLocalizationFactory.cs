// Stand-in for the maker's IonDataApi library: the incidents of the in-memory store (DataStore.Incidents, not marked
// deleted; their alarms are those that name them) as the alarm viewer shows them, newest first (start time, then id).
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.Alarms.Data.Filters;

namespace IonDataApi.Core.Incidents.Data
{
    public class IncidentLocalizationFactory
    {
        /// <summary>The incidents that meet the filter's conditions, up to its MaxResults.</summary>
        public IReadOnlyList<IncidentDisplay> GetIncidentDisplays(IncidentFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            lock (DataStore.SyncRoot)
            {
                var view = new StoreView();
                var incidents = DataStore.Incidents
                    .Where(i => i != null && !i.IsDeleted && Matches(filter, i, view))
                    .OrderByDescending(i => i.StartTimeUtc)
                    .ThenByDescending(i => i.Id);
                return StoreView.Limit(incidents, filter.MaxResults).Select(i => IncidentDisplay.Create(i, view)).ToList();
            }
        }

        /// <summary>The incident with the id; null when the store has none (or it is marked deleted).</summary>
        public IncidentDisplay GetIncidentDisplay(int incidentId)
        {
            lock (DataStore.SyncRoot)
            {
                var view = new StoreView();
                var incident = view.IncidentWithId(incidentId);
                return incident == null ? null : IncidentDisplay.Create(incident, view);
            }
        }

        private static bool Matches(IncidentFilter filter, Incident incident, StoreView view)
        {
            if (filter.DeviceFilter != null && !filter.DeviceFilter.Matches(incident.Source))
            {
                return false;
            }
            if (!PriorityRange.Allows(filter.PriorityFilter, incident.Priority))
            {
                return false;
            }
            if (filter.IncidentTypes != null && filter.IncidentTypes.Count > 0 &&
                !filter.IncidentTypes.Any(t => string.Equals(t, incident.Type, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }
            DateTime end = incident.IsActive ? DateTime.MaxValue : incident.EndTimeUtc;
            bool inRange = filter.IncludeAllActivityWithinTimeRange
                ? StoreView.IsActiveWithin(incident.StartTimeUtc, end, filter.StartTimeUtc, filter.EndTimeUtc)
                : StoreView.IsWithin(incident.StartTimeUtc, filter.StartTimeUtc, filter.EndTimeUtc);
            if (!inRange)
            {
                return false;
            }
            if (filter.IsActive.HasValue && incident.IsActive != filter.IsActive.Value)
            {
                return false;
            }
            return !filter.IsAcknowledged.HasValue || view.AlarmsOfIncident(incident.Id).All(view.IsAcknowledged) == filter.IsAcknowledged.Value;
        }
    }
}
