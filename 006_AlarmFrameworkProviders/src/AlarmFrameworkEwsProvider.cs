/*
 * Exposes alarm data in EWS form through three provider methods: acknowledging alarms by state id,
 * listing alarm definitions and listing alarm states. Each method rejects a null argument, sets
 * the thread culture, then queries one of the factory singletons. The two list methods collect the
 * distinct source system names of their results so DeviceIdMap is asked once for all device ids,
 * then wrap each item together with its device id and source display name. No state is kept in the
 * provider itself; everything shared lives in the singleton instances it calls.
 */
namespace AlarmFramework.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Framework.Common.ClientServices;
    using IonDataApi.Core.Alarms;
    using IonDataApi.Core.Alarms.Data;
    using IonDataApi.Core.Alarms.Data.Filters;
    using IonDataApi.Core.Ews;
    using IonDataApi.Core.IonSources.Data;
    using Modules.ProviderBase;

    public class AlarmFrameworkEwsProvider : ProviderCommonBase
    {
        public const string GetEwsAlarmDefinitionsGuid = "FCA6787B-4075-4AB9-BB7E-B03DCC3313A7";
        public const string GetEwsAlarmStatesGuid = "96F1EBA3-5FB2-4C34-85A5-A4AD1249EAA0";
        public const string AcknowledgeEventsGuid = "F73F434F-BD32-41CF-AC47-41936F6CA8A0";

        [ProviderMethodTypeHint(typeof(EwsAcknowledgeRequest))]
        [ProviderMethodTypeHint(typeof(EwsAcknowledgeResponse))]
        [ProviderMethodTypeHint(typeof(ReadOnlyCollection<EwsAcknowledgeResponse>))]
        [ProviderMethod("F73F434F-BD32-41CF-AC47-41936F6CA8A0")]
        [ProviderResultCache(Enable = false)]
        public ReadOnlyCollection<EwsAcknowledgeResponse> AcknowledgeEvents(EwsAcknowledgeRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            if (request.StateIds == null)
            {
                // A missing StateIds list is replaced on the request object itself, so the
                // acknowledgement call and the response loop both see an empty list and an empty
                // collection comes back.
                request.StateIds = new List<int>();
            }
            InternationalizationClientSupport.SetCurrentThreadCulture();
            AcknowledgementFactory.Instance.AcknowledgeAlarmsByStateId(request.StateIds, request.UserName, request.Comment);
            List<EwsAcknowledgeResponse> ewsAcknowledgeResponses = new List<EwsAcknowledgeResponse>();
            // One response per requested id, in request order, each marked valid; a duplicate id
            // yields a duplicate response, and nothing returned by the acknowledgement call feeds
            // into these entries.
            foreach (int stateId in request.StateIds)
            {
                ewsAcknowledgeResponses.Add(new EwsAcknowledgeResponse()
                {
                    Id = stateId,
                    IsValid = true,
                });
            }
            return new ReadOnlyCollection<EwsAcknowledgeResponse>(ewsAcknowledgeResponses);
        }

        [ProviderMethodTypeHint(typeof(AlarmDefinitionFilter))]
        [ProviderMethodTypeHint(typeof(EwsAlarmDefinition))]
        [ProviderMethodTypeHint(typeof(ReadOnlyCollection<EwsAlarmDefinition>))]
        [ProviderMethod("FCA6787B-4075-4AB9-BB7E-B03DCC3313A7")]
        [ProviderResultCache(Enable = false)]
        public ReadOnlyCollection<EwsAlarmDefinition> GetEwsAlarmDefinitions(AlarmDefinitionFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }
            InternationalizationClientSupport.SetCurrentThreadCulture();
            IReadOnlyCollection<AlarmDefinition> alarmDefinitions = AlarmDefinitionFactory.Instance.GetAlarmDefinitions(filter);
            // strs answers membership tests while strs1 keeps first-seen order, so names A, B, A
            // become the list [A, B] and each name is sent to DeviceIdMap only once.
            HashSet<string> strs = new HashSet<string>();
            List<string> strs1 = new List<string>();
            foreach (AlarmDefinition alarmDefinition in alarmDefinitions)
            {
                if (strs.Contains(alarmDefinition.Source.SystemName))
                {
                    continue;
                }
                strs.Add(alarmDefinition.Source.SystemName);
                strs1.Add(alarmDefinition.Source.SystemName);
            }
            Dictionary<string, long> deviceIdsBySourceSystemNames = DeviceIdMap.Instance.GetDeviceIdsBySourceSystemNames(strs1);
            List<EwsAlarmDefinition> ewsAlarmDefinitions = new List<EwsAlarmDefinition>();
            foreach (AlarmDefinition alarmDefinition1 in alarmDefinitions)
            {
                // The dictionary indexer throws KeyNotFoundException if the device map returned no
                // entry for a name; otherwise there is one result per definition, in the factory's
                // order.
                long item = deviceIdsBySourceSystemNames[alarmDefinition1.Source.SystemName];
                EwsAlarmDefinition ewsAlarmDefinition = new EwsAlarmDefinition(alarmDefinition1, item,
                    alarmDefinition1.Source.DisplayName);
                ewsAlarmDefinitions.Add(ewsAlarmDefinition);
            }
            return new ReadOnlyCollection<EwsAlarmDefinition>(ewsAlarmDefinitions);
        }

        [ProviderMethodTypeHint(typeof(AlarmStateFilter))]
        [ProviderMethodTypeHint(typeof(EwsAlarmState))]
        [ProviderMethodTypeHint(typeof(ReadOnlyCollection<EwsAlarmState>))]
        [ProviderMethod("96F1EBA3-5FB2-4C34-85A5-A4AD1249EAA0")]
        [ProviderResultCache(Enable = false)]
        public ReadOnlyCollection<EwsAlarmState> GetEwsAlarmStates(AlarmStateFilter stateFilter)
        {
            if (stateFilter == null)
            {
                throw new ArgumentNullException("stateFilter");
            }
            InternationalizationClientSupport.SetCurrentThreadCulture();
            List<EwsAlarmState> ewsAlarmStates = new List<EwsAlarmState>();
            try
            {
                List<AlarmState> list = AlarmStateFactory.Instance.GetAlarmStates(stateFilter).ToList();
                // With no states, the alarm and device lookups are skipped and an empty collection
                // is returned.
                if (list.Count > 0) {
                    // Several states can share one alarm, so ids are made distinct before the bulk
                    // fetch; for example, states for alarms 5, 5, 7 request [5, 7].
                    List<int> alarmIds = list.Select(state => state.AlarmID).Distinct().ToList();
                    Dictionary<int, Alarm> alarmsById = AlarmFactory.Instance.GetAlarmsById(alarmIds, true, true);
                    HashSet<string> strs = new HashSet<string>();
                    List<string> strs1 = new List<string>();
                    // Names are gathered from every fetched alarm, including ALM_SYSTEM alarms
                    // whose device id is never looked up below.
                    foreach (Alarm value in alarmsById.Values) {
                        if (strs.Contains(value.Source.SystemName)) {
                            continue;
                        }
                        strs.Add(value.Source.SystemName);
                        strs1.Add(value.Source.SystemName);
                    }
                    Dictionary<string, long> deviceIdsBySourceSystemNames = DeviceIdMap.Instance.GetDeviceIdsBySourceSystemNames(strs1);
                    foreach (AlarmState alarmState in list) {
                        long item;
                        // Each state's alarm must be present in alarmsById, otherwise the indexer
                        // throws KeyNotFoundException.
                        Alarm alarm = alarmsById[alarmState.AlarmID];
                        // Alarms of type ALM_SYSTEM get the fixed id -99999 instead of a device
                        // map lookup; every other alarm needs an entry for its source system name.
                        if (alarm.Type == "ALM_SYSTEM") {
                            item = -99999L;
                        } else {
                            item = deviceIdsBySourceSystemNames[alarm.Source.SystemName];
                        }
                        EwsAlarmState ewsAlarmState = new EwsAlarmState();
                        ewsAlarmState.SetEwsAlarmState(alarmState, alarm, item, alarm.Source.DisplayName);
                        ewsAlarmStates.Add(ewsAlarmState);
                    }
                }
            }
            catch (Exception exception) {
                throw exception;
            }
            return new ReadOnlyCollection<EwsAlarmState>(ewsAlarmStates);
        }
    }
}
