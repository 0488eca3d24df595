// Stand-in for the maker's web framework (Applications.Web): the filter that compresses an action's response with gzip or
// deflate when the request accepts it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Web.Mvc;

namespace Applications.Web.Mvc.Filters
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class CompressFilterAttribute : ActionFilterAttribute
    {
        private const string CompressedItemKey = "Applications.Web.Mvc.Filters.CompressFilter";

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (filterContext == null)
            {
                throw new ArgumentNullException(nameof(filterContext));
            }

            var httpContext = filterContext.HttpContext;
            if (httpContext.Items.Contains(CompressedItemKey))
            {
                return;  // compressed already, by a filter of the controller
            }

            string encoding = ChooseEncoding(httpContext.Request.Headers["Accept-Encoding"]);
            var response = httpContext.Response;
            var output = encoding == null ? null : response.Filter;
            if (output == null)
            {
                return;
            }

            response.Filter = encoding == "gzip"
                ? new GZipStream(output, CompressionMode.Compress)
                : (Stream)new DeflateStream(output, CompressionMode.Compress);
            response.AppendHeader("Content-Encoding", encoding);
            response.AppendHeader("Vary", "Accept-Encoding");
            httpContext.Items[CompressedItemKey] = encoding;
        }

        /// <summary>
        /// The encoding to use: "gzip" or "deflate", whichever Accept-Encoding accepts with the higher quality (gzip on a tie;
        /// "*" stands for those not named; a quality of 0 refuses), or <c>null</c>.
        /// </summary>
        private static string ChooseEncoding(string acceptEncoding)
        {
            if (string.IsNullOrWhiteSpace(acceptEncoding))
            {
                return null;
            }

            var qualities = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            foreach (string part in acceptEncoding.Split(','))
            {
                string[] fields = part.Split(';');
                string coding = fields[0].Trim();
                if (coding.Length > 0)
                {
                    qualities[coding] = GetQuality(fields.Skip(1));
                }
            }

            double gzip = GetQuality(qualities, "gzip");
            double deflate = GetQuality(qualities, "deflate");
            if (gzip > 0 && gzip >= deflate)
            {
                return "gzip";
            }
            return deflate > 0 ? "deflate" : null;
        }

        private static double GetQuality(IDictionary<string, double> qualities, string coding)
        {
            if (qualities.TryGetValue(coding, out double quality) || qualities.TryGetValue("*", out quality))
            {
                return quality;
            }
            return 0;
        }

        private static double GetQuality(IEnumerable<string> parameters)
        {
            foreach (string parameter in parameters)
            {
                string[] pair = parameter.Split('=');
                if (pair.Length == 2 && pair[0].Trim().Equals("q", StringComparison.OrdinalIgnoreCase))
                {
                    return double.TryParse(pair[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double quality) ? quality : 0;
                }
            }
            return 1;
        }
    }
}
