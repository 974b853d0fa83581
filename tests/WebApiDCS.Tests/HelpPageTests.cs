/*
 * Checks the running app's help pages over HTTP. The index should link each action to its page by
 * friendly id, that page should show the parameters and the BSON sample, and an unknown id should
 * give 404.
 */
using System.Net;
using Xunit;
using static WebApiDCS.Tests.Hosted;

namespace WebApiDCS.Tests;

public class HelpPageTests
{
    [Fact]
    public async Task Help_lists_the_actions_each_linked_to_its_own_page()
    {
        var (status, index) = await Get("Help");

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("GET api/Home/GetLastSensorsValue?wmoCode={wmoCode}", index);
        // POST-api-Home-ApplyLogDump_wmoCode is what GetFriendlyId makes of this action.
        Assert.Contains("<a href=\"/Help/Api/POST-api-Home-ApplyLogDump_wmoCode\">POST api/Home/ApplyLogDump?wmoCode={wmoCode}</a>", index);

        var (apiStatus, api) = await Get("Help/Api/POST-api-Home-ApplyLogDump_wmoCode");
        Assert.Equal(HttpStatusCode.OK, apiStatus);
        Assert.Contains("<h1>POST api/Home/ApplyLogDump?wmoCode={wmoCode}</h1>", api);
        Assert.Contains("<td>logDump</td><td>LogDump</td><td>FromBody</td>", api);
        // This is the application/bson sample that HelpPageConfig registers.
        Assert.Contains("Binary JSON content. See http://bsonspec.org for details.", api);
    }

    [Fact]
    public async Task An_unknown_apiId_shows_no_actions_page()
    {
        var (status, body) = await Get("Help/Api/GET-api-Home-NoSuchAction");

        Assert.Equal(HttpStatusCode.NotFound, status);
        // An id that matches no action renders no action's text.
        Assert.DoesNotContain("api/Home/", body);
    }
}
