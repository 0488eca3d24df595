/*
 * Serves the Alarm Viewer's entry page and decides which view it opens. Index checks the access
 * privilege and then the license, returning an error result if either fails, and then clears its
 * three TempData keys. A missing id gives the default view along with back-processing state, the
 * waveform comparison id gives that view, and any other id is stored in TempData and opens the
 * alarm view. Any exception is logged and turned into a could-not-load error result.
 */
using System;
using System.Web.Mvc;
using System.Web.UI;
using Applications.Web.Mvc;
using Applications.Web.Resources;
using Framework.Common.ClientServices;
using Framework.Interfaces.Security;
using IonDataApi.Core.Alarms.Data;
using IonDataApi.Core.RawEvents.Data;

namespace Applications.Web.AlarmViewer.Controllers
{
    public class HomeController : ServiceControllerBase
    {
        /// <summary>
        /// These keys are public so that other code can read the same TempData entries.
        /// </summary>
        public const string IsBackProcessingCompleteDataKey = "IsBackProcessingCompleteDataKey";
        public const string BackProcessingProgressValuesDataKey = "BackProcessingProgressValues";
        public const string SpecificAlarmViewIdDataKey = "AlarmViewId"; //view contains the specific alarm view id to open
        private const string LicenseKey_WebBannerEnabled = @"IE7_Override_Bannerless_Apps";
        private const string WaveformCompareView = "WaveformCompare";
        private const string AlarmView = "AlarmView";

        private bool _isAlarmApplicationLicensed;

        public HomeController() : base("Alarm Viewer Application") { }

        protected override bool EnableClientFramework => true;

        protected override Func<Exception, ActionResult> ExceptionActionResultFactory => GetExceptionResponse;

        public bool IsAlarmApplicationLicensed
        {
            get
            {
                // Only a true result is cached; while it is false, each read asks the licensing
                // client again.
                if (!_isAlarmApplicationLicensed)
                {
                    _isAlarmApplicationLicensed = LicensingClient.IsFeatureActive(LicenseKey_WebBannerEnabled);
                }
                return _isAlarmApplicationLicensed;
            }
        }


        public ActionResult Index(string id)
        {
            // Captured before the try so that the catch can also pass it to the error result.
            var requestedUri = ControllerContext.HttpContext.Request.Url;

            try
            {
                if (!UserAuthorization.HasPrivilege("AlarmViewer.AccessApplication"))
                    return CreateErrorActionResult(SharedWebFrameworkResources.Application_NotAuthorizedTitle, SharedWebFrameworkResources.Application_NotAuthorizedMessage, requestedUri);


                if (!IsAlarmApplicationLicensed)
                    return CreateErrorActionResult(SharedWebFrameworkResources.Application_NotLicensedTitle, SharedWebFrameworkResources.Application_NotLicensedMessage, requestedUri);

                //clear temp data
                TempData.Remove(SpecificAlarmViewIdDataKey);
                // TempData keeps values across requests and Add throws on an existing key, so all
                // three keys are removed before any is added.
                TempData.Remove(IsBackProcessingCompleteDataKey);
                TempData.Remove(BackProcessingProgressValuesDataKey);

                if (String.IsNullOrEmpty(id))
                {
                    var isFullPQBacklogProcessingComplete = ConfigurationFactory.Instance.IsFullPQBacklogProcessingComplete();
                    // Stored as the string "true" or "false" rather than as a bool.
                    TempData.Add(IsBackProcessingCompleteDataKey, isFullPQBacklogProcessingComplete ? "true" : "false");
                    var processingReport = new int[0];
                    //add the back processing report results to the temp data that will be injected into the view.
                    if (!isFullPQBacklogProcessingComplete)
                    {
                        processingReport = RawEventFactory.Instance.GetAlarmProcessingReport();
                    }
                    // The report is fetched only while backlog processing is unfinished; otherwise
                    // the empty array joins to an empty string. A report of {3, 10, 42} becomes
                    // "3,10,42".
                    TempData.Add(BackProcessingProgressValuesDataKey, String.Join(",", processingReport));
                    return View();
                }

                //check to see if this is a special case route that does not load a specific alarm view
                if (id.Equals(WaveformCompareView, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The comparison ignores case, so "waveformcompare" also opens this view.
                    return View(WaveformCompareView);
                }

                //alarm view 
                TempData.Add(SpecificAlarmViewIdDataKey, id);
                // Any other non-empty id is taken as an alarm view id without being checked here.
                return View(AlarmView);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError(ex, null, "Could not load application: {0}", ex.Message);
                return CreateErrorActionResult(SharedWebFrameworkResources.Application_CouldNotLoadTitle, SharedWebFrameworkResources.Application_CouldNotLoadMessage, requestedUri);
            }
        }
    }
}
