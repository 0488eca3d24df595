/*
 * Serves incident data: incident categories, the distinct alarm definition IDs of one incident, a
 * filtered incident list and a single incident by ID. Data comes from shared factory instances or
 * a new IncidentLocalizationFactory per request, and each non-null result is returned through
 * BigJson with the usual service-unavailable fallback. The two incident-reading actions also
 * require the ViewIncidents privilege but react differently when it is missing: the list returns
 * an empty array, and the single lookup returns a not-found response. The list filter goes through
 * SanitizeIncidentFilter, which scopes devices by team and can veto the query.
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
    using IonDataApi.Core.Alarms.Data;
    using IonDataApi.Core.Incidents;
    using IonDataApi.Core.Incidents.Data;

    using AlarmResources = Resx.AlarmViewer;

    #endregion Namespaces

    public class IncidentDataController : DataControllerBase
    {
        #region Constants
        private const string IncidentByIdDataUriPath = "data/incident/incidentId/{incidentId}";
        private const string IncidentsFilteredDataUriPath = "data/incidents";
        private const string IncidentUniqueAlarmDefinitionsDataUriPath = "data/incidentalarmdefinitions/{incidentId}";
        private const string IncidentCategoriesPath = "data/incidentCategories";

        /// <summary>
        /// Tested with Privileges.Contains by the list action and the single-incident action; the
        /// categories and alarm-definition-ID actions do not test it.
        /// </summary>
        private const string Privilege_ViewIncidents = "AlarmViewer.ViewIncidents";
        #endregion Constants

        #region Constructors

        public IncidentDataController()
            : base("Incident Data Service")
        {
        }

        #endregion Constructors

        #region Incident Categories View Requests

        [HttpGet]
        [PmeAuthorize]
        [CompressFilter]
        [Route(IncidentCategoriesPath)]
        public ActionResult GetIncidentCategories()
        {
            var categories = ClassificationLocalizationFactory.Instance.GetIncidentClassificationData();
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
        
        #region Incident Data Requests

        [HttpGet]
        [PmeAuthorize]
        [CompressFilter]
        [Route(IncidentUniqueAlarmDefinitionsDataUriPath)]
        public ActionResult GetIncidentUniqueAlarmDefinitionIds(int incidentId)
        {
            // The incident ID comes from the {incidentId} route segment; a null from the shared
            // factory yields the error response.
            var alarmDefinitionIds = IncidentFactory.Instance.GetIncidentUniqueAlarmDefinitionIds(incidentId);
            if (alarmDefinitionIds != null)
            {
                return BigJson(alarmDefinitionIds);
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
        [Route(IncidentsFilteredDataUriPath)]
        public ActionResult GetIncidentDataRequest(IncidentFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            var incidents = new List<IncidentDisplay>();

            // Without the privilege the caller gets a normal JSON empty list, so a denied request
            // looks the same as one with no matches. This check comes after the null check, so a
            // missing filter still throws.
            if (!UserAuthorization.Privileges.Contains(Privilege_ViewIncidents))
            {
                return BigJson(incidents);
            }

            // A null from the sanitizer skips the factory and leaves the list empty.
            filter = SanitizeIncidentFilter(filter);
            if (filter != null)
            {
                incidents = (new IncidentLocalizationFactory().GetIncidentDisplays(filter)).ToList();
            }

            if (incidents != null)
            {
                return BigJson(incidents);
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
        [Route(IncidentByIdDataUriPath)]
        public ActionResult GetIncidentByIdDataRequest(int incidentId)
        {
            if (!UserAuthorization.Privileges.Contains(Privilege_ViewIncidents))
            {
                // Lacking the privilege here gives a not-found response with the text "Invalid
                // privilege", not the empty result used by the list action.
                return GetNotFoundResponse("Invalid privilege");
            }

            var incident = new IncidentLocalizationFactory().GetIncidentDisplay(incidentId);

            if (incident != null)
            {
                return BigJson(incident);
            }

            return ErrorResponseBuilder.GetErrorResponse(
                ControllerContext,
                AlarmResources.AV_UnableToFetchData_Message,
                AlarmResources.AV_UnableToFetchData_Details,
                ErrorResponseBuilder.HttpServiceUnavailable);
        }
        #endregion Incident Data Requests
        
        #region Private Helpers
        
        /// <summary>
        /// Changes the filter in place by replacing its DeviceFilter, then returns the same filter
        /// or null.
        /// </summary>
        private IncidentFilter SanitizeIncidentFilter(IncidentFilter filter)
        {
            filter.DeviceFilter = SanitizeDeviceFilter(filter.DeviceFilter, filter.TeamIds);

            // Operator precedence groups this as (DeviceFilter set and NoValidTeamDevices) or no
            // priorities or no incident types. IncidentTypes takes the place that AlarmTypes has
            // in the alarm filters, and both lists are read without null checks.
            if (filter.DeviceFilter != null && filter.DeviceFilter.NoValidTeamDevices || filter.PriorityFilter.Count == 0 ||
                filter.IncidentTypes.Count == 0)
            {
                return null;
            }

            return filter;
        }
        #endregion Private Helpers       
    }
}
