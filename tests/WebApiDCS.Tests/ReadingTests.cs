/*
 * Exercises the Home reading and reference actions against the running app. Each test seeds its
 * own WMO code in the test database, through Sql or ApplyLogDump, then calls one GET action and
 * checks the JSON rows. Codes 30001 to 30009 are each used by one test, so tests do not see each
 * other's rows.
 */
using System.Net;
using Xunit;
using static WebApiDCS.Tests.Hosted;

namespace WebApiDCS.Tests;

public class ReadingTests
{
    static async Task Sensors(string wmoCode, params (string Alias, double? Value)[] sensors)
    {
        // A null value is written as DBNull, giving a sensor with no last value; all sensors get
        // the same update time.
        foreach (var (alias, value) in sensors)
            await Sql("INSERT INTO tbljoinsensortype_loggermodule (wmocode, sensoraliasname, lastvalue, lastvalueupdateddatetime) VALUES ($1, $2, $3, '2024-05-01 10:00')", wmoCode, alias, (object)value ?? DBNull.Value);
    }

    [Fact]
    public async Task GetLastSensorsValue_gives_the_sensors_that_have_a_value()
    {
        // Humidity has no value, so only Air Temperature is expected back.
        await Sensors("30001", ("Air Temperature", 20.5), ("Humidity", null));

        var (status, body) = await Get("api/Home/GetLastSensorsValue?wmoCode=30001");

        Assert.Equal(HttpStatusCode.OK, status);
        var row = Assert.Single(Rows(body));
        Assert.Equal("Air Temperature", row.GetProperty("SensorAliasName").GetString());
        Assert.Equal(20.5, row.GetProperty("LastValue").GetDouble());
    }

    [Fact]
    public async Task GetLastSensorsValueZamarin_adds_this_months_limits()
    {
        await Sensors("30002", ("Air Temperature", 20.5));
        // One row for this month (-5 to 35) and one for next month (-50 to 50); Month % 12 + 1
        // turns December into 1. Only this month's limits should be returned.
        await Sql("INSERT INTO tblmonthlysensorminmax (wmocode, sensoraliasname, monthnum, minvalue, maxvalue) VALUES ('30002', 'Air Temperature', $1, -5, 35), ('30002', 'Air Temperature', $2, -50, 50)",
            DateTime.Now.Month, DateTime.Now.Month % 12 + 1);

        var row = Assert.Single(Rows((await Get("api/Home/GetLastSensorsValueZamarin?wmoCode=30002")).Body));

        Assert.Equal(-5, row.GetProperty("MinValue").GetDouble());
        Assert.Equal(35, row.GetProperty("MaxValue").GetDouble());
    }

    [Fact]
    public async Task GetLastcalculated_gives_min_max_avg_or_sum_by_the_kind_of_sensor_over_the_latest_day()
    {
        await Sensors("30003", ("Air Temperature", 1), ("Wind Speed", 1), ("Rain", 1));
        // Only readings on 2024-05-01, the latest day, are expected to count: Air Temperature min
        // 10 and max 25 (40 is on April 30), Wind Speed average (2+4)/2 = 3, Rain sum 1.5+2 = 3.5
        // (9 falls on April 30).
        await Post("api/Home/ApplyLogDump?wmoCode=30003", new { WmoCode = "30003", Entries = new[] {
            Reading("2024-04-30T23:00:00", "Air Temperature", 40), Reading("2024-05-01T01:00:00", "Air Temperature", 10), Reading("2024-05-01T13:00:00", "Air Temperature", 25),
            Reading("2024-05-01T01:00:00", "Wind Speed", 2), Reading("2024-05-01T02:00:00", "Wind Speed", 4),
            Reading("2024-04-30T23:00:00", "Rain", 9), Reading("2024-05-01T01:00:00", "Rain", 1.5), Reading("2024-05-01T02:00:00", "Rain", 2) } });

        var rows = Rows((await Get("api/Home/GetLastcalculated?wmoCode=30003")).Body).ToDictionary(r => r.GetProperty("SensorAliasName").GetString());

        // The calculated values come back as JSON strings, not numbers.
        Assert.Equal(("10", "25"), (rows["Air Temperature"].GetProperty("Minval").GetString(), rows["Air Temperature"].GetProperty("Maxval").GetString()));
        Assert.Equal("3", rows["Wind Speed"].GetProperty("Avgval").GetString());
        Assert.Equal("3.5", rows["Rain"].GetProperty("Sumval").GetString());
        // Rain is summed, so its Maxval is null.
        Assert.Equal(System.Text.Json.JsonValueKind.Null, rows["Rain"].GetProperty("Maxval").ValueKind);
    }

