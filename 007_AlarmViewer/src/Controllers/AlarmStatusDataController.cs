/*
 * Returns alarm counts for the current user, limited to the devices of the user's teams when team
 * mode is on. GetAlarmCounts first checks the application-access privilege and then builds an
 * AlarmStatusFilter. Inside a using block around the team service, it narrows the filter's devices
 * unless one of the user's teams is the global team. The filled filter goes to a new
 * AlarmStatusLocalizationFactory; a non-null result is returned through BigJson, and null gives a
 * counts-specific error.
 */
namespace Applications.Web.AlarmViewer.Controllers
{
    #region Namespaces

    using System;
    using System.Linq;
    using System.Web;
    using System.Web.Mvc;

    using Applications.Web.Mvc;
    using Applications.Web.Mvc.Filters;
    using Applications.Web.Resources;

    using Framework.Interfaces.Security;
    using Framework.Interfaces.Teams;

    using IonDataApi.Core.Alarms;
    using IonDataApi.Core.Alarms.Data;
    using IonDataApi.Core.Alarms.Data.Filters;
    using IonDataApi.Core.Alarms.Services;

    using AlarmResources = Resx.AlarmViewer;
    #endregion Namespaces

    public class AlarmStatusDataController : DataControllerBase
    {
        #region Constants

        private const string AlarmStatusDataUriPath = "data/alarmStatus";
        
        #endregion Constants

        #region Constructors

        public AlarmStatusDataController()
            : base("Alarm Status Data Service")
        {
        }

        #endregion Constructors
        
        #region Get Actions

        [HttpGet]
        [PmeAuthorize]
        [CompressFilter]
        [Route(AlarmStatusDataUriPath)]
        public ActionResult GetAlarmCounts()
        {
            if (!CanUserAccessAlarmApplication())
            {
                return AccessDeniedActionResult;
            }

            var filter = new AlarmStatusFilter();

            // Apply team sanitization.
            using (var teamService = GetTeamService())
            {
                if (teamService.TeamModeEnabled)
                {
                    // Null-conditional access makes teamIds null when UserAuthorization or Teams
                    // is missing, which is treated as an error below; null team entries are
                    // skipped. The query is lazy, so it is evaluated by the helpers while the team
                    // service is still open.
                    var teamIds = this.UserAuthorization?.Teams?.Where(t => t != null).Select(t => t.Id);
                    if (teamIds == null)
                    {
                        throw new InvalidOperationException("Could not retrieve the teams that the current user belongs to.");
                    }

                    if (!ContainsGlobalTeamId(teamIds))
                    {
                        // The device lookup uses the open team service, so it must stay inside the
                        // using block, because the service is disposed when the block ends.
                        // DeviceFilter is dereferenced without a null check, so a new
                        // AlarmStatusFilter must already supply one.
                        filter.DeviceFilter.SelectedDevices = GetAllDevicesForTeams(teamService, teamIds);
                        // Example: if the lookup returns 0 devices, NoValidTeamDevices becomes
                        // true; any non-zero count sets it to false.
                        filter.DeviceFilter.NoValidTeamDevices = filter.DeviceFilter.SelectedDevices.Count == 0;
                    }
                }
            }

            var alarmCounts = new AlarmStatusLocalizationFactory().GetAlarmCounts(filter);

            if (alarmCounts != null)
            {
                return BigJson(alarmCounts);
            }

            return ErrorResponseBuilder.GetErrorResponse(
                ControllerContext,
                AlarmResources.AV_UnableToFetchAlarmCounts_Message,
                AlarmResources.AV_UnableToFetchAlarmCounts_Details,
                ErrorResponseBuilder.HttpServiceUnavailable);
        }
        #endregion Get Actions
        
        #region Private Helpers

        private bool CanUserAccessAlarmApplication()
        {
            // Gate for the counts action, tested through HasPrivilege with the application-access
            // privilege name.
            return UserAuthorization.HasPrivilege("AlarmViewer.AccessApplication");
        }

        /// <summary>
        /// Builds a new error result on each read, carrying the shared not-authorized title and
        /// message plus the requested URL.
        /// </summary>
        private ActionResult AccessDeniedActionResult
        {
            get
            {
                return CreateErrorActionResult(
                    SharedWebFrameworkResources.Application_NotAuthorizedTitle,
                    SharedWebFrameworkResources.Application_NotAuthorizedMessage,
                    ControllerContext.HttpContext.Request.Url);
            }
        }

        
        #endregion Private Helpers
    }
}
