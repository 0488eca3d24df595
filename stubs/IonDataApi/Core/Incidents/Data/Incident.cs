// Stand-in for the maker's IonDataApi library: an incident, the alarms of one source that start close together in
// time, kept in DataStore.Incidents (an alarm names its incident: Alarm.AssociatedIncidentId). An alarm joins an
// incident when it starts between the incident's start less the grouping window and its end plus the window (any
// time while one of its alarms is active); the window is the setting "IncidentGroupingWindowSeconds" (300 s).
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.Alarms;
using IonDataApi.Core.Alarms.Data;
using IonDataApi.Core.IonSources;

namespace IonDataApi.Core.Incidents.Data
{
    public class Incident
    {
        public Incident(string type)
        {
            Type = type;
            EndTimeUtc = DateTime.MaxValue;
        }

        public int Id { get; set; }

        public string Type { get; set; }

        /// <summary>"type::sourceId": incidents with the same key are instances of one incident definition.</summary>
        public string RepresentationKey { get; set; }

        public IonSource Source { get; set; }

        public DateTime StartTimeUtc { get; set; }

        /// <summary>When the last of its alarms ended; DateTime.MaxValue while one is active.</summary>
        public DateTime EndTimeUtc { get; set; }

        public bool IsActive { get; set; }

        public int Priority { get; set; }

        /// <summary>Marked for removal; IncidentFactory.ReapDeletedIncidents removes it.</summary>
        public bool IsDeleted { get; set; }

        /// <summary>The alarms added since it was loaded (saved ones are read from the store).</summary>
        public List<Alarm> Alarms { get; } = new List<Alarm>();

        public bool IsDirty { get; set; }

        public static TimeSpan GroupingWindow =>
            TimeSpan.FromSeconds(ConfigurationFactory.Instance.GetSettingAsInt("IncidentGroupingWindowSeconds", 300));

        public virtual bool IsValidAlarmForIncidentType(Alarm alarm)
        {
            return true;
        }

        public virtual bool CanAlarmCreateNewIncident(Alarm alarm)
        {
            return alarm.Source != null;
        }

        public virtual bool CanAlarmBelongToExistingIncident(Alarm alarm)
        {
            return alarm.Source != null;
        }

        public string GenerateRepresentativeKey(Alarm alarm)
        {
            return string.Format("{0}::{1}", Type, alarm.Source.SourceId);
        }

        /// <summary>True when the (saved) alarm is one of the incident's.</summary>
        public bool Holds(Alarm alarm)
        {
            return alarm.Id > 0 && (alarm.AssociatedIncidentId == Id && Id > 0 || Alarms.Any(a => a.Id == alarm.Id));
        }

        /// <summary>True when the alarm starts inside the incident's grouping window.</summary>
        public bool IsInGroupingWindow(Alarm alarm)
        {
            var window = GroupingWindow;
            return alarm.StartTimeUtc >= StartTimeUtc - window &&
                   (IsActive || EndTimeUtc == DateTime.MaxValue || alarm.StartTimeUtc <= EndTimeUtc + window);
        }

        public void AddAlarm(Alarm alarm)
        {
            if (Alarms.Count == 0 && Source == null)
            {
                Source = alarm.Source;
                RepresentationKey = GenerateRepresentativeKey(alarm);
            }

            Alarms.RemoveAll(a => a.Id == alarm.Id && a.Id > 0);
            Alarms.Add(alarm);
            IsDirty = true;
            ProcessInternalState();
        }

        /// <summary>False: the types here keep their classification whatever alarms join.</summary>
        public virtual bool IncidentTypeClassificationChanged()
        {
            return false;
        }

        public virtual Incident GetNewClassificationTypeInstance()
        {
            return this;
        }

        /// <summary>Works start, end, activity and priority out from all its alarms, saved and added.</summary>
        public void ProcessInternalState()
        {
            List<Alarm> alarms;
            lock (DataStore.SyncRoot)
            {
                alarms = DataStore.Alarms.Where(a => Id > 0 && a.AssociatedIncidentId == Id && Alarms.All(b => b.Id != a.Id)).Concat(Alarms).ToList();
            }

            if (alarms.Count == 0)
            {
                return;
            }

            StartTimeUtc = alarms.Min(a => a.StartTimeUtc);
            IsActive = alarms.Any(a => a.IsActive);
            EndTimeUtc = IsActive ? DateTime.MaxValue : alarms.Max(a => a.EndTimeUtc);
            Priority = alarms.Max(a => a.Priority);
        }

        public void CleanSelfPostProcessing()
        {
            IsDirty = false;
        }
    }

    /// <summary>The incident any alarm may make: the alarms of a source close in time.</summary>
    public class GenericIncident : Incident
    {
        public const string TypeName = "INC_GENERIC";

        public GenericIncident()
            : base(TypeName)
        {
        }
    }

    /// <summary>The incident of a source's power quality alarms close in time.</summary>
    public class PowerQualityIncident : Incident
    {
        public const string TypeName = "INC_POWER_QUALITY";

        public PowerQualityIncident()
            : base(TypeName)
        {
        }

        public override bool IsValidAlarmForIncidentType(Alarm alarm)
        {
            return PowerQualityHelper.IsPowerQualityAlarm(alarm);
        }
    }
}
