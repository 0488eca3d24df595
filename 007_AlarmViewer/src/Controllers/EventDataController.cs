/*
 * Returns raw events matching a posted EventFilter. The filter is checked for null and passed
 * through SanitizeEventFilter for team-based device scoping. If it survives, it goes to a new
 * RawEventLocalizationFactory, whose displays are turned into a list and returned through BigJson.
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
    using IonDataApi.Core.RawEvents;
    using IonDataApi.Core.RawEvents.Data;

    using AlarmResources = Resx.AlarmViewer;

    #endregion Namespaces

    public class EventDataController : DataControllerBase
    {
        #region Constants

        private const string EventsFilteredDataUriPath = "data/events";

        #endregion Constants
        
        #region Constructors

        public EventDataController()
            : base("Raw Event Data Service")
        {
        }

        #endregion Constructors

        #region Event Data Requests

        [HttpPost]
        [PmeAuthorize]
        [CompressFilter]
        [Route(EventsFilteredDataUriPath)]
        public ActionResult GetEventsDataRequest(EventFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            // Empty default: when sanitization vetoes the filter, the caller still gets an empty
            // JSON array.
            var rawEvents = new List<RawEventDisplay>();

            filter = SanitizeEventFilter(filter);
            if (filter != null)
            {
                // ToList runs the factory's sequence at once, so the whole result is built before
                // it is handed to BigJson.
                rawEvents = (new RawEventLocalizationFactory().GetRawEventDisplays(filter)).ToList();
            }

            if (rawEvents != null)
            {
                return BigJson(rawEvents);
            }

            return ErrorResponseBuilder.GetErrorResponse(
                ControllerContext,
                AlarmResources.AV_UnableToFetchData_Message,
                AlarmResources.AV_UnableToFetchData_Details,
                ErrorResponseBuilder.HttpServiceUnavailable);
        }
        #endregion Event Requests
        
        #region Private Helpers
        
        /// <summary>
        /// Unlike the alarm and incident variants, this veto looks only at the device filter. It
        /// returns null just when the sanitized DeviceFilter exists and has NoValidTeamDevices set,
        /// with no priority or type checks. The filter is changed in place.
        /// </summary>
        private EventFilter SanitizeEventFilter(EventFilter filter)
        {
            filter.DeviceFilter = SanitizeDeviceFilter(filter.DeviceFilter, filter.TeamIds);

            if (filter.DeviceFilter != null && filter.DeviceFilter.NoValidTeamDevices)
            {
                return null;
            }

            return filter;
        }

        #endregion Private Helpers
    }
}
