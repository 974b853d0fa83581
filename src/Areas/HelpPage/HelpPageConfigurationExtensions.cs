namespace WebApiDCS.Areas.HelpPage
{
    /// <summary>
    /// A sample shown as plain text on the help page.
    /// </summary>
    public class TextSample
    {
        public TextSample(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public override string ToString()
        {
            return Text;
        }
    }

    public static class HelpPageConfigurationExtensions
    {
        private const string SamplesKey = "HelpPage.SamplesByMediaType";

        /// <summary>
        /// Keeps the sample for the media type in the configuration, for every action's help page.
        /// </summary>
        public static void SetSampleForMediaType(this System.Web.Http.HttpConfiguration config, object sample, System.Net.Http.Headers.MediaTypeHeaderValue mediaType)
        {
            GetSamples(config)[mediaType] = sample;
        }

        public static System.Collections.Generic.IDictionary<System.Net.Http.Headers.MediaTypeHeaderValue, object> GetSamples(this System.Web.Http.HttpConfiguration config)
        {
            return (System.Collections.Generic.IDictionary<System.Net.Http.Headers.MediaTypeHeaderValue, object>)config.Properties.GetOrAdd(SamplesKey, k => new System.Collections.Generic.Dictionary<System.Net.Http.Headers.MediaTypeHeaderValue, object>());
        }
    }
}
