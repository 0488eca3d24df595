using System.Web.Mvc;
using System.Web.UI;
using Applications.Web.AlarmViewer.Resx;
using Applications.Web.Mvc;
using Applications.Web.Mvc.Filters;
using IonDataApi.Core.PQEvents;
using IonDataApi.Core.PQEvents.Data;

namespace Applications.Web.AlarmViewer.Controllers
{
	public class PQEventDataController : ServiceControllerBase
	{
		/// <summary>
		/// The placeholders must match the action parameter names, or the int ids will not bind.
		/// </summary>
		private const string PQEventByIdDataUriPath = @"data/pqEvent/pqEventId/{pqEventId}";
		private const string PQEventsByIncidentIdDataUriPath = @"data/pqEvent/incidentId/{incidentId}";

		public PQEventDataController() : base("PQ Event Data Service") { }

        /// <summary>
        /// Retrieves the actual data for specific pq event
        /// </summary>
        /// <param name="pqEventId">the pq event data to retrieve.</param>
        /// <returns>pq event data </returns>
        [HttpGet]
        [PmeAuthorize]
		[CompressFilter]
		[Route(PQEventByIdDataUriPath)]
		public ActionResult GetPQEventDataRequest(int pqEventId)
        {
            var eventDisplay = new PQEventLocalizationFactory().GetPQEventDisplays(pqEventId);
            // A null display result becomes a 503 response with the localized unable-to-fetch
            // text.
            if (eventDisplay != null)
                return BigJson(eventDisplay);

            return ErrorResponseBuilder.GetErrorResponse(ControllerContext, Resx.AlarmViewer.AV_UnableToFetchData_Message, Resx.AlarmViewer.AV_UnableToFetchData_Details, 503);
		}

       
        /// <summary>
        /// Retrieves the actual data for specific incident id.
        /// </summary>
        /// <param name="incidentId">the incident id data to retrieve.</param>
        /// <returns>pq event data </returns>
        [HttpGet]
        [PmeAuthorize]
		[CompressFilter]
		[Route(PQEventsByIncidentIdDataUriPath)]
		public ActionResult GetPQEventsByIncidentId(int incidentId)
        {
            // The representative event is serialized as returned. There is no null-to-error
            // mapping here, unlike the single-event lookup.
            var pqEventDisplay = new PQEventLocalizationFactory().GetRepresentativePQEvent(incidentId);

            return BigJson(pqEventDisplay);
        }

    }
}
