// Stand-in for the maker's IonDataApi library: the alarms of the in-memory store (DataStore.Alarms, with their
// states in DataStore.AlarmStates and their definitions in DataStore.AlarmDefinitions), and the alarm types.
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.Alarms.AlarmTypes;
using IonDataApi.Core.Alarms.AlarmTypes.PowerQuality;
using IonDataApi.Core.Alarms.Data;
using IonDataApi.Core.RawEvents;

namespace IonDataApi.Core.Alarms
{
    public partial class AlarmFactory
    {
        public static AlarmFactory Instance { get; } = new AlarmFactory();

        /// <summary>The types whose alarms are told apart by their representation key alone.</summary>
        public IEnumerable<Alarm> GetUniqueRepresentationKeyConcreteAlarmTypes()
        {
            return new Alarm[] { new SetpointAlarm() }.Concat(PowerQualityTypes());
        }

        /// <summary>The types that classify events themselves, in the order they are tried (loose drop-outs last).</summary>
        public IEnumerable<Alarm> GetSelfClassifyingConcreteAlarmTypes()
        {
            return PowerQualityTypes().Concat(new Alarm[] { new SetpointAlarm(), new LooseDropoutEventAlarm() });
        }

        public static Alarm CreateConcreteAlarmType(string type)
        {
            return CreateConcreteAlarmType(type, -1);
        }

        /// <summary>A new, empty alarm of the type (a generic alarm for a type the framework does not know).</summary>
        public static Alarm CreateConcreteAlarmType(string type, int id)
        {
            Alarm alarm;
            if (type == SetpointAlarm.TypeName)
            {
                alarm = new SetpointAlarm();
            }
            else if (type == LooseDropoutEventAlarm.TypeName)
            {
                alarm = new LooseDropoutEventAlarm();
            }
            else
            {
                alarm = PowerQualityTypes().FirstOrDefault(t => t.Type == type) ?? new Alarm(type);
            }

            alarm.Id = id;
            return alarm;
        }

