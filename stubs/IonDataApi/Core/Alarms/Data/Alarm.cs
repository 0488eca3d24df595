// Stand-in for the maker's IonDataApi library: an alarm, the pick-up and drop-out events of one source's condition
// (cause and effect) over time, kept in DataStore.Alarms. This class is also the generic alarm type: the concrete
// types under AlarmTypes say which events they take (IsValidEventForThisAlarmType) and may start an alarm.
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.IonSources;
using IonDataApi.Core.PQEvents;
using IonDataApi.Core.RawEvents;

namespace IonDataApi.Core.Alarms.Data
{
    public partial class Alarm
    {
        public Alarm()
            : this("ALM_GENERIC")
        {
        }

        public Alarm(string type)
        {
            Type = type;
            AssociatedIncidentId = -1;
            EndTimeUtc = DateTime.MaxValue;
        }

        public int Id { get; set; }

        public string Type { get; set; }

        public IonSource Source { get; set; }

        /// <summary>Type, effect and cause: alarms of one source with the same key are instances of one alarm definition.</summary>
        public string RepresentationKey { get; set; }

        public int Priority { get; set; }

        public string Cause { get; set; }

        public string Effect { get; set; }

        public DateTime StartTimeUtc { get; set; }

        /// <summary>When the alarm ended; DateTime.MaxValue while it is active.</summary>
        public DateTime EndTimeUtc { get; set; }

        public bool IsActive { get; set; }

        /// <summary>The incident the alarm belongs to; -1 while it is in none.</summary>
        public int AssociatedIncidentId { get; set; }

        /// <summary>The power quality event the alarm is associated with; 0 when none.</summary>
        public int PQEventID { get; set; }

        public PQEvent PQEvent { get; set; }

        /// <summary>The alarm's events, oldest first.</summary>
        public List<RawEvent> Events { get; } = new List<RawEvent>();

        /// <summary>True when the alarm changed since it was last saved.</summary>
        public bool IsDirty { get; set; }

        /// <summary>Orders alarms by start time, then id.</summary>
        public static readonly Comparison<Alarm> SortOldestFirst = (x, y) =>
        {
            int byTime = x.StartTimeUtc.CompareTo(y.StartTimeUtc);
            return byTime != 0 ? byTime : x.Id.CompareTo(y.Id);
        };

        /// <summary>The key of the alarm definition the event would be an instance of: "type::effect::cause".</summary>
        public virtual string GenerateRepresentativeKey(RawEvent rawEvent)
        {
            return string.Format("{0}::{1}::{2}", Type, rawEvent.Effect, rawEvent.Cause);
        }

        /// <summary>True when this type classifies the event as one of its own; the generic type takes none by itself.</summary>
        public virtual bool IsValidEventForThisAlarmType(RawEvent rawEvent)
        {
            return false;
        }

        /// <summary>Pick-ups and drop-outs may go to an alarm already there.</summary>
        public virtual bool CanEventBelongToExistingAlarm(RawEvent rawEvent)
        {
            return rawEvent.IsAlarmEvent;
        }

        /// <summary>A pick-up starts a new alarm.</summary>
        public virtual bool CanEventCreateANewAlarm(RawEvent rawEvent, bool ignoreExisting)
        {
            return rawEvent.EventType == RawEventType.PickUp;
        }

        /// <summary>Clears what a type noted while it judged one event (the types here note nothing).</summary>
        public virtual void ClearStatePostProcessing()
        {
        }

        /// <summary>True when the alarm's state can only be worked out from all its events (the types here keep it as they go).</summary>
        public virtual bool AreEventsRequiredToRepresentInternalState()
        {
            return false;
        }

        /// <summary>Adds the event to the alarm: the first gives the alarm its source, cause, effect and key.</summary>
        public static void AddEventToAlarmInstance(Alarm alarm, RawEvent rawEvent)
        {
            if (alarm.Events.Count == 0)
            {
                alarm.Source = rawEvent.Source;
                alarm.Cause = rawEvent.Cause;
                alarm.Effect = rawEvent.Effect;
                alarm.RepresentationKey = alarm.GenerateRepresentativeKey(rawEvent);
            }

            if (alarm.Events.All(e => e.Id != rawEvent.Id || e.Id == 0))
            {
                alarm.Events.Add(rawEvent);
                alarm.Events.Sort(RawEvent.SortOldestFirstIgnorePickupDropoutTypes);
            }
            alarm.IsDirty = true;
            alarm.ProcessInternalState();
        }

        /// <summary>Adds an event that ends the alarm.</summary>
        public void AddDropoutEvent(RawEvent rawEvent)
        {
            rawEvent.EventType = RawEventType.DropOut;
            AddEventToAlarmInstance(this, rawEvent);
        }

        /// <summary>
        /// Works the alarm's state out from its events: it starts at its first event and is active while its last
        /// pick-up or drop-out is a pick-up; it ends at the drop-out after its last pick-up; its priority is the highest.
        /// </summary>
        public virtual void ProcessInternalState()
        {
            if (Events.Count == 0)
            {
                return;
            }

            StartTimeUtc = Events[0].TimestampUtc;
            Priority = Events.Max(e => e.Priority);
            var last = Events.LastOrDefault(e => e.IsAlarmEvent);
            IsActive = last != null && last.EventType == RawEventType.PickUp;
            EndTimeUtc = IsActive || last == null ? DateTime.MaxValue : last.TimestampUtc;
        }

        /// <summary>A copy of the alarm (same id, events, incident and times) as an alarm of another type.</summary>
        public static Alarm ConvertAlarmInstanceToNewType(Alarm alarm, string newType)
        {
            var converted = AlarmFactory.CreateConcreteAlarmType(newType, alarm.Id);
            converted.Source = alarm.Source;
            converted.RepresentationKey = alarm.RepresentationKey;
            converted.Priority = alarm.Priority;
            converted.Cause = alarm.Cause;
            converted.Effect = alarm.Effect;
            converted.StartTimeUtc = alarm.StartTimeUtc;
            converted.EndTimeUtc = alarm.EndTimeUtc;
            converted.IsActive = alarm.IsActive;
            converted.AssociatedIncidentId = alarm.AssociatedIncidentId;
            converted.PQEventID = alarm.PQEventID;
            converted.PQEvent = alarm.PQEvent;
            converted.Events.AddRange(alarm.Events);
            converted.IsDirty = true;
            return converted;
        }

        /// <summary>Replaces the alarm's cause and effect (for a type whose name does not come from its events).</summary>
        public void OverrideRepresentativeEffectCause(string text)
        {
            Cause = text;
            Effect = text;
        }
    }
}
