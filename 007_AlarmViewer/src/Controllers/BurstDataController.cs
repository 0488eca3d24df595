/*
 * Returns burst records matching a posted BurstFilter, converting the factory's results into
 * display objects before returning them through BigJson.
 */
namespace Applications.Web.AlarmViewer.Controllers
{
    #region Namespaces

    using System.Web.Mvc;

    using Applications.Web.Mvc;
    using Applications.Web.Mvc.Filters;

    using IonDataApi.Core.Bursts.Data;

    using AlarmResources = Resx.AlarmViewer;

    #endregion Namespaces

    public class BurstDataController : DataControllerBase
    {
        #region Constants
        private const string BurstsFilteredPath = "data/bursts";
        #endregion Constants

        #region Constructors

        public BurstDataController()
            : base("Burst Data Service")
        {
        }
        #endregion Constructors

        #region Data Requests

       [HttpPost]
        [PmeAuthorize]
        [CompressFilter]
        [Route(BurstsFilteredPath)]
        public ActionResult GetBursts(BurstFilter filter)
        {
            // The filter reaches the shared BurstFactory as bound, with no null check and no team
            // device sanitization in this action. The static ConvertToBurstDisplay then maps the
            // result, and only a null return from it leads to the error response.
            var bursts = BurstFactory.ConvertToBurstDisplay(BurstFactory.Instance.GetBursts(filter));
            if (bursts != null)
            {
                return BigJson(bursts);
            }

            return ErrorResponseBuilder.GetErrorResponse(
                ControllerContext,
                AlarmResources.AV_UnableToFetchData_Message,
                AlarmResources.AV_UnableToFetchData_Details,
                ErrorResponseBuilder.HttpServiceUnavailable);
        }

        #endregion Data Requests
    }
}
