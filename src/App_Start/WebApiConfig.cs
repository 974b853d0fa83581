/*
 * Configures Web API with one route, api/{controller}/{action}, so an action is chosen by its name
 * in the URL. It also installs a resolver that builds a new HomeController, with a new
 * CollectorService, each time one is requested.
 */
using System.Web.Http;

namespace WebApiDCS
{
    public static class WebApiConfig
    {
        public static void Register(System.Web.Http.HttpConfiguration config)
        {
            config.DependencyResolver = new CollectorDependencyResolver();
            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{action}");
        }
    }

    /// <summary>
    /// Hands HomeController the CollectorService it takes; every other type is left to Web API's defaults.
    /// </summary>
    public class CollectorDependencyResolver : System.Web.Http.Dependencies.IDependencyResolver
    {
        public object GetService(System.Type serviceType)
        {
            // Any other type gives null, and Web API then falls back to its own default way of
            // creating that type.
            return serviceType == typeof(Controllers.HomeController) ? new Controllers.HomeController(new Services.CollectorService()) : null;
        }

        public System.Collections.Generic.IEnumerable<object> GetServices(System.Type serviceType)
        {
            // An empty list, not null, leaves every multi-instance service to Web API's defaults.
            return new object[0];
        }

        public System.Web.Http.Dependencies.IDependencyScope BeginScope()
        {
            // Each request scope is this same resolver, and its empty Dispose has nothing to
            // release.
            return this;
        }

        public void Dispose()
        {
        }
    }
}
