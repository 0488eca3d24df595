using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Applications.Web.Mvc;

namespace Applications.Web.AlarmViewer
{
    /// <summary>
    /// The alarm viewer's web application: the routes its controllers declare, then the conventional route (the
    /// error page and the home page).
    /// </summary>
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            RegisterRoutes(RouteTable.Routes);
        }

        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.MapAttributeRoutes(typeof(MvcApplication).Assembly);
            routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }
    }
}
