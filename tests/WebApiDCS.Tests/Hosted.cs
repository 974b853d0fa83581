/*
 * Test helpers that reach the running app over HTTP and its PostgreSQL test database directly. Get
 * and Post return the status and body text, Rows unwraps JSON tables, and Sql, Scalar, Station and
 * Reading build test data. Each SQL call opens and closes its own connection, while one HttpClient
 * is shared by all tests.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Npgsql;

namespace WebApiDCS.Tests;

/// <summary>
/// The app as scripts/test.sh starts it (DCS_BASE_URL), and its test database (PG_CONNECTION), where tests
/// put the reference rows that no HTTP call writes.
/// </summary>
static class Hosted
{
    /// <summary>
    /// Paths given to Get and Post are relative, so the base address needs its trailing slash for
    /// them to be appended rather than replace its last segment.
    /// </summary>
    static readonly HttpClient Http = new() { BaseAddress = new Uri(Environment.GetEnvironmentVariable("DCS_BASE_URL") ?? "http://127.0.0.1:8090/"), Timeout = TimeSpan.FromMinutes(2) };
    static readonly string Pg = Environment.GetEnvironmentVariable("PG_CONNECTION") ?? "Host=127.0.0.1;Username=dcs;Password=dcs;Database=icsdb_test";

    public static async Task<(HttpStatusCode Status, string Body)> Get(string path)
    {
        var response = await Http.GetAsync(path);
        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    public static async Task<(HttpStatusCode Status, string Body)> Post(string path, object body)
    {
        var response = await Http.PostAsync(path, new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json"));
        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    /// <summary>The rows of a JSON table; the reference-data actions send it as a JSON string holding the table.</summary>
    public static JsonElement[] Rows(string body)
    {
        var json = JsonDocument.Parse(body).RootElement;
        // A body such as "\"[{...}]\"" is a JSON string that holds JSON, so it is parsed a second
        // time; a plain array is used as it is.
        if (json.ValueKind == JsonValueKind.String) json = JsonDocument.Parse(json.GetString()).RootElement;
        // A JSON null, as Login sends for a wrong password, gives null rather than an empty array;
        // any other non-array kind makes EnumerateArray throw.
        return json.ValueKind == JsonValueKind.Null ? null : json.EnumerateArray().ToArray();
    }

    /// <summary>
    /// Runs a statement for its side effects by reusing Scalar and dropping the result.
    /// </summary>
    public static Task Sql(string sql, params object[] values) => Scalar(sql, values);

    public static async Task<object> Scalar(string sql, params object[] values)
    {
        await using var cn = new NpgsqlConnection(Pg);
        await cn.OpenAsync();
        await using var cmd = new NpgsqlCommand(sql, cn);
        // The parameters have no names, so they bind in order to $1, $2 and so on.
        foreach (var v in values) cmd.Parameters.Add(new NpgsqlParameter { Value = v });
        return await cmd.ExecuteScalarAsync();
    }

    public static async Task Station(string wmoCode, int provinceId)
    {
        // ON CONFLICT DO NOTHING lets several stations share one province, as the GetStations test
        // does with province 34.
        await Sql("INSERT INTO tblprovince (provinceid, provincename) VALUES ($1, 'P') ON CONFLICT DO NOTHING", provinceId);
        // The station id is the WMO code as a number and the name is S plus the code, so 30007
        // gives id 30007 and name S30007.
        await Sql("INSERT INTO tblstations (stationid, wmocode, stationname, fk_provinceid) VALUES ($1, $2, 'S' || $2, $3)", long.Parse(wmoCode), wmoCode, provinceId);
    }

    /// <summary>
    /// Min and max are the value minus and plus one, so 20 gives 19 and 21; qc is 0 unless given.
    /// </summary>
    public static object Reading(string time, string alias, double value, int qc = 0) =>
        new { DateTime = time, AliasName = alias, SensorValue = value, MinValue = value - 1, MaxValue = value + 1, QualityControlLevel = qc };
}
