// The alarm framework's providers (006) are plug-ins of the product's provider engine, which callers reach by the
// GUID of a [ProviderMethod] through ProviderEngineHelper<T>. This program does such a caller's part: the object
// factory hands it the provider engine (App.config), which loads the providers beside the program; it calls each
// provider method by its GUID and prints the answer. The product database is the data API stand-in's store, filled
// from AlarmProvidersData.json (setting IonDataStoreFile): two meters with their devices, an alarm definition, two
// alarms and their active states.

using System;
using System.Collections.ObjectModel;
using AlarmFramework.Providers;
using Framework.Common.ClientServices;
using IonDataApi.Core.Alarms.Data.Filters;
using IonDataApi.Core.Ews;

namespace AlarmProviders
{
    internal static class Program
    {
        // the types of CreateAlarmDefinition's and RemoveAlarmDefinition's parameters
        private static readonly Type[] DefinitionTypes = { typeof(string), typeof(string), typeof(string), typeof(int), typeof(bool), typeof(string) };

        private static int Main()
        {
            object[] overCurrent = { "Site.Meter2", "I a", "Over Current", 128, true, "" };
            Console.WriteLine($"CreateAlarmDefinition(Site.Meter2, I a, Over Current): {Call<bool>(AlarmDefinitionProvider.CreateAlarmDefinitionGuid, overCurrent, DefinitionTypes)}");
            try
            {
                Call<bool>(AlarmDefinitionProvider.CreateAlarmDefinitionGuid, new object[] { null, "I a", "Over Current", 128, true, "" }, DefinitionTypes);
            }
            catch (ProviderRequestException refused)
            {
                Console.WriteLine($"CreateAlarmDefinition without a source: refused ({refused.Status.CurrentState}): {refused.Message}");
            }

            var definitions = Call<ReadOnlyCollection<EwsAlarmDefinition>>(AlarmFrameworkEwsProvider.GetEwsAlarmDefinitionsGuid,
                new object[] { new AlarmDefinitionFilter() }, new[] { typeof(AlarmDefinitionFilter) });
            Console.WriteLine($"GetEwsAlarmDefinitions: {definitions.Count}");
            foreach (EwsAlarmDefinition definition in definitions)
                Console.WriteLine($"  {definition.Id} {definition.RepresentationKey} on {definition.SourceDisplayName} (device {definition.DeviceId})");

            var states = Call<ReadOnlyCollection<EwsAlarmState>>(AlarmFrameworkEwsProvider.GetEwsAlarmStatesGuid,
                new object[] { new AlarmStateFilter { OnlyActive = true } }, new[] { typeof(AlarmStateFilter) });
            Console.WriteLine($"GetEwsAlarmStates (active): {states.Count}");
            foreach (EwsAlarmState state in states)
                Console.WriteLine($"  state {state.Id} of alarm {state.AlarmId} ({state.AlarmType}) on {state.SourceDisplayName} (device {state.DeviceId}) at {state.TimestampUtc:u}");

            var request = new EwsAcknowledgeRequest { StateIds = { 11, 21 }, UserName = "operator", Comment = "seen" };
            var answers = Call<ReadOnlyCollection<EwsAcknowledgeResponse>>(AlarmFrameworkEwsProvider.AcknowledgeEventsGuid,
                new object[] { request }, new[] { typeof(EwsAcknowledgeRequest) });
            foreach (EwsAcknowledgeResponse answer in answers)
                Console.WriteLine($"AcknowledgeEvents: state {answer.Id} valid: {answer.IsValid}");
            var unacknowledged = Call<ReadOnlyCollection<EwsAlarmState>>(AlarmFrameworkEwsProvider.GetEwsAlarmStatesGuid,
                new object[] { new AlarmStateFilter { OnlyUnacknowledged = true } }, new[] { typeof(AlarmStateFilter) });
            Console.WriteLine($"GetEwsAlarmStates (unacknowledged): {unacknowledged.Count}");

            Console.WriteLine($"RemoveAlarmDefinition(Site.Meter2, I a, Over Current): {Call<bool>(AlarmDefinitionProvider.RemoveAlarmDefinitionGuid, overCurrent, DefinitionTypes)}");
            Console.WriteLine($"RemoveAlarmDefinition again: {Call<bool>(AlarmDefinitionProvider.RemoveAlarmDefinitionGuid, overCurrent, DefinitionTypes)}");
            return 0;
        }

        private static T Call<T>(string providerMethodGuid, object[] parameters, Type[] parameterTypes)
        {
            return new ProviderEngineHelper<T>(new Guid(providerMethodGuid)).GetData(parameters, parameterTypes, false, null);
        }
    }
}