    [Fact]
    public async Task GetStations_gives_the_stations_of_a_province()
    {
        await Station("30004", 34);
        await Station("30005", 34);
        await Station("30006", 35);

        // Province 34 holds 30004 and 30005; 30006 is in province 35 and must be left out. The two
        // are expected in this order.
        var rows = Rows((await Get("api/Home/GetStations?ProvinceCode=34")).Body);

        Assert.Equal(new[] { "30004", "30005" }, rows.Select(r => r.GetProperty("wmocode").GetString()));
    }

    [Fact]
    public async Task Login_gives_the_users_row_only_when_name_and_password_match_in_the_query_or_the_body()
    {
        // Users are inserted directly, since no HTTP call writes them.
        await Sql("INSERT INTO tblusers (username, password) VALUES ('observer36', 'right')");

        var row = Assert.Single(Rows((await Get("api/Home/Login?Username=observer36&Password=right")).Body));
        Assert.Equal("observer36", row.GetProperty("UserName").GetString());
        // A wrong password gives a JSON null body, which Rows turns into null.
        Assert.Null(Rows((await Get("api/Home/Login?Username=observer36&Password=wrong")).Body));
        // The same credentials also work when sent in a JSON body.
        Assert.Equal("observer36", Assert.Single(Rows((await Post("api/Home/Login", new { Username = "observer36", Password = "right" })).Body)).GetProperty("UserName").GetString());
    }

    [Fact]
    public async Task GetStationsByWMOCode_gives_that_station()
    {
        await Station("30007", 37);

        var row = Assert.Single(Rows((await Get("api/Home/GetStationsByWMOCode?WMOCode=30007")).Body));

        Assert.Equal(("S30007", 37), (row.GetProperty("stationname").GetString(), row.GetProperty("fk_provinceid").GetInt32()));
    }

    /// <summary>
    /// At 10:00, Air Temperature 20 (qc 0) and Rain 0.5 (qc 2); at 11:00, Air Temperature 21 (qc
    /// 3); on 2024-05-03, Air Temperature 22, which lies outside the report bounds.
    /// </summary>
    static async Task Readings(string wmoCode) =>
        await Post($"api/Home/ApplyLogDump?wmoCode={wmoCode}", new { WmoCode = wmoCode, Entries = new[] {
            Reading("2024-05-01T10:00:00", "Air Temperature", 20, qc: 0), Reading("2024-05-01T10:00:00", "Rain", 0.5, qc: 2),
            Reading("2024-05-01T11:00:00", "Air Temperature", 21, qc: 3), Reading("2024-05-03T10:00:00", "Air Temperature", 22) } });

    /// <summary>
    /// In the BadQC report the qc 0 reading at 10:00 is blank while the qc 2 and qc 3 readings
    /// stay. The missing Rain at 11:00 is blank in both reports.
    /// </summary>
    [Theory]
    [InlineData("GetReportByDateTime", "30008", "2024-05-01T10:00:00 20.0 0.5|2024-05-01T11:00:00 21.0 ")]
    [InlineData("GetReportByDateTime_BadQC", "30009", "2024-05-01T10:00:00  0.5|2024-05-01T11:00:00 21.0 ")]
    public async Task The_reports_give_a_row_per_time_and_a_column_per_sensor_between_the_bounds_BadQC_only_problematic_readings(string action, string wmoCode, string expected)
    {
        await Readings(wmoCode);

        // The bounds are 2024-05-01 00:00 to 2024-05-02 00:00, with %20 for the space, so the
        // 2024-05-03 reading is excluded.
        var rows = Rows((await Get($"api/Home/{action}?WMOCode={wmoCode}&startdate=2024-05-01%2000:00&enddate=2024-05-02%2000:00")).Body);

        // A null JSON value prints as empty text, so the 11:00 row ends in "21.0 " with a trailing
        // space; numbers keep their raw text, such as 20.0.
        Assert.Equal(expected, string.Join("|", rows.Select(r => $"{r.GetProperty("MeanValueDateTime")} {r.GetProperty("Air Temperature")} {r.GetProperty("Rain")}")));
    }
}
