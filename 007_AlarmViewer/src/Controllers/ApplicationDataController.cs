/*
 * Provides the alarm viewer's quantity sets through a single GET action that reads them from the
 * shared QuantitySetLocalizationFactory instance.
 */
namespace Applications.Web.AlarmViewer.Controllers
{
    #region Namespaces

    using System.Web.Mvc;

    using Applications.Web.Mvc;
    using Applications.Web.Mvc.Filters;

    using Framework.Interfaces.Teams;

    using IonDataApi.Core;
    using IonDataApi.Core.Alarms;
    using IonDataApi.Core.Alarms.Data;
    using IonDataApi.Core.Alarms.Data.Filters;
    using IonDataApi.Core.IonQuantities.Data;

    using AlarmResources = Resx.AlarmViewer;

    #endregion Namespaces

    public class ApplicationDataController : ServiceControllerBase
    {
        #region Constants

        /// <summary>
        /// Fixed route with no placeholders; the action behind it takes no parameters.
        /// </summary>
        private const string QuantitySetsPath = "data/quantitySets";
        
        #endregion Constants

        #region Constructors

        public ApplicationDataController()
            : base("Application Data Service")
        {
        }

        #endregion Constructors

        #region Application View Requests

        [HttpGet]
        [PmeAuthorize]
        [CompressFilter]
        [Route(QuantitySetsPath)]
        public ActionResult GetQuantitySets()
        {
            // With no input, the result depends only on the factory. A non-null result is returned
            // through BigJson, and null becomes the service-unavailable error built from the
            // general fetch-failure resource strings.
            var quantitySets = QuantitySetLocalizationFactory.Instance.GetQuantitySets();
            if (quantitySets != null)
            {
                return BigJson(quantitySets);
            }

            return ErrorResponseBuilder.GetErrorResponse(
                ControllerContext,
                AlarmResources.AV_UnableToFetchData_Message,
                AlarmResources.AV_UnableToFetchData_Details,
                ErrorResponseBuilder.HttpServiceUnavailable);
        }
        #endregion Alarm Data Requests
    }
}
