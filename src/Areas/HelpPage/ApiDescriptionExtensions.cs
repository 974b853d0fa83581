/*
 * Builds the id used in help-page URLs for an API action from its HTTP method, its path with
 * slashes turned to dashes and braces dropped, and the names of its query keys.
 */
namespace WebApiDCS.Areas.HelpPage
{
    public static class ApiDescriptionExtensions
    {
        public static string GetFriendlyId(this System.Web.Http.Description.ApiDescription description)
        {
            string path = description.RelativePath;
            string[] urlParts = path.Split(new char[] { '?' });
            string localPath = urlParts[0];
            string queryKeyString = null;
            if (urlParts.Length > 1)
            {
                string query = urlParts[1];
                string[] queryKeys = System.Web.HttpUtility.ParseQueryString(query).AllKeys;
                queryKeyString = string.Join("_", queryKeys);
            }
            System.Text.StringBuilder friendlyPath = new System.Text.StringBuilder();
            // For POST api/Home/ApplyLogDump?wmoCode={wmoCode} this gives
            // POST-api-Home-ApplyLogDump, and the query part then adds _wmoCode.
            friendlyPath.AppendFormat("{0}-{1}", description.HttpMethod.Method, localPath.Replace("/", "-").Replace("{", string.Empty).Replace("}", string.Empty));
            if (queryKeyString != null)
            {
                // Several keys are joined by underscores and dots become dashes, so keys a.b and c
                // give _a-b_c.
                friendlyPath.AppendFormat("_{0}", queryKeyString.Replace('.', '-'));
            }
            return friendlyPath.ToString();
        }
    }
}
