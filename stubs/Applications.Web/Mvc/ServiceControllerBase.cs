// Stand-in for the maker's web framework (Applications.Web): the base of the web applications' controllers: the signed-in
// user's authorization, JSON results without MVC's size limit, error responses and the error page, and exception handling.
using System;
using System.Web.Mvc;
using System.Web.Routing;
using Applications.Web.Mvc.Filters;
using Applications.Web.Resources;
using Framework.Interfaces.Security;

namespace Applications.Web.Mvc
{
    public abstract class ServiceControllerBase : Controller
    {
        /// <summary>The view data entry that tells the views whether to load the client framework.</summary>
        public const string EnableClientFrameworkDataKey = "EnableClientFramework";

        private const string ErrorControllerName = "Error";
        private const string ErrorActionName = "Index";

        private UserAuthorization _userAuthorization;

        protected ServiceControllerBase(string serviceName)
        {
            if (string.IsNullOrWhiteSpace(serviceName))
            {
                throw new ArgumentException("A service needs a name.", nameof(serviceName));
            }
            ServiceName = serviceName;
        }

        /// <summary>Gets the name of the service, as the log shows it.</summary>
        public string ServiceName { get; private set; }

        /// <summary>Gets a value telling the views whether to load the client framework (view data "EnableClientFramework").</summary>
        protected virtual bool EnableClientFramework => false;

        /// <summary>
        /// Gets what answers a request whose action threw (after the exception is logged): by default a JSON error response
        /// (<see cref="GetServiceExceptionResponse"/>); <c>null</c> leaves the exception to MVC.
        /// </summary>
        protected virtual Func<Exception, ActionResult> ExceptionActionResultFactory => GetServiceExceptionResponse;

        /// <summary>
        /// Gets the authorization of the request's user: the one that <see cref="PmeAuthorizeAttribute"/> made the request's
        /// user, else the one the application's settings configure; <c>null</c> when no user is configured.
        /// </summary>
        protected UserAuthorization UserAuthorization
        {
            get
            {
                if (_userAuthorization == null)
                {
                    _userAuthorization = (HttpContext == null ? null : HttpContext.User as UserAuthorization)
                        ?? PmeAuthorizeAttribute.GetConfiguredAuthorization();
                }
                return _userAuthorization;
            }
        }

        /// <summary>
        /// A JSON result of <paramref name="data"/>, allowed for GET requests, without MVC's 4 MB limit.
        /// </summary>
        protected ActionResult BigJson(object data)
        {
            return new BigJsonResult(data);
        }

        /// <summary>
        /// The response to a request for something that does not exist (HTTP 404, JSON error).
        /// </summary>
        protected ActionResult GetNotFoundResponse(string message)
        {
            return ErrorResponseBuilder.GetErrorResponse(ControllerContext, message, null, ErrorResponseBuilder.HttpNotFound);
        }

        /// <summary>
        /// The error page: a redirect to the application's ErrorController.Index with the title, the message and the address to
        /// try again.
        /// </summary>
        protected ActionResult CreateErrorActionResult(string title, string message, Uri tryAgainUri)
        {
            var values = new RouteValueDictionary
            {
                { "title", title },
                { "message", message }
            };
            if (tryAgainUri != null)
            {
                values.Add("tryAgainUri", tryAgainUri.ToString());
            }
            return RedirectToAction(ErrorActionName, ErrorControllerName, values);
        }

        /// <summary>
        /// The error page for an exception of a page request (the details are in the log).
        /// </summary>
        protected ActionResult GetExceptionResponse(Exception exception)
        {
            var request = HttpContext == null ? null : HttpContext.Request;
            return CreateErrorActionResult(SharedWebFrameworkResources.Application_AnErrorOccurred,
                SharedWebFrameworkResources.Application_SeeTheDiagnosticLogForDetails, request == null ? null : request.Url);
        }

        /// <summary>
        /// The JSON error response for an exception of a data request: 400 for an invalid argument (with its message),
        /// 403 for a refused access, else 500 (the details are in the log).
        /// </summary>
        protected ActionResult GetServiceExceptionResponse(Exception exception)
        {
            if (exception is ArgumentException)
            {
                return ErrorResponseBuilder.GetErrorResponse(ControllerContext, SharedWebFrameworkResources.Application_AnErrorOccurred,
                    exception.Message, ErrorResponseBuilder.HttpBadRequest);
            }
            if (exception is UnauthorizedAccessException)
            {
                return ErrorResponseBuilder.GetAuthorizationFailedResponse(ControllerContext, exception.Message);
            }
            return ErrorResponseBuilder.GetErrorResponse(ControllerContext, SharedWebFrameworkResources.Application_AnErrorOccurred,
                SharedWebFrameworkResources.Application_SeeTheDiagnosticLogForDetails, ErrorResponseBuilder.HttpInternalServerError);
        }

        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            ViewData[EnableClientFrameworkDataKey] = EnableClientFramework;
            base.OnActionExecuting(filterContext);
        }

        protected override void OnException(ExceptionContext filterContext)
        {
            if (filterContext == null)
            {
                throw new ArgumentNullException(nameof(filterContext));
            }

            var exception = filterContext.Exception;
            var request = filterContext.HttpContext == null ? null : filterContext.HttpContext.Request;
            Logger.Instance.LogError(exception, ServiceName, "{0} {1} failed: {2}",
                request == null ? null : request.HttpMethod, request == null ? null : request.RawUrl, exception.Message);

            var factory = ExceptionActionResultFactory;
            if (factory != null && !filterContext.ExceptionHandled)
            {
                filterContext.Result = factory(exception);
                filterContext.ExceptionHandled = true;
            }
            base.OnException(filterContext);
        }
    }
}