        /// <summary>The latest active alarm of the drop-out's source and effect that started before it, or null.</summary>
        public Alarm GetAlarmForUnassociatedDropout(RawEvent rawEvent)
        {
            lock (DataStore.SyncRoot)
            {
                return DataStore.Alarms
                    .Where(a => a.IsActive && a.Source != null && rawEvent.Source != null && a.Source.SourceId == rawEvent.Source.SourceId &&
                                string.Equals(a.Effect, rawEvent.Effect, StringComparison.OrdinalIgnoreCase) &&
                                a.StartTimeUtc <= rawEvent.TimestampUtc)
                    .OrderByDescending(a => a.StartTimeUtc)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Saves the alarm (a new id for a new one): its events are marked as its own, its states written (keeping their
        /// acknowledgements) and its definition added or touched.
        /// </summary>
        public bool Save(Alarm alarm)
        {
            if (alarm == null)
            {
                throw new ArgumentNullException(nameof(alarm));
            }

            lock (DataStore.SyncRoot)
            {
                if (alarm.Id <= 0)
                {
                    alarm.Id = StoreIds.Next(DataStore.Alarms, a => a.Id);
                }

                int index = DataStore.Alarms.FindIndex(a => a.Id == alarm.Id);
                if (index >= 0)
                {
                    DataStore.Alarms[index] = alarm;
                }
                else
                {
                    DataStore.Alarms.Add(alarm);
                }

                foreach (var rawEvent in alarm.Events)
                {
                    rawEvent.AlarmId = alarm.Id;
                    if (!DataStore.RawEvents.Contains(rawEvent))
                    {
                        DataStore.RawEvents.RemoveAll(e => e.Id == rawEvent.Id);
                        DataStore.RawEvents.Add(rawEvent);
                    }
                }

                WriteStates(alarm);
                WriteDefinition(alarm);
                alarm.IsDirty = false;
                return true;
            }
        }

        /// <summary>Saves an alarm that another type replaces (same id).</summary>
        public bool UpdateAlarmClassification(Alarm alarm, bool bulkMode)
        {
            return Save(alarm);
        }

        /// <summary>
        /// Associates the power quality events up to the confidence time that are in no alarm yet with the alarm of their
        /// source they fall in (from its start to its end); returns up to batchSize alarms so associated.
        /// nextConfidenceTimeUtc is the time of the next such event after the confidence time, DateTime.MaxValue when none.
        /// </summary>
        public IReadOnlyCollection<Alarm> UpdateAlarmsAssociatedToPQEvents(bool realTime, int batchSize, DateTime confidenceTimeUtc, ref DateTime nextConfidenceTimeUtc)
        {
            var associated = new List<Alarm>();
            lock (DataStore.SyncRoot)
            {
                var unassociated = DataStore.PQEvents.Where(e => e.AlarmId == 0 && e.Source != null).OrderBy(e => e.TimestampUtc).ToList();
                foreach (var pqEvent in unassociated.Where(e => e.TimestampUtc <= confidenceTimeUtc))
                {
                    if (associated.Count >= batchSize)
                    {
                        break;
                    }

                    var alarm = DataStore.Alarms
                        .Where(a => a.PQEventID == 0 && a.Source != null && a.Source.SourceId == pqEvent.Source.SourceId &&
                                    a.StartTimeUtc <= pqEvent.TimestampUtc && pqEvent.TimestampUtc <= a.EndTimeUtc)
                        .OrderBy(a => a.StartTimeUtc)
                        .FirstOrDefault();
                    if (alarm != null)
                    {
                        alarm.PQEventID = pqEvent.Id;
                        alarm.PQEvent = pqEvent;
                        pqEvent.AlarmId = alarm.Id;
                        associated.Add(alarm);
                    }
                }

                nextConfidenceTimeUtc = unassociated.Where(e => e.TimestampUtc > confidenceTimeUtc)
                    .Select(e => e.TimestampUtc).DefaultIfEmpty(DateTime.MaxValue).Min();
            }

            return associated;
        }

        /// <summary>Up to maxCount alarms in no incident, oldest first.</summary>
        public IReadOnlyCollection<Alarm> GetAlarmsNotInAnIncident(int maxCount)
        {
            lock (DataStore.SyncRoot)
            {
                var alarms = DataStore.Alarms.Where(a => a.AssociatedIncidentId <= 0).ToList();
                alarms.Sort(Alarm.SortOldestFirst);
                return alarms.Take(maxCount).ToList();
            }
        }

        /// <summary>Puts the alarm, state and event tables back in id order.</summary>
        public void RebuildIndexes()
        {
            lock (DataStore.SyncRoot)
            {
                DataStore.Alarms.Sort((x, y) => x.Id.CompareTo(y.Id));
                DataStore.AlarmStates.Sort((x, y) => x.Id.CompareTo(y.Id));
                DataStore.RawEvents.Sort((x, y) => x.Id.CompareTo(y.Id));
            }
        }

        private static IEnumerable<Alarm> PowerQualityTypes()
        {
            return new Alarm[]
            {
                new PowerQualityAlarm("ALM_SAG", "Sag"),
                new PowerQualityAlarm("ALM_SWELL", "Swell"),
                new PowerQualityAlarm("ALM_TRANSIENT", "Transient"),
                new PowerQualityAlarm("ALM_INTERRUPTION", "Interruption"),
            };
        }

        private static void WriteStates(Alarm alarm)
        {
            var previous = DataStore.AlarmStates.Where(s => s.AlarmID == alarm.Id).ToDictionary(s => s.Id);
            DataStore.AlarmStates.RemoveAll(s => s.AlarmID == alarm.Id);
            foreach (var rawEvent in alarm.Events.Where(e => e.IsAlarmEvent))
            {
                previous.TryGetValue(rawEvent.Id, out var old);
                DataStore.AlarmStates.Add(new AlarmState
                {
                    Id = rawEvent.Id,
                    AlarmID = alarm.Id,
                    IsActive = rawEvent.EventType == RawEventType.PickUp,
                    TimestampUtc = rawEvent.TimestampUtc,
                    Priority = rawEvent.Priority,
                    Cause = rawEvent.Cause,
                    CauseValue = rawEvent.CauseValue,
                    Effect = rawEvent.Effect,
                    EffectValue = rawEvent.EffectValue,
                    IsAcknowledged = old?.IsAcknowledged ?? false,
                    AcknowledgedBy = old?.AcknowledgedBy,
                    AcknowledgeComment = old?.AcknowledgeComment,
                    AcknowledgedTimeUtc = old?.AcknowledgedTimeUtc,
                });
            }
        }

        private static void WriteDefinition(Alarm alarm)
        {
            if (alarm.Source == null)
            {
                return;
            }

            var definition = DataStore.AlarmDefinitions.FirstOrDefault(d =>
                string.Equals(d.SourceSystemName, alarm.Source.SystemName, StringComparison.OrdinalIgnoreCase) &&
                d.RepresentationKey == alarm.RepresentationKey);
            if (definition == null)
            {
                definition = new AlarmDefinition
                {
                    Id = StoreIds.Next(DataStore.AlarmDefinitions, d => d.Id),
                    SourceSystemName = alarm.Source.SystemName,
                    MeasurementName = alarm.Cause,
                    Effect = alarm.Effect,
                    IsPickup = true,
                    KnownAlarmType = alarm.Type,
                    RepresentationKey = alarm.RepresentationKey,
                    Type = alarm.Type,
                };
                DataStore.AlarmDefinitions.Add(definition);
            }

            definition.Priority = Math.Max(definition.Priority, alarm.Priority);
            definition.LastUpdatedUtc = DateTime.UtcNow;
        }
    }
}
