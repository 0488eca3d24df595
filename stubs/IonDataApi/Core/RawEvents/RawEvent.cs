// Stand-in for the maker's IonDataApi library: an event of a source's event log (what caused it, what it set, its
// priority and time) as the alarm framework reads it, kept in DataStore.RawEvents.
using System;
using IonDataApi.Core.IonSources;

namespace IonDataApi.Core.RawEvents
{
    /// <summary>What an event does to an alarm: raises it (PickUp), ends it (DropOut), or neither (Unknown).</summary>
    public enum RawEventType
    {
        Unknown = 0,
        PickUp = 1,
        DropOut = 2
    }

    public class RawEvent
    {
        private RawEventType _eventType;
        private RawEventType? _originalEventType;

        public int Id { get; set; }

        public IonSource Source { get; set; }

        public DateTime TimestampUtc { get; set; }

        public int Priority { get; set; }

        public string Cause { get; set; }

        public string CauseValue { get; set; }

        public string Effect { get; set; }

        public string EffectValue { get; set; }

        /// <summary>The event's type; the first type it is given is kept as its original type.</summary>
        public RawEventType EventType
        {
            get { return _eventType; }
            set
            {
                if (!_originalEventType.HasValue)
                {
                    _originalEventType = value;
                }
                _eventType = value;
            }
        }

        /// <summary>Id of the alarm the event belongs to; 0 while it is in none.</summary>
        public int AlarmId { get; set; }

        /// <summary>Orders events by time, then id, whatever their type.</summary>
        public static readonly Comparison<RawEvent> SortOldestFirstIgnorePickupDropoutTypes = (x, y) =>
        {
            int byTime = x.TimestampUtc.CompareTo(y.TimestampUtc);
            return byTime != 0 ? byTime : x.Id.CompareTo(y.Id);
        };

        /// <summary>The event type of an ION event log record's type code (1 pick-up, 2 drop-out, any other Unknown).</summary>
        public static RawEventType GetEventType(int ionEventType)
        {
            return Enum.IsDefined(typeof(RawEventType), ionEventType) ? (RawEventType)ionEventType : RawEventType.Unknown;
        }

        /// <summary>The type the event was first given; DropOut when it was never given one.</summary>
        public RawEventType GetOriginalEventType()
        {
            return _originalEventType ?? RawEventType.DropOut;
        }

        /// <summary>True for the events that raise or end an alarm.</summary>
        public bool IsAlarmEvent
        {
            get { return EventType == RawEventType.PickUp || EventType == RawEventType.DropOut; }
        }
    }
}
