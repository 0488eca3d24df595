/*
 * Walks every stored alarm rule and, for each enabled one, creates an alarm definition for every
 * pairing of a matching source with a measurement pair. Each definition gets the rule's effect
 * label, its priority as an int and the profile name from the template for the rule's measurement
 * type. Failures are logged and rethrown, so callers still see the exception.
 */
using System;
using IonDataApi.Core.Alarms.Data;
using ValreNex.Classification;
using ValreNex.SystemLog;
using SoftwareAlarms.Core;
using SoftwareAlarms.Core.Model;

namespace AlarmFramework.Processing
{
    public class SoftwareAlarmSupport
    {
        private const string IDENTIFIER_NAME = "Alarm Processor Software Alarm Support";
        /// <summary>
        /// Checks the alarm rule store for all enables alarm rules and creates
        /// Alarm Definitions for all the enabled Alarm Rules.
        /// </summary>
        public static void CreateAlarmDefinitionsForAllEnabledRules()
        {
            // These are declared outside the try so the catch can report the values in use; they
            // stay empty if the failure comes before any enabled rule is reached.
            string measurement = string.Empty;
            string source = string.Empty;
            string profileName = string.Empty;
            string effect = string.Empty;
            try
            {
                AlarmRuleStore store = new AlarmRuleStore();
                foreach (AlarmRule rule in store.GetAlarmRules())
                {
                    if (rule.IsEnabled)
                    {
                        effect = rule.SetPoint.AlarmEffectLabel;
                        AlarmRuleTemplate template = AlarmRuleTemplateFactory.Instance.GetAlarmRuleTemplate(rule.Measurements.MeasurementType);
                        // A measurement type with no template still produces definitions, but with
                        // an empty profile name.
                        profileName = (template != null) ? template.AlarmDefinitionClassificationType : string.Empty;
                        foreach (SourceName getSource in rule.Sources.GetMatchingSources())
                        {
                            source = getSource.Name;
                            foreach (AlarmRuleMeasurementPair pair in rule.Measurements.MeasurementPairs)
                            {
                                measurement = pair.InputMeasurement;
                                // A new factory is built for each source and measurement pair.
                                AlarmDefinitionLocalizationFactory factory = new AlarmDefinitionLocalizationFactory();
                                factory.CreateAlarmDefinitionFromProfile(source,
                                    measurement,
                                    rule.SetPoint.AlarmEffectLabel,
                                    (int)rule.SetPoint.Priority,
                                    true,
                                    profileName);
                            }
                        }
                    }
                }
            }
            catch (System.ServiceModel.EndpointNotFoundException enfe)
            {
                string message = "Unable to load Alarm Rule Store.";
                Logger.Write(LogPriority.ERROR,IDENTIFIER_NAME, message, enfe);
                // The bare throw rethrows the caught exception with its original stack trace.
                throw;
            }
            catch (Exception e)
            {
                // Effect is set per rule before source and measurement, so these may still hold
                // values from an earlier rule or pair.
                string message = string.Format("Unable to create Alarm Definition. Source {0}, Meas: {1}, Effect: {2}.", source, measurement, effect);
                Logger.Write(LogPriority.ERROR,IDENTIFIER_NAME, message, e);
                throw;
            }
        }
    }
}
