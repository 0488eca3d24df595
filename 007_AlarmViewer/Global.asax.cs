using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Applications.Web.Mvc;
using Framework.Common.Factory;
using Framework.Common.ServiceModel;
using Framework.Interfaces.Inventory;

namespace Applications.Web.AlarmViewer
{
    /// <summary>
    /// The alarm viewer's web application: the service inventory its service factories reload, the routes its
    /// controllers declare, then the conventional route (the error page and the home page).
    /// </summary>
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            RegisterServiceInventory(HttpRuntime.AppDomainAppPath);
            RegisterRoutes(RouteTable.Routes);
        }

        /// <summary>The inventory file in App_Data (no ServiceInventoryEndpoint is set).</summary>
        public static void RegisterServiceInventory(string siteFolder)
        {
            var inventory = new FileServiceInventory(Path.Combine(siteFolder, "App_Data", "ServiceInventory.xml"));
            ObjectFactory.Resolver.RegisterInstance<IServiceInventory>(inventory);
        }

        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.MapAttributeRoutes(typeof(MvcApplication).Assembly);
            routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }
    }
}
