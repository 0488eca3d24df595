// Stand-in for the maker's IonDataApi library: creates and removes alarm definitions from an alarm profile, in
// DataStore.AlarmDefinitions. A definition is identified by source, measurement and effect (without case).
using System;
using System.Linq;

namespace IonDataApi.Core.Alarms.Data
{
    public partial class AlarmDefinitionLocalizationFactory
    {
        /// <summary>
        /// Adds the definition, or updates priority, pick-up and alarm type of the one with the same source,
        /// measurement and effect. True when the store holds it afterwards.
        /// </summary>
        public bool CreateAlarmDefinitionFromProfile(string sourceSystemName, string measurementName, string effect,
            int priority, bool isPickup, string knownAlarmType)
        {
            Require(sourceSystemName, nameof(sourceSystemName));
            Require(measurementName, nameof(measurementName));
            Require(effect, nameof(effect));

            lock (DataStore.SyncRoot)
            {
                var definition = Find(sourceSystemName, measurementName, effect);
                if (definition == null)
                {
                    definition = new AlarmDefinition
                    {
                        Id = DataStore.AlarmDefinitions.Count == 0 ? 1 : DataStore.AlarmDefinitions.Max(d => d.Id) + 1,
                        SourceSystemName = sourceSystemName,
                        MeasurementName = measurementName,
                        Effect = effect,
                    };
                    DataStore.AlarmDefinitions.Add(definition);
                }

                definition.Priority = priority;
                definition.IsPickup = isPickup;
                definition.KnownAlarmType = knownAlarmType ?? string.Empty;
                // its alarms are set point alarms of the measurement (the cause) unless the profile names their type
                definition.Type = string.IsNullOrEmpty(knownAlarmType) ? "ALM_SETPOINT" : knownAlarmType;
                definition.RepresentationKey = string.Format("{0}::{1}::{2}", definition.Type, effect, measurementName);
                definition.LastUpdatedUtc = DateTime.UtcNow;
                return true;
            }
        }

        /// <summary>Removes the definition with the same source, measurement and effect; false when there is none.</summary>
        public bool RemoveAlarmDefinitionFromProfile(string sourceSystemName, string measurementName, string effect,
            int priority, bool isPickup, string knownAlarmType)
        {
            Require(sourceSystemName, nameof(sourceSystemName));
            Require(measurementName, nameof(measurementName));
            Require(effect, nameof(effect));

            lock (DataStore.SyncRoot)
            {
                var definition = Find(sourceSystemName, measurementName, effect);
                return definition != null && DataStore.AlarmDefinitions.Remove(definition);
            }
        }

        private static AlarmDefinition Find(string sourceSystemName, string measurementName, string effect)
        {
            return DataStore.AlarmDefinitions.FirstOrDefault(d =>
                string.Equals(d.SourceSystemName, sourceSystemName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(d.MeasurementName, measurementName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(d.Effect, effect, StringComparison.OrdinalIgnoreCase));
        }

        private static void Require(string value, string name)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException("A value is required.", name);
            }
        }
    }
}
