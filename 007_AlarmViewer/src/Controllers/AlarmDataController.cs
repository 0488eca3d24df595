/*
 * Exposes read-only alarm endpoints: alarm categories, alarms for a set of incidents or for one
 * alarm definition with paging, a single alarm by alarm ID or by event ID, and alarms matching a
 * full AlarmFilter. Each action gets its data from a factory, either the shared
 * ClassificationLocalizationFactory instance or a new AlarmLocalizationFactory per request. A
 * non-null result is returned through BigJson; otherwise the action returns the
 * service-unavailable error built from the same AlarmResources strings. Only the filtered action
 * reshapes its input: SanitizeAlarmFilter rewrites the device filter from the caller's team IDs
 * and can veto the query, in which case an empty list is returned.
 */
namespace Applications.Web.AlarmViewer.Controllers
{
    #region Namespaces

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Mvc;

    using Applications.Web.Mvc;
    using Applications.Web.Mvc.Filters;

    using IonDataApi.Core;
    using IonDataApi.Core.Alarms;
    using IonDataApi.Core.Alarms.Data;
    using IonDataApi.Core.Alarms.Data.Filters;

    using AlarmResources = Resx.AlarmViewer;

    #endregion Namespaces

    public class AlarmDataController : DataControllerBase
    {
        #region Constants
        
        /// <summary>
        /// These route templates have no placeholders, so IDs, paging values and include flags come
        /// from bound request values rather than from the URL path.
        /// </summary>
        private const string AlarmsByIncidentIdUriPath = "data/alarms/incidentid";
        private const string AlarmsByAlarmDefinitionIdUriPath = "data/alarms/alarmdefinitionid";
        private const string AlarmsFilteredDataUriPath = "data/alarms";
        private const string AlarmByIdDataUriPath = "data/alarm/alarmId";
        private const string AlarmByEventIdUriPath = "data/alarm/eventId";
        private const string AlarmCategoriesPath = "data/alarmCategories";
        
        #endregion Constants

        #region Constructors

        public AlarmDataController()
            : base("Alarm Data Service")
        {
        }

        #endregion Constructors

        #region Alarm Categories View Requests

        [HttpGet]
        [PmeAuthorize]
        [CompressFilter]
        [Route(AlarmCategoriesPath)]
        public ActionResult GetAlarmCategories()
        {
            // Category data comes from a shared singleton; a null result is the only case that
            // maps to the service-unavailable error.
            var categories = ClassificationLocalizationFactory.Instance.GetAlarmClassificationData();
            if (categories != null)
            {
                return BigJson(categories);
            }

            return ErrorResponseBuilder.GetErrorResponse(
                ControllerContext,
                AlarmResources.AV_UnableToFetchData_Message,
                AlarmResources.AV_UnableToFetchData_Details,
                ErrorResponseBuilder.HttpServiceUnavailable);
        }

        #endregion

        #region Alarm Data Requests

        [HttpPost]
        [PmeAuthorize]
        [CompressFilter]
        [Route(AlarmsByIncidentIdUriPath)]
        public ActionResult GetAlarmsForIncidentDataRequest(int[] incidentIds, bool includeEvents, bool includePQEvents, int pageSize, int pageNumber)
        {
            var factory = new AlarmLocalizationFactory();
            // Request parameters bind by name, so their order in the signature does not matter to
            // clients. The factory takes paging before the event flags: for example, pageSize 50
            // and pageNumber 2 are passed second and third, ahead of includeEvents.
            var alarms = factory.GetAlarmsForIncidentData(
                incidentIds,
                pageSize,
                pageNumber,
                includeEvents,
                includePQEvents);

            if (alarms != null)
            {
                return BigJson(alarms);
            }

            return ErrorResponseBuilder.GetErrorResponse(
                ControllerContext,
                AlarmResources.AV_UnableToFetchData_Message,
                AlarmResources.AV_UnableToFetchData_Details,
                ErrorResponseBuilder.HttpServiceUnavailable);
        }

        [HttpPost]
        [PmeAuthorize]
        [CompressFilter]
        [Route(AlarmByIdDataUriPath)]
        public ActionResult GetAlarmByIdDataRequest(int alarmId, bool includeEvents, bool includePQEvents)
        {
            var factory = new AlarmLocalizationFactory();
            // A null result from this lookup yields the service-unavailable error, so an unknown
            // alarm ID and a failed fetch are not told apart here.
            var alarms = factory.GetAlarmById(alarmId, includeEvents, includePQEvents);

            if (alarms != null)
            {
                return BigJson(alarms);
            }

            return ErrorResponseBuilder.GetErrorResponse(
                ControllerContext,
                AlarmResources.AV_UnableToFetchData_Message,
                AlarmResources.AV_UnableToFetchData_Details,
                ErrorResponseBuilder.HttpServiceUnavailable);
        }

