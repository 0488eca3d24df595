// Stand-in for the maker's web framework (Applications.Web): the JSON result of BigJson, which MVC's JsonResult (its
// JavaScriptSerializer stops at 4 MB) cannot give for large alarm and waveform sets.
using System;
using System.Web.Mvc;
using System.Web.Script.Serialization;

namespace Applications.Web.Mvc
{
    /// <summary>
    /// A JSON result written with the serializer MVC uses (so dates keep MVC's form), without its length limit,
    /// allowed for GET requests, and with the HTTP status that <see cref="StatusCode"/> gives.
    /// </summary>
    public class BigJsonResult : JsonResult
    {
        private const int MaximumDepth = 1024;

        public BigJsonResult(object data)
        {
            Data = data;
            JsonRequestBehavior = JsonRequestBehavior.AllowGet;
        }

        /// <summary>Gets or sets the HTTP status of the response, or <c>null</c> to leave it as it is.</summary>
        public int? StatusCode { get; set; }

        public override void ExecuteResult(ControllerContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var response = context.HttpContext.Response;
            if (StatusCode.HasValue)
            {
                response.StatusCode = StatusCode.Value;
            }
            response.ContentType = string.IsNullOrEmpty(ContentType) ? "application/json" : ContentType;
            if (ContentEncoding != null)
            {
                response.ContentEncoding = ContentEncoding;
            }
            if (Data != null)
            {
                var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue, RecursionLimit = MaximumDepth };
                response.Write(serializer.Serialize(Data));
            }
        }
    }
}
