// Stand-in for the maker's web framework (Applications.Web): the route of a controller action, as ASP.NET MVC 5's attribute
// routing has it (MVC 3 has none); AttributeRoutes.MapAttributeRoutes turns it into a route of the route table.
using System;

namespace Applications.Web.Mvc
{
    /// <summary>
    /// Maps an action to a URL template ("data/alarms", "view/{id}"), below the controller's <see cref="RoutePrefixAttribute"/>;
    /// a template starting with "~/" ignores the prefix.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
    public sealed class RouteAttribute : Attribute
    {
        public RouteAttribute(string template)
        {
            Template = template ?? throw new ArgumentNullException(nameof(template));
        }

        public string Template { get; private set; }

        /// <summary>Gets or sets the name of the route; by default "Controller.Action".</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the order of the route among the mapped routes (lowest first; then literal segments go first).</summary>
        public int Order { get; set; }
    }
}
