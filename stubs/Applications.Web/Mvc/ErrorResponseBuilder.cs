// Stand-in for the maker's web framework (Applications.Web): the JSON error responses of the data services.
using System;
using System.Web.Mvc;

namespace Applications.Web.Mvc
{
    /// <summary>
    /// Builds the error response of a data service request: the HTTP status, and a JSON body
    /// <c>{ "Message": ..., "Details": ..., "StatusCode": ... }</c>.
    /// </summary>
    public static class ErrorResponseBuilder
    {
        public const int HttpBadRequest = 400;
        public const int HttpUnauthorized = 401;
        public const int HttpForbidden = 403;
        public const int HttpNotFound = 404;
        public const int HttpRequestEntityTooLarge = 413;
        public const int HttpInternalServerError = 500;
        public const int HttpServiceUnavailable = 503;

        /// <summary>
        /// Gets the error response of the request of <paramref name="context"/>, and logs the error.
        /// </summary>
        /// <param name="context">The context of the request.</param>
        /// <param name="message">What went wrong.</param>
        /// <param name="details">More about it, or <c>null</c>.</param>
        /// <param name="statusCode">The HTTP status of the response.</param>
        public static ActionResult GetErrorResponse(ControllerContext context, string message, string details, int statusCode)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var request = context.HttpContext == null ? null : context.HttpContext.Request;
            Logger.Instance.LogError(null, context.Controller, "{0} {1} answered {2}: {3} {4}",
                request == null ? null : request.HttpMethod, request == null ? null : request.RawUrl, statusCode, message, details);
            return new BigJsonResult(new { Message = message, Details = details, StatusCode = statusCode }) { StatusCode = statusCode };
        }

        /// <summary>
        /// Gets the response to a request that the current user may not make (HTTP 403).
        /// </summary>
        public static ActionResult GetAuthorizationFailedResponse(ControllerContext context, string message)
        {
            return GetErrorResponse(context, message, null, HttpForbidden);
        }
    }
}
