/*
 * Serves alarm definitions, either as a filtered list posted as an AlarmDefinitionFilter or as a
 * single definition whose ID is part of the URL. Both actions create a new
 * AlarmDefinitionLocalizationFactory and return its result through BigJson, falling back to the
 * service-unavailable error when the result is null. The filtered action first runs
 * SanitizeAlarmDefinitionFilter, which applies the base-class device sanitization for the filter's
 * teams and can cut the query short with an empty list.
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

    public class AlarmDefinitionDataController : DataControllerBase
    {
        #region Constants
        private const string AlarmDefinitionsFilteredDataUriPath = "data/alarmdefinitions";
        /// <summary>
        /// The {alarmDefinitionId} placeholder binds to the parameter of the GET overload. That
        /// overload shares its name with the POST action and is told apart by HTTP verb and route.
        /// </summary>
        private const string AlarmDefinitionByIdDataUriPath = "data/alarmDefinition/alarmDefinitionId/{alarmDefinitionId}";
        #endregion Constants

        #region Constructors

        public AlarmDefinitionDataController()
            : base("Alarm Definition Data Service")
        {
        }

        #endregion Constructors

        #region Alarm Definition Data Requests

        [HttpPost]
        [PmeAuthorize]
        [CompressFilter]
        [Route(AlarmDefinitionsFilteredDataUriPath)]
        public ActionResult GetAlarmDefinitionsDataRequest(AlarmDefinitionFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            // Empty default, so a vetoed filter answers with an empty array rather than an error.
            var alarmDefinitions = new List<AlarmDefinitionDisplay>();

            filter = SanitizeAlarmDefinitionFilter(filter);
            if (filter != null)
            {
                alarmDefinitions = new AlarmDefinitionLocalizationFactory().GetAlarmDefinitions(filter).ToList();
            }

            if (alarmDefinitions != null)
            {
                return BigJson(alarmDefinitions);
            }

            return ErrorResponseBuilder.GetErrorResponse(
                ControllerContext,
                AlarmResources.AV_UnableToFetchData_Message,
                AlarmResources.AV_UnableToFetchData_Details,
                ErrorResponseBuilder.HttpServiceUnavailable);
        }

        [HttpGet]
        [PmeAuthorize]
        [CompressFilter]
        [Route(AlarmDefinitionByIdDataUriPath)]
        public ActionResult GetAlarmDefinitionsDataRequest(int alarmDefinitionId)
        {
            // A single definition is fetched; a null result covers both a missing ID and a failed
            // fetch, and both lead to the error response.
            var alarmDefinitions = new AlarmDefinitionLocalizationFactory().GetAlarmDefinition(alarmDefinitionId);

            if (alarmDefinitions != null)
            {
                return BigJson(alarmDefinitions);
            }

            return ErrorResponseBuilder.GetErrorResponse(
                ControllerContext,
                AlarmResources.AV_UnableToFetchData_Message,
                AlarmResources.AV_UnableToFetchData_Details,
                ErrorResponseBuilder.HttpServiceUnavailable);
        }

        /// <summary>
        /// Changes the filter in place by replacing its DeviceFilter with the sanitized one, then
        /// returns the same filter or null.
        /// </summary>
        private AlarmDefinitionFilter SanitizeAlarmDefinitionFilter(AlarmDefinitionFilter filter)
        {
            filter.DeviceFilter = SanitizeDeviceFilter(filter.DeviceFilter, filter.TeamIds);

            // Same veto as for alarms: since && binds before ||, a device filter flagged
            // NoValidTeamDevices, an empty PriorityFilter or an empty AlarmTypes list each returns
            // null; both lists must be non-null.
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
