/*
 * At startup, registers the MVC areas (the help page) first, then the Web API configuration.
 */
namespace WebApiDCS
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            System.Web.Mvc.AreaRegistration.RegisterAllAreas();
            System.Web.Http.GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }
}
