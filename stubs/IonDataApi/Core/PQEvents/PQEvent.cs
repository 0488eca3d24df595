// Stand-in for the maker's IonDataApi library: a power quality event a source detected (a sag, swell, transient or
// interruption), kept in DataStore.PQEvents; AlarmFactory associates it with the alarm of that source it falls in.
using System;
using IonDataApi.Core.IonSources;

namespace IonDataApi.Core.PQEvents
{
    public enum PQEventType
    {
        Unknown = 0,
        Sag,
        Swell,
        Transient,
        Interruption
    }

    public class PQEvent
    {
        public int Id { get; set; }

        public PQEventType EventType { get; set; }

        public IonSource Source { get; set; }

        public DateTime TimestampUtc { get; set; }

        /// <summary>Id of the alarm the event is associated with; 0 while it is in none.</summary>
        public int AlarmId { get; set; }
    }
}
