/*
 * Serves acknowledgement data for the alarm viewer. One GET action returns the acknowledgements
 * that match a filter. Two POST actions acknowledge alarms, chosen either by incident IDs or by
 * alarm definition IDs. Each action creates a new AcknowledgementLocalizationFactory, so no state
 * is kept between requests. The two acknowledging actions check the acknowledge privilege first,
 * and only then pass the caller's user name and comment to the factory, whose result is wrapped by
 * BigJson.
 */
namespace Applications.Web.AlarmViewer.Controllers
{
    #region Namespaces

    using System;
    using System.Collections.Generic;
    using System.Web.Mvc;

    using Applications.Web.Mvc;
    using Applications.Web.Mvc.Filters;

    using IonDataApi.Core;
    using IonDataApi.Core.Alarms;
    using IonDataApi.Core.Alarms.Data;
    using IonDataApi.Core.Alarms.Data.Filters;

    using AlarmResources = Resx.AlarmViewer;

    #endregion Namespaces

    public class AcknowledgementDataController : ServiceControllerBase
    {
        #region Constants

        private const string AcknowledgeAlarmsByIncidentIdsPath = "data/acknowledge/incidentids";
        private const string AcknowledgeAlarmsByAlarmDefinitionIdsPath = "data/acknowledge/alarmdefinitions";
        private const string AcknowledgementsFilteredPath = "data/acknowledgments";

        /// <summary>
        /// Privilege string looked up in UserAuthorization.Privileges by both POST actions;
        /// changing it changes which users may acknowledge alarms.
        /// </summary>
        private const string Permission_AcknowledgeAlarms = "AlarmViewer.AcknowledgeAlarm";
        /// <summary>
        /// Literal text sent back in the authorization-failed response; unlike the AlarmResources
        /// messages it does not come from a resource file.
        /// </summary>
        private const string Error_CannotAcknowledgeAlarms = "The user does not have permission to acknowledge alarms.";
        #endregion Constants
        
        #region Constructors

        public AcknowledgementDataController()
            : base("Acknowledgment Data Service")
        {
        }

        #endregion Constructors

        #region Acknowledgement Data Requests

        [HttpGet]
        [PmeAuthorize]
        [CompressFilter]
        [Route(AcknowledgementsFilteredPath)]
        public ActionResult GetAcknowledgementsFiltered(AcknowledgementFilter ackFitler)
        {
            // A missing filter raises ArgumentNullException instead of an error response; a null
            // result from the factory, by contrast, becomes the service-unavailable response
            // below.
            if (ackFitler == null)
            {
                throw new ArgumentNullException("ackFitler");
            }

            var ackDisplay = new AcknowledgementLocalizationFactory().GetAcknowledgementsForAlarmDefinition(ackFitler);
            if (ackDisplay != null)
            {
                return BigJson(ackDisplay);
            }

            return ErrorResponseBuilder.GetErrorResponse(
                ControllerContext,
                AlarmResources.AV_UnableToFetchData_Message,
                AlarmResources.AV_UnableToFetchData_Details,
                ErrorResponseBuilder.HttpServiceUnavailable);
        }
        #endregion Alarm Data Requests

        [HttpPost]
        [PmeAuthorize]
        [Route(AcknowledgeAlarmsByIncidentIdsPath)]
        public ActionResult AcknowledgeIncidentAlarms(List<int> ids, string comment)
        {
            // The privilege is tested before any factory is created, so a denied caller triggers
            // no acknowledgement and gets the authorization-failed response.
            if (!UserAuthorization.Privileges.Contains(Permission_AcknowledgeAlarms))
            {
                return ErrorResponseBuilder.GetAuthorizationFailedResponse(ControllerContext, Error_CannotAcknowledgeAlarms);
            }

            // The user name comes from the server-side identity, not from the request body, while
            // the ids and comment are passed on exactly as bound.
            var acknowleded = new AcknowledgementLocalizationFactory().AcknowledgeAlarmsByIncidentId(
                ids,
                UserAuthorization.UserIdentity.UserName,
                comment);
            return BigJson(acknowleded);
        }

        [HttpPost]
        [PmeAuthorize]
        [Route(AcknowledgeAlarmsByAlarmDefinitionIdsPath)]
        public ActionResult AcknowledgeAlarmDefinitions(List<int> ids, string comment)
        {
            // Same privilege gate as the incident action; only the factory method differs,
            // selecting alarms by definition ID.
            if (!UserAuthorization.Privileges.Contains(Permission_AcknowledgeAlarms))
            {
                return ErrorResponseBuilder.GetAuthorizationFailedResponse(ControllerContext, Error_CannotAcknowledgeAlarms);
            }

            var acknowleded = new AcknowledgementLocalizationFactory().AcknowledgeAlarmsByAlarmDefinitionId(
                ids,
                UserAuthorization.UserIdentity.UserName,
                comment);
            return BigJson(acknowleded);
        }
    }
}
