// Stand-in for the maker's IonDataApi library: the power quality alarm types (sag, swell, transient, interruption)
// and the loose drop-out, a drop-out event no alarm could take.
using System;
using IonDataApi.Core.Alarms.Data;
using IonDataApi.Core.RawEvents;

namespace IonDataApi.Core.Alarms.AlarmTypes.PowerQuality
{
    public class PowerQualityAlarm : Alarm
    {
        private readonly string _disturbance;

        /// <param name="type">The type, e.g. ALM_SAG.</param>
        /// <param name="disturbance">The word an event's effect holds for this type, e.g. "Sag".</param>
        public PowerQualityAlarm(string type, string disturbance)
            : base(type)
        {
            _disturbance = disturbance;
        }

        /// <summary>Pick-ups and drop-outs whose effect is classified as this type, or names its disturbance.</summary>
        public override bool IsValidEventForThisAlarmType(RawEvent rawEvent)
        {
            if (!rawEvent.IsAlarmEvent || string.IsNullOrEmpty(rawEvent.Effect))
            {
                return false;
            }

            string classification = StringClassificationFactory.Instance.GetClassification(rawEvent.Effect);
            return classification != null
                ? classification == Type
                : rawEvent.Effect.IndexOf(_disturbance, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }

    public class LooseDropoutEventAlarm : Alarm
    {
        public const string TypeName = "ALM_LOOSE_DROPOUT";

        public LooseDropoutEventAlarm()
            : base(TypeName)
        {
        }

        public override bool IsValidEventForThisAlarmType(RawEvent rawEvent)
        {
            return rawEvent.EventType == RawEventType.DropOut;
        }

        /// <summary>Any drop-out: the processor then looks for the alarm it ends, or keeps it as a loose drop-out alarm.</summary>
        public override bool CanEventCreateANewAlarm(RawEvent rawEvent, bool ignoreExisting)
        {
            return rawEvent.EventType == RawEventType.DropOut;
        }
    }
}
