// Stand-in for the maker's IonDataApi library: what the alarm framework answers EcoStruxure Web Services (EWS) with,
// alarm definitions and alarm states with the device id and display name of their source, and acknowledgements.
// They go through the provider engine, so they are data contracts.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IonDataApi.Core.Alarms.Data;

namespace IonDataApi.Core.Ews
{
    /// <summary>A request to acknowledge alarm states.</summary>
    [DataContract]
    public class EwsAcknowledgeRequest
    {
        [DataMember]
        public List<int> StateIds { get; set; } = new List<int>();

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string Comment { get; set; }
    }

    /// <summary>The answer for one alarm state of an acknowledge request.</summary>
    [DataContract]
    public class EwsAcknowledgeResponse
    {
        /// <summary>The state's id.</summary>
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public bool IsValid { get; set; }
    }

    /// <summary>An alarm definition with the device id and display name of its source.</summary>
    [DataContract]
    public class EwsAlarmDefinition
    {
        public EwsAlarmDefinition()
        {
        }

        public EwsAlarmDefinition(AlarmDefinition definition, long deviceId, string sourceDisplayName)
        {
            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }
            Id = definition.Id;
            DeviceId = deviceId;
            SourceSystemName = definition.SourceSystemName;
            SourceDisplayName = sourceDisplayName;
            Type = definition.Type;
            RepresentationKey = definition.RepresentationKey;
            MeasurementName = definition.MeasurementName;
            Effect = definition.Effect;
            Priority = definition.Priority;
            IsPickup = definition.IsPickup;
            KnownAlarmType = definition.KnownAlarmType;
            LastUpdatedUtc = definition.LastUpdatedUtc;
        }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public long DeviceId { get; set; }

        [DataMember]
        public string SourceSystemName { get; set; }

        [DataMember]
        public string SourceDisplayName { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string RepresentationKey { get; set; }

        [DataMember]
        public string MeasurementName { get; set; }

        [DataMember]
        public string Effect { get; set; }

        [DataMember]
        public int Priority { get; set; }

        [DataMember]
        public bool IsPickup { get; set; }

        [DataMember]
        public string KnownAlarmType { get; set; }

        [DataMember]
        public DateTime LastUpdatedUtc { get; set; }
    }

    /// <summary>One state (pick-up or drop-out) of an alarm, with the alarm's type and the device id and display name of its source.</summary>
    [DataContract]
    public class EwsAlarmState
    {
        /// <summary>Fills the state from the alarm state and its alarm.</summary>
        public void SetEwsAlarmState(AlarmState state, Alarm alarm, long deviceId, string sourceDisplayName)
        {
            if (state == null)
            {
                throw new ArgumentNullException(nameof(state));
            }
            if (alarm == null)
            {
                throw new ArgumentNullException(nameof(alarm));
            }
            Id = state.Id;
            AlarmId = state.AlarmID;
            AlarmType = alarm.Type;
            DeviceId = deviceId;
            SourceSystemName = alarm.Source?.SystemName;
            SourceDisplayName = sourceDisplayName;
            IsActive = state.IsActive;
            TimestampUtc = state.TimestampUtc;
            Priority = state.Priority;
            Cause = state.Cause;
            CauseValue = state.CauseValue;
            Effect = state.Effect;
            EffectValue = state.EffectValue;
            IsAcknowledged = state.IsAcknowledged;
            AcknowledgedBy = state.AcknowledgedBy;
            AcknowledgeComment = state.AcknowledgeComment;
            AcknowledgedTimeUtc = state.AcknowledgedTimeUtc;
        }

        /// <summary>The state's id.</summary>
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int AlarmId { get; set; }

        [DataMember]
        public string AlarmType { get; set; }

        [DataMember]
        public long DeviceId { get; set; }

        [DataMember]
        public string SourceSystemName { get; set; }

        [DataMember]
        public string SourceDisplayName { get; set; }

        /// <summary>True for a pick-up, false for a drop-out.</summary>
        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public DateTime TimestampUtc { get; set; }

        [DataMember]
        public int Priority { get; set; }

        [DataMember]
        public string Cause { get; set; }

        [DataMember]
        public string CauseValue { get; set; }

        [DataMember]
        public string Effect { get; set; }

        [DataMember]
        public string EffectValue { get; set; }

        [DataMember]
        public bool IsAcknowledged { get; set; }

        [DataMember]
        public string AcknowledgedBy { get; set; }

        [DataMember]
        public string AcknowledgeComment { get; set; }

        [DataMember]
        public DateTime? AcknowledgedTimeUtc { get; set; }
    }
}
