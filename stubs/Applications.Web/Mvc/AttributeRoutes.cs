// Stand-in for the maker's web framework (Applications.Web): the registration of attribute routes, which MVC 3 lacks.
// Global.asax calls RouteTable.Routes.MapAttributeRoutes(assembly) before it maps its conventional routes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using System.Web.Routing;

namespace Applications.Web.Mvc
{
    public static class AttributeRoutes
    {
        /// <summary>The name of the route constraint on the HTTP method.</summary>
        public const string HttpMethodConstraintName = "httpMethod";

        private const string ControllerSuffix = "Controller";

        /// <summary>
        /// Adds to <paramref name="routes"/> a route for each <see cref="RouteAttribute"/> of the actions of the controllers
        /// of <paramref name="assembly"/>: its URL is the controller's <see cref="RoutePrefixAttribute"/> and the template
        /// ({parameters} become route values), its defaults the controller and action, its constraint the HTTP methods of the
        /// action's [HttpGet], [HttpPost], [HttpPut], [HttpDelete] or [AcceptVerbs], and it only looks for the controller in the
        /// controller's namespace. Routes are added by <see cref="RouteAttribute.Order"/>, then with literal segments before
        /// parameters ("view/all" before "view/{id}"), then as declared.
        /// </summary>
        /// <returns>The routes added.</returns>
        public static IList<Route> MapAttributeRoutes(this RouteCollection routes, Assembly assembly)
        {
            if (routes == null)
            {
                throw new ArgumentNullException(nameof(routes));
            }
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            var entries = new List<RouteEntry>();
            foreach (var controllerType in GetControllerTypes(assembly))
            {
                var prefixAttribute = (RoutePrefixAttribute)Attribute.GetCustomAttribute(controllerType, typeof(RoutePrefixAttribute), true);
                string prefix = prefixAttribute == null ? null : prefixAttribute.Prefix;
                string controllerName = controllerType.Name.Substring(0, controllerType.Name.Length - ControllerSuffix.Length);
                foreach (var method in controllerType.GetMethods(BindingFlags.Public | BindingFlags.Instance).OrderBy(m => m.MetadataToken))
                {
                    var routeAttributes = (RouteAttribute[])method.GetCustomAttributes(typeof(RouteAttribute), false);
                    if (routeAttributes.Length == 0 || method.IsSpecialName || method.IsDefined(typeof(NonActionAttribute), true))
                    {
                        continue;
                    }

                    var actionNameAttribute = (ActionNameAttribute)Attribute.GetCustomAttribute(method, typeof(ActionNameAttribute), true);
                    string actionName = actionNameAttribute == null ? method.Name : actionNameAttribute.Name;
                    var httpMethods = GetHttpMethods(method);
                    foreach (var routeAttribute in routeAttributes)
                    {
                        string url = CombineTemplate(prefix, routeAttribute.Template);
                        entries.Add(new RouteEntry
                        {
                            Name = routeAttribute.Name,
                            Order = routeAttribute.Order,
                            Precedence = GetPrecedence(url),
                            Sequence = entries.Count,
                            Route = CreateRoute(url, controllerType, controllerName, actionName, httpMethods),
                            DefaultName = controllerName + "." + actionName
                        });
                    }
                }
            }

            var mapped = new List<Route>();
            foreach (var entry in entries.OrderBy(e => e.Order).ThenBy(e => e.Precedence).ThenBy(e => e.Sequence))
            {
                routes.Add(entry.Name ?? GetUnusedName(routes, entry.DefaultName), entry.Route);
                mapped.Add(entry.Route);
            }
            return mapped;
        }

        private static IEnumerable<Type> GetControllerTypes(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException error)
            {
                types = error.Types.Where(t => t != null).ToArray();
            }
            return types.Where(t => t.IsClass && !t.IsAbstract && t.IsVisible && typeof(IController).IsAssignableFrom(t) &&
                t.Name.Length > ControllerSuffix.Length && t.Name.EndsWith(ControllerSuffix, StringComparison.OrdinalIgnoreCase))
                .OrderBy(t => t.FullName, StringComparer.Ordinal);
        }

        private static Route CreateRoute(string url, Type controllerType, string controllerName, string actionName, ICollection<string> httpMethods)
        {
            var defaults = new RouteValueDictionary { { "controller", controllerName }, { "action", actionName } };
            var constraints = new RouteValueDictionary();
            if (httpMethods.Count > 0)
            {
                constraints.Add(HttpMethodConstraintName, new HttpMethodConstraint(httpMethods.ToArray()));
            }
            var dataTokens = new RouteValueDictionary();
            if (controllerType.Namespace != null)
            {
                dataTokens.Add("Namespaces", new[] { controllerType.Namespace });
                dataTokens.Add("UseNamespaceFallback", false);
            }
            return new Route(url, defaults, constraints, dataTokens, new MvcRouteHandler());
        }

        /// <summary>The HTTP methods that MVC's method attributes of the action allow (none: every method).</summary>
        private static ICollection<string> GetHttpMethods(MethodInfo method)
        {
            var httpMethods = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var attribute in method.GetCustomAttributes(true))
            {
                if (attribute is HttpGetAttribute)
                {
                    httpMethods.Add("GET");
                }
                else if (attribute is HttpPostAttribute)
                {
                    httpMethods.Add("POST");
                }
                else if (attribute is HttpPutAttribute)
                {
                    httpMethods.Add("PUT");
                }
                else if (attribute is HttpDeleteAttribute)
                {
                    httpMethods.Add("DELETE");
                }
                else if (attribute is AcceptVerbsAttribute acceptVerbs)
                {
                    httpMethods.UnionWith(acceptVerbs.Verbs.Select(v => v.ToUpperInvariant()));
                }
            }
            return httpMethods;
        }

        private static string CombineTemplate(string prefix, string template)
        {
            if (template.StartsWith("~/", StringComparison.Ordinal))
            {
                return template.Substring(2).Trim('/');
            }

            var parts = new[] { prefix, template }.Where(p => !string.IsNullOrEmpty(p)).Select(p => p.Trim('/')).Where(p => p.Length > 0);
            return string.Join("/", parts);
        }

        /// <summary>
        /// The precedence of a URL (lower goes first), one digit a segment: 1 a literal, 2 a segment mixing literals and
        /// parameters, 3 a parameter, 5 a catch-all parameter.
        /// </summary>
        private static decimal GetPrecedence(string url)
        {
            decimal precedence = 0m;
            decimal scale = 1m;
            foreach (string segment in url.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int digit;
                if (segment.IndexOf('{') < 0)
                {
                    digit = 1;
                }
                else if (segment.StartsWith("{", StringComparison.Ordinal) && segment.EndsWith("}", StringComparison.Ordinal) &&
                    segment.IndexOf('{', 1) < 0)
                {
                    digit = segment.StartsWith("{*", StringComparison.Ordinal) ? 5 : 3;
                }
                else
                {
                    digit = 2;
                }
                precedence += digit * scale;
                scale /= 10m;
            }
            return precedence;
        }

        private static string GetUnusedName(RouteCollection routes, string name)
        {
            string candidate = name;
            for (int number = 2; routes[candidate] != null; number++)
            {
                candidate = name + "." + number;
            }
            return candidate;
        }

        private sealed class RouteEntry
        {
            public string Name { get; set; }

            public string DefaultName { get; set; }

            public int Order { get; set; }

            public decimal Precedence { get; set; }

            public int Sequence { get; set; }

            public Route Route { get; set; }
        }
    }
}
