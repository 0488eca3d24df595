// Stand-in for the maker's IonDataApi library: the incidents of the in-memory store (DataStore.Incidents) and the
// incident types.
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.Alarms.Data;
using IonDataApi.Core.Incidents.Data;

namespace IonDataApi.Core.Incidents
{
    public partial class IncidentFactory
    {
        public static IncidentFactory Instance { get; } = new IncidentFactory();

        /// <summary>The types that take only some alarms (tried first).</summary>
        public IEnumerable<Incident> GetNonGenericConcreteIncidentTypes()
        {
            return new Incident[] { new PowerQualityIncident() };
        }

        /// <summary>The types that take any alarm.</summary>
        public IEnumerable<Incident> GetGenericConcreteIncidentTypes()
        {
            return new Incident[] { new GenericIncident() };
        }

        public static Incident CreateConcreteIncidentType(string type)
        {
            switch (type)
            {
                case PowerQualityIncident.TypeName:
                    return new PowerQualityIncident();
                case GenericIncident.TypeName:
                    return new GenericIncident();
                default:
                    return new Incident(type);
            }
        }

        /// <summary>One cache per incident definition (representation key) with its stored incidents.</summary>
        public IEnumerable<IncidentDefinitionCache> GetIncidentDefinitions()
        {
            lock (DataStore.SyncRoot)
            {
                return DataStore.Incidents.Where(i => !i.IsDeleted && i.RepresentationKey != null)
                    .GroupBy(i => i.RepresentationKey)
                    .Select(group =>
                    {
                        var cache = new IncidentDefinitionCache(group.Key, true);
                        foreach (var incident in group)
                        {
                            cache.AddIncident(incident);
                        }
                        return cache;
                    })
                    .ToList();
            }
        }

        /// <summary>Saves the incident (a new id for a new one) and makes it the incident of its alarms.</summary>
        public void Save(Incident incident)
        {
            lock (DataStore.SyncRoot)
            {
                if (incident.Id <= 0)
                {
                    incident.Id = StoreIds.Next(DataStore.Incidents, i => i.Id);
                }

                int index = DataStore.Incidents.FindIndex(i => i.Id == incident.Id);
                if (index >= 0)
                {
                    DataStore.Incidents[index] = incident;
                }
                else
                {
                    DataStore.Incidents.Add(incident);
                }

                foreach (var alarm in incident.Alarms)
                {
                    alarm.AssociatedIncidentId = incident.Id;
                    var stored = DataStore.Alarms.FirstOrDefault(a => a.Id == alarm.Id);
                    if (stored != null)
                    {
                        stored.AssociatedIncidentId = incident.Id;
                    }
                }
            }
        }

        /// <summary>
        /// Removes duplicate alarms (same source, key and start: the lowest id stays) and incidents that hold no alarm;
        /// alarms of an incident that is gone are left in none.
        /// </summary>
        public void CleanCorruptIncidentsAndAlarms()
        {
            lock (DataStore.SyncRoot)
            {
                var duplicates = DataStore.Alarms
                    .GroupBy(a => new { SourceId = a.Source?.SourceId, a.RepresentationKey, a.StartTimeUtc })
                    .SelectMany(group => group.OrderBy(a => a.Id).Skip(1))
                    .ToList();
                foreach (var alarm in duplicates)
                {
                    DataStore.Alarms.Remove(alarm);
                    DataStore.AlarmStates.RemoveAll(s => s.AlarmID == alarm.Id);
                    DataStore.RawEvents.Where(e => e.AlarmId == alarm.Id).ToList().ForEach(e => e.AlarmId = 0);
                }

                DataStore.Incidents.RemoveAll(i => DataStore.Alarms.All(a => a.AssociatedIncidentId != i.Id));
                foreach (var alarm in DataStore.Alarms.Where(a => a.AssociatedIncidentId > 0 && DataStore.Incidents.All(i => i.Id != a.AssociatedIncidentId)))
                {
                    alarm.AssociatedIncidentId = -1;
                }
            }
        }

        /// <summary>Removes the incidents marked deleted, and those whose alarms all went to other incidents; their alarms are left in none.</summary>
        public void ReapDeletedIncidents()
        {
            lock (DataStore.SyncRoot)
            {
                var reaped = DataStore.Incidents.Where(i => i.IsDeleted || DataStore.Alarms.All(a => a.AssociatedIncidentId != i.Id)).ToList();
                foreach (var incident in reaped)
                {
                    DataStore.Incidents.Remove(incident);
                    foreach (var alarm in DataStore.Alarms.Where(a => a.AssociatedIncidentId == incident.Id))
                    {
                        alarm.AssociatedIncidentId = -1;
                    }
                }
            }
        }
    }
}
