// Stand-in for the maker's IonDataApi library: one state of an alarm (its pick-up or drop-out at an event), kept in
// DataStore.AlarmStates with the event's id as its id; a state may be acknowledged.
using System;

namespace IonDataApi.Core.Alarms.Data
{
    public class AlarmState
    {
        public int Id { get; set; }

        public int AlarmID { get; set; }

        /// <summary>True for a pick-up, false for a drop-out.</summary>
        public bool IsActive { get; set; }

        public DateTime TimestampUtc { get; set; }

        public int Priority { get; set; }

        public string Cause { get; set; }

        public string CauseValue { get; set; }

        public string Effect { get; set; }

        public string EffectValue { get; set; }

        public bool IsAcknowledged { get; set; }

        public string AcknowledgedBy { get; set; }

        public string AcknowledgeComment { get; set; }

        public DateTime? AcknowledgedTimeUtc { get; set; }
    }
}
