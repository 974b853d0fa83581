/*
 * Registers the HelpPage area's route, Help/{action}/{apiId}, which defaults to the Help
 * controller's Index, and then the help-page samples.
 */
namespace WebApiDCS.Areas.HelpPage
{
    public class HelpPageAreaRegistration : System.Web.Mvc.AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "HelpPage";
            }
        }

        public override void RegisterArea(System.Web.Mvc.AreaRegistrationContext context)
        {
            context.MapRoute(
                "HelpPage_Default",
                "Help/{action}/{apiId}",
                new { controller = "Help", action = "Index", apiId = System.Web.Mvc.UrlParameter.Optional });

            // This runs from RegisterAllAreas in Application_Start, before WebApiConfig.Register,
            // and writes into that same global configuration.
            HelpPageConfig.Register(System.Web.Http.GlobalConfiguration.Configuration);
        }
    }
}
