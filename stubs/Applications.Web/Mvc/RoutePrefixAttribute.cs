// Stand-in for the maker's web framework (Applications.Web): the route prefix of a controller, as ASP.NET MVC 5's attribute
// routing has it (MVC 3 has none).
using System;

namespace Applications.Web.Mvc
{
    /// <summary>
    /// The start of the URL templates of a controller's <see cref="RouteAttribute"/>s ("Media/{subtype}").
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class RoutePrefixAttribute : Attribute
    {
        public RoutePrefixAttribute(string prefix)
        {
            Prefix = prefix ?? throw new ArgumentNullException(nameof(prefix));
        }

        public string Prefix { get; private set; }
    }
}
