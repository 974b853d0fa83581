/*
 * Serves the help pages from the global Web API configuration's ApiExplorer: an index of actions
 * grouped by controller name, and one page per action, found by its friendly id.
 */
using System.Linq;
using System.Web.Http;
using System.Web.Mvc;

namespace WebApiDCS.Areas.HelpPage
{
    /// <summary>
    /// The help page: every API action of the configuration's ApiExplorer, and a page for each.
    /// </summary>
    public class HelpController : Controller
    {
        public ActionResult Index()
        {
            var apis = GlobalConfiguration.Configuration.Services.GetApiExplorer().ApiDescriptions;
            return View(apis.GroupBy(api => api.ActionDescriptor.ControllerDescriptor.ControllerName).ToList());
        }

        public ActionResult Api(string apiId)
        {
            // Ids are compared regardless of case, so the URL need not match GetFriendlyId's
            // casing; the first match wins, and no match gives 404.
            var api = GlobalConfiguration.Configuration.Services.GetApiExplorer().ApiDescriptions
                .FirstOrDefault(d => string.Equals(d.GetFriendlyId(), apiId, System.StringComparison.OrdinalIgnoreCase));
            if (api == null)
            {
                return HttpNotFound();
            }
            return View(api);
        }
    }
}
