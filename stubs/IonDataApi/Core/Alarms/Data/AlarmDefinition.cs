// Stand-in for the maker's IonDataApi library: an alarm definition, what the product database keeps of an alarm a
// source can raise (source, measurement that causes it, effect label, priority, pick-up or not, known alarm type).
using System;
using IonDataApi.Core.IonSources;
using IonDataApi.Core.IonSources.Data;

namespace IonDataApi.Core.Alarms.Data
{
    public class AlarmDefinition
    {
        public int Id { get; set; }

        /// <summary>The source's system name, e.g. "Site.Meter".</summary>
        public string SourceSystemName { get; set; }

        /// <summary>The measurement whose values raise the alarm (its cause).</summary>
        public string MeasurementName { get; set; }

        /// <summary>The alarm's effect label.</summary>
        public string Effect { get; set; }

        public int Priority { get; set; }

        public bool IsPickup { get; set; }

        /// <summary>The classification of the alarm profile it was made from ("" when none).</summary>
        public string KnownAlarmType { get; set; }

        /// <summary>The source of the store with the definition's source system name; null when the store has none.</summary>
        public IonSource Source => IonSourceLookup.FindBySystemName(SourceSystemName);

        /// <summary>The key of the alarms that are instances of the definition (see Alarm.GenerateRepresentativeKey).</summary>
        public string RepresentationKey { get; set; }

        /// <summary>The alarm type of its instances.</summary>
        public string Type { get; set; }

        public DateTime LastUpdatedUtc { get; set; }
    }
}
