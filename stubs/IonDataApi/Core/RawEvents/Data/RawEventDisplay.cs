// Stand-in for the maker's IonDataApi library: an event as the alarm viewer shows it (returned as JSON): its source,
// time, priority, cause and effect as shown (see RawEventFactory.GetProcessedIONString), type and alarm.
using System;
using IonDataApi.Core.IonSources;

namespace IonDataApi.Core.RawEvents.Data
{
    public class RawEventDisplay
    {
        public int Id { get; set; }

        public int? SourceId { get; set; }

        /// <summary>The source's system name.</summary>
        public string SourceName { get; set; }

        public string SourceDisplayName { get; set; }

        public DateTime TimestampUtc { get; set; }

        public int Priority { get; set; }

        public string Cause { get; set; }

        public string CauseValue { get; set; }

        public string Effect { get; set; }

        public string EffectValue { get; set; }

        /// <summary>"PickUp", "DropOut" or "Unknown".</summary>
        public string Type { get; set; }

        /// <summary>The alarm the event belongs to; null while it is in none.</summary>
        public int? AlarmId { get; set; }

        internal static RawEventDisplay Create(RawEvent rawEvent)
        {
            IonSource source = rawEvent.Source;
            return new RawEventDisplay
            {
                Id = rawEvent.Id,
                SourceId = source?.SourceId,
                SourceName = source?.SystemName,
                SourceDisplayName = StoreView.DisplayNameOf(source),
                TimestampUtc = rawEvent.TimestampUtc,
                Priority = rawEvent.Priority,
                Cause = RawEventFactory.GetProcessedIONString(rawEvent.Cause),
                CauseValue = rawEvent.CauseValue,
                Effect = RawEventFactory.GetProcessedIONString(rawEvent.Effect),
                EffectValue = rawEvent.EffectValue,
                Type = rawEvent.EventType.ToString(),
                AlarmId = rawEvent.AlarmId > 0 ? rawEvent.AlarmId : (int?)null,
            };
        }
    }
}
