// Stand-in for the maker's web framework (Applications.Web): the model of the error page.
using System;

namespace Applications.Web.Models
{
    /// <summary>
    /// What the error page shows: a title, a message and, where the request can be retried, the address to retry.
    /// </summary>
    public class ErrorMessageModel
    {
        public string Title { get; set; }

        public string Message { get; set; }

        /// <summary>Gets or sets the address that the page offers to try again, or <c>null</c>.</summary>
        public Uri TryAgainUri { get; set; }
    }
}
