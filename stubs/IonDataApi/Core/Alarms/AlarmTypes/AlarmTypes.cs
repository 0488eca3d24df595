// Stand-in for the maker's IonDataApi library: the alarm types the alarm framework classifies events into. A set
// point alarm is raised by any pick-up and ended by its drop-out; the power quality types (in PowerQuality) take the
// events whose effect names their disturbance.
using IonDataApi.Core.Alarms.Data;
using IonDataApi.Core.RawEvents;

namespace IonDataApi.Core.Alarms.AlarmTypes
{
    public class SetpointAlarm : Alarm
    {
        public const string TypeName = "ALM_SETPOINT";

        public SetpointAlarm()
            : base(TypeName)
        {
        }

        public override bool IsValidEventForThisAlarmType(RawEvent rawEvent)
        {
            return rawEvent.IsAlarmEvent;
        }
    }
}
