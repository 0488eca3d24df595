/*
 * Returns waveform bundles for a posted WaveformFilter, taken from the shared WaveformFactory
 * instance.
 */
using System.Web.Mvc;

using Applications.Web.Mvc;
using Applications.Web.Mvc.Filters;

using IonDataApi.Core;
using IonDataApi.Core.Waveforms.Data;

namespace Applications.Web.AlarmViewer.Controllers
{
    public class WaveformDataController : ServiceControllerBase
    {
        #region Constants

        private const string WaveformsDataUriPath = "data/waveforms";

        #endregion Constants

        #region Constructors

        public WaveformDataController()
            : base("Waveform Data Service")
        {
        }

        #endregion Constructors

        #region Waveform Requests

        [HttpPost]
        [PmeAuthorize]
        [CompressFilter]
        [Route(WaveformsDataUriPath)]
        public ActionResult GetWaveformData(WaveformFilter filter)
        {
            // There is no null check and no error branch, so the filter goes to the factory as
            // bound, and whatever comes back, null included, is passed to BigJson.
            var waveformBundles = WaveformFactory.Instance.GetWaveformBundles(filter);
            return BigJson(waveformBundles);
        }

        #endregion Waveform Requests
    }
}
