// Stand-in for the maker's IonDataApi library: the incident processor's cache of the incidents of one incident
// definition (representation key).
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.Alarms.Data;
using IonDataApi.Core.Incidents.Data;

namespace IonDataApi.Core.Incidents
{
    public class IncidentDefinitionCache
    {
        private const int MaxCachedIncidents = 100000;
        private static int s_CachedIncidents;

        private readonly List<Incident> _incidents = new List<Incident>();

        /// <param name="representationKey">The definition's key.</param>
        /// <param name="isNew">True for a definition the processor made (as opposed to one read from the store).</param>
        public IncidentDefinitionCache(string representationKey, bool isNew)
        {
            RepresentationKey = representationKey;
            IsNew = isNew;
        }

        public string RepresentationKey { get; }

        public bool IsNew { get; }

        /// <summary>True while a bulk back-fill runs (set by the processor).</summary>
        public static bool BulkPerformanceOptions { get; private set; }

        public static void SetCachePerformanceOptions(bool bulk)
        {
            BulkPerformanceOptions = bulk;
        }

        public static bool IsCacheFull()
        {
            return s_CachedIncidents > MaxCachedIncidents;
        }

        public static void ResetCacheCounter()
        {
            s_CachedIncidents = 0;
        }

        public void AddIncident(Incident incident)
        {
            _incidents.Add(incident);
            s_CachedIncidents++;
            SortIncidents();
        }

        public void RemoveIncident(Incident incident)
        {
            _incidents.Remove(incident);
        }

        /// <summary>Removes the incident with the id; true when it was here.</summary>
        public bool PurgeFromCache(int incidentId)
        {
            return _incidents.RemoveAll(i => i.Id == incidentId) > 0;
        }

        public bool IsEmpty()
        {
            return _incidents.Count == 0;
        }

        public void SortIncidents()
        {
            _incidents.Sort((x, y) => x.StartTimeUtc.CompareTo(y.StartTimeUtc));
        }

        /// <summary>The incident the alarm is in, else the latest starting one whose grouping window it starts in; null when none.</summary>
        public Incident FindMatchingIncidentInstance(Alarm alarm)
        {
            return _incidents.FirstOrDefault(i => i.Holds(alarm))
                ?? _incidents.Where(i => i.IsInGroupingWindow(alarm)).OrderByDescending(i => i.StartTimeUtc).FirstOrDefault();
        }

        public IEnumerable<Incident> GetDirtyIncidents()
        {
            return _incidents.Where(i => i.IsDirty).ToList();
        }

        public void ClearInstances()
        {
            _incidents.Clear();
        }

        /// <summary>Lets go of the saved alarms the cached incidents hold (they read them from the store).</summary>
        public void ClearEventsFromIncidents()
        {
            foreach (var incident in _incidents.Where(i => !i.IsDirty))
            {
                incident.Alarms.Clear();
            }
        }
    }
}
