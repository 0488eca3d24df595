/*
 * Event arguments carrying one AlarmDefinitionData through a settable property.
 */
using System;

namespace Framework.Interfaces.Alarms
{
    public class AlarmDefinitionEventArgs : EventArgs
    {
        public AlarmDefinitionData Definitions { get; set; }
    }
}
