/*
 * Renders a shared error view, using default title and message resources when none are given. A
 * retry link is kept only if it points at the same site as the current request.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Applications.Web.Models;
using Applications.Web.Resources;

namespace Applications.Web.AlarmViewer.Controllers
{
    public class ErrorController : Controller
    {
        public ActionResult Index(string title, string message, Uri tryAgainUri)
        {
            var model = new ErrorMessageModel()
            {
                Title = title ?? SharedWebFrameworkResources.Application_AnErrorOccurred,
                Message = message ?? SharedWebFrameworkResources.Application_SeeTheDiagnosticLogForDetails,
                TryAgainUri = GetSanitizedUri(tryAgainUri),
            };

            return View("Index", "~/Views/Error/_Error.cshtml", model);
        }

        private Uri GetSanitizedUri(Uri uri)
        {
            if (uri == null)
                return null;

            var uriBase = HttpContext.Request.Url;
            if (uriBase == null)
                return null;

            var sanitizedUri = new Uri(uriBase, uri.PathAndQuery);
            if (!uri.Equals(sanitizedUri))
                return null;

            return uri;
        }
    }
}
