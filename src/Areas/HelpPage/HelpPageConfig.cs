/*
 * Adds one help-page sample: a text note shown for the application/bson media type.
 */
namespace WebApiDCS.Areas.HelpPage
{
    public static class HelpPageConfig
    {
        public static void Register(System.Web.Http.HttpConfiguration config)
        {
            config.SetSampleForMediaType(new TextSample("Binary JSON content. See http://bsonspec.org for details."), new System.Net.Http.Headers.MediaTypeHeaderValue("application/bson"));
        }
    }
}