        [HttpPost]
        [PmeAuthorize]
        [CompressFilter]
        [Route(AlarmByEventIdUriPath)]
        public ActionResult GetAlarmByEventId(int eventId, bool includeEvents, bool includePQEvents)
        {
            var factory = new AlarmLocalizationFactory();
            // Same shape as the lookup by alarm ID, but keyed by event ID; the two include flags
            // are forwarded unchanged, and null is handled the same way.
            var alarms = factory.GetAlarmByEventId(eventId, includeEvents, includePQEvents);

            if (alarms != null)
            {
                return BigJson(alarms);
            }

            return ErrorResponseBuilder.GetErrorResponse(
                ControllerContext,
                AlarmResources.AV_UnableToFetchData_Message,
                AlarmResources.AV_UnableToFetchData_Details,
                ErrorResponseBuilder.HttpServiceUnavailable);
        }

        [HttpPost]
        [PmeAuthorize]
        [CompressFilter]
        [Route(AlarmsByAlarmDefinitionIdUriPath)]
        public ActionResult GetAlarmsForAlarmDefinitionDataRequest(int alarmDefinitionId, int pageSize, int pageNumber, bool includeEvents, bool includePQEvents)
        {
            var factory = new AlarmLocalizationFactory();
            // Here the factory arguments follow the action's signature order: definition ID, then
            // page size and page number, then the two event flags.
            var alarms = factory.GetAlarmsForAlarmDefinitionData(
                alarmDefinitionId,
                pageSize,
                pageNumber,
                includeEvents,
                includePQEvents);

            if (alarms != null)
            {
                return BigJson(alarms);
            }

            return ErrorResponseBuilder.GetErrorResponse(
                ControllerContext,
                AlarmResources.AV_UnableToFetchData_Message,
                AlarmResources.AV_UnableToFetchData_Details,
                ErrorResponseBuilder.HttpServiceUnavailable);
        }

        [HttpPost]
        [PmeAuthorize]
        [CompressFilter]
        [Route(AlarmsFilteredDataUriPath)]
        public ActionResult GetAlarmsDataRequest(AlarmFilter filter)
        {
            // A null filter throws, so a body that fails to bind is not turned into an empty
            // result.
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            // Starts as an empty list so that a vetoed filter still produces a JSON array with no
            // alarms rather than an error.
            var alarms = new List<AlarmDisplay>();

            // The sanitized filter replaces the bound one; null means the query is vetoed, so the
            // factory is not called.
            filter = SanitizeAlarmFilter(filter);
            if (filter != null)
            {
                alarms = new AlarmLocalizationFactory().GetAlarms(filter).ToList();
            }

            if (alarms != null)
            {
                return BigJson(alarms);
            }

            return ErrorResponseBuilder.GetErrorResponse(
                ControllerContext,
                AlarmResources.AV_UnableToFetchData_Message,
                AlarmResources.AV_UnableToFetchData_Details,
                ErrorResponseBuilder.HttpServiceUnavailable);
        }

        /// <summary>
        /// Changes the passed filter in place by overwriting its DeviceFilter, then returns either
        /// that same object or null.
        /// </summary>
        private AlarmFilter SanitizeAlarmFilter(AlarmFilter filter)
        {
            // The base-class SanitizeDeviceFilter receives the requested device filter together
            // with the filter's TeamIds; its result, which may be null, replaces DeviceFilter.
            filter.DeviceFilter = SanitizeDeviceFilter(filter.DeviceFilter, filter.TeamIds);

            // Because && binds tighter than ||, this reads as (DeviceFilter set and
            // NoValidTeamDevices) or no priorities or no alarm types. For example, a filter with
            // two priorities but an empty AlarmTypes list is vetoed. PriorityFilter and AlarmTypes
            // are read without null checks, so both must be present.
            if (filter.DeviceFilter != null && filter.DeviceFilter.NoValidTeamDevices || filter.PriorityFilter.Count == 0 ||
                filter.AlarmTypes.Count == 0)
            {
                return null;
            }

            return filter;
        }
        #endregion Alarm Data Requests
    }
}
