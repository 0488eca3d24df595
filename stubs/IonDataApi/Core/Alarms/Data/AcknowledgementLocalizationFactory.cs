// Stand-in for the maker's IonDataApi library: acknowledging, for the alarm viewer, the alarms of incidents or of alarm
// definitions (their states in DataStore.AlarmStates, through AcknowledgementFactory), and listing the acknowledgements
// made: one entry per definition and acknowledgement (user, comment, time), newest first.
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.Alarms.Data.Filters;

namespace IonDataApi.Core.Alarms.Data
{
    /// <summary>An acknowledgement of alarms of one alarm definition (returned as JSON).</summary>
    public class AcknowledgementDisplay
    {
        public int? AlarmDefinitionId { get; set; }

        public string UserName { get; set; }

        public string Comment { get; set; }

        public DateTime? TimestampUtc { get; set; }

        /// <summary>The alarms acknowledged.</summary>
        public List<int> AlarmIds { get; set; } = new List<int>();

        /// <summary>How many of their states were acknowledged.</summary>
        public int StateCount { get; set; }
    }

    public class AcknowledgementLocalizationFactory
    {
        /// <summary>Acknowledges every state not yet acknowledged of the alarms of the incidents; gives how many states it acknowledged.</summary>
        public int AcknowledgeAlarmsByIncidentId(List<int> incidentIds, string userName, string comment)
        {
            if (incidentIds == null)
            {
                throw new ArgumentNullException(nameof(incidentIds));
            }

            lock (DataStore.SyncRoot)
            {
                var view = new StoreView();
                return Acknowledge(incidentIds.Distinct().SelectMany(view.AlarmsOfIncident), view, userName, comment);
            }
        }

        /// <summary>Acknowledges every state not yet acknowledged of the alarms of the definitions; gives how many states it acknowledged.</summary>
        public int AcknowledgeAlarmsByAlarmDefinitionId(List<int> alarmDefinitionIds, string userName, string comment)
        {
            if (alarmDefinitionIds == null)
            {
                throw new ArgumentNullException(nameof(alarmDefinitionIds));
            }

            var wanted = new HashSet<int>(alarmDefinitionIds);
            lock (DataStore.SyncRoot)
            {
                var view = new StoreView();
                var alarms = DataStore.AlarmDefinitions.Where(d => d != null && wanted.Contains(d.Id)).SelectMany(view.AlarmsOf);
                return Acknowledge(alarms, view, userName, comment);
            }
        }

        /// <summary>The acknowledgements of the alarms of the filter's definitions (all definitions when it names none), up to its MaxResults.</summary>
        public IReadOnlyList<AcknowledgementDisplay> GetAcknowledgementsForAlarmDefinition(AcknowledgementFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            lock (DataStore.SyncRoot)
            {
                var view = new StoreView();
                var alarms = DataStore.Alarms.Where(a => a != null).GroupBy(a => a.Id).ToDictionary(g => g.Key, g => g.First());
                var acknowledged = DataStore.AlarmStates
                    .Where(s => s != null && s.IsAcknowledged && alarms.ContainsKey(s.AlarmID))
                    .Where(s => s.AcknowledgedTimeUtc == null && filter.StartTimeUtc == null && filter.EndTimeUtc == null ||
                                s.AcknowledgedTimeUtc != null && StoreView.IsWithin(s.AcknowledgedTimeUtc.Value, filter.StartTimeUtc, filter.EndTimeUtc))
                    .Select(s => new { State = s, DefinitionId = view.DefinitionOf(alarms[s.AlarmID])?.Id })
                    .Where(x => filter.AlarmDefinitionIds == null || filter.AlarmDefinitionIds.Count == 0 ||
                                x.DefinitionId.HasValue && filter.AlarmDefinitionIds.Contains(x.DefinitionId.Value));

                var displays = acknowledged
                    .GroupBy(x => new { x.DefinitionId, x.State.AcknowledgedBy, x.State.AcknowledgeComment, x.State.AcknowledgedTimeUtc })
                    .Select(g => new AcknowledgementDisplay
                    {
                        AlarmDefinitionId = g.Key.DefinitionId,
                        UserName = g.Key.AcknowledgedBy,
                        Comment = g.Key.AcknowledgeComment,
                        TimestampUtc = g.Key.AcknowledgedTimeUtc,
                        AlarmIds = g.Select(x => x.State.AlarmID).Distinct().OrderBy(id => id).ToList(),
                        StateCount = g.Count(),
                    })
                    .OrderByDescending(a => a.TimestampUtc ?? DateTime.MinValue)
                    .ThenBy(a => a.AlarmDefinitionId ?? 0);
                return StoreView.Limit(displays, filter.MaxResults);
            }
        }

        private static int Acknowledge(IEnumerable<Alarm> alarms, StoreView view, string userName, string comment)
        {
            var stateIds = alarms.SelectMany(a => view.StatesOf(a.Id)).Where(s => !s.IsAcknowledged).Select(s => s.Id).Distinct().ToList();
            AcknowledgementFactory.Instance.AcknowledgeAlarmsByStateId(stateIds, userName, comment);
            return stateIds.Count;
        }
    }
}
