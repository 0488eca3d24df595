/*
 * Validates and forwards requests to create or remove an alarm definition: each public method
 * rejects a null source system name, measurement name or effect, forces the English UI culture,
 * then passes all six arguments unchanged to a new AlarmDefinitionLocalizationFactory and returns
 * its boolean result.
 */
namespace AlarmFramework.Providers
{
    using System.Threading;
    using System.Globalization;
    using IonDataApi.Core;
    using IonDataApi.Core.Alarms.Data;
    using Modules.ProviderBase;

    public class AlarmDefinitionProvider : ProviderCommonBase
    {
        public const string CreateAlarmDefinitionGuid = "D45DBCA8-260F-42B0-8D91-C12926302B21";
        /// <summary>
        /// The attribute argument is the same string as the constant above it, and the second
        /// attribute switches result caching off for this method.
        /// </summary>
        [ProviderMethod("D45DBCA8-260F-42B0-8D91-C12926302B21")]
        [ProviderResultCache(Enable = false)]
        public bool CreateAlarmDefinition(string sourceSystemName, string measurementName, string effect, int priority,
            bool isPickup, string knownAlarmType)
        {
            if (sourceSystemName == null) {
                throw new System.ArgumentNullException("sourceSystemName");
            }
            if (measurementName == null) {
                throw new System.ArgumentNullException("measurementName");
            }
            if (effect == null) {
                throw new System.ArgumentNullException("effect");
            }

            // The culture is set before the factory is created, so any culture-dependent work
            // inside it runs under English; priority, isPickup and knownAlarmType get no checks,
            // so a null knownAlarmType is passed through as is.
            this.UpdateThreadCulture();
            AlarmDefinitionLocalizationFactory instance = new AlarmDefinitionLocalizationFactory();
            return instance.CreateAlarmDefinitionFromProfile(sourceSystemName, measurementName, effect, priority, isPickup,
                knownAlarmType);
        }

        public const string RemoveAlarmDefinitionGuid = "7B9233B9-0156-4831-88E3-9CFCCEA56683";
        [ProviderMethod("7B9233B9-0156-4831-88E3-9CFCCEA56683")]
        [ProviderResultCache(Enable = false)]
        public bool RemoveAlarmDefinition(string sourceSystemName, string measurementName, string effect, int priority,
            bool isPickup, string knownAlarmType)
        {
            if (sourceSystemName == null) {
                throw new System.ArgumentNullException("sourceSystemName");
            }
            if (measurementName == null) {
                throw new System.ArgumentNullException("measurementName");
            }
            if (effect == null) {
                throw new System.ArgumentNullException("effect");
            }

            // Same order as in CreateAlarmDefinition: culture first, then a fresh factory used for
            // this one call.
            this.UpdateThreadCulture();
            AlarmDefinitionLocalizationFactory instance = new AlarmDefinitionLocalizationFactory();
            return instance.RemoveAlarmDefinitionFromProfile(sourceSystemName, measurementName, effect, priority, isPickup,
                knownAlarmType);
        }

        private void UpdateThreadCulture()
        {
            // Sets the UI culture of the current thread and, through
            // DefaultThreadCurrentUICulture, of threads created afterwards; the formatting culture
            // (CurrentCulture) is left as it was.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
            CultureInfo.DefaultThreadCurrentUICulture = Thread.CurrentThread.CurrentUICulture;
        }
    }
}
