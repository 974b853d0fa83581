/*
 * Posts uploads from stations to the Home API and checks both the HTTP answer and the rows left in
 * the database, read back with Scalar. Log and daily dumps behave as upserts: resending the same
 * time and sensor, or the same day, changes the stored row instead of adding one. Sensor online
 * values update a sensor row seeded beforehand. Version uploads update the station row and answer
 * with one stamp per table, and standard messages answer with a result per ReportID. A successful
 * upload answers with the text "True" and a failed one with 500, and each test uses its own
 * station code (10001 to 10005) so counts hold in any test order.
 */
using System.Net;
using Xunit;
using static WebApiDCS.Tests.Hosted;

namespace WebApiDCS.Tests;

public class UploadTests
{
    [Fact]
    public async Task ApplyLogDump_stores_readings_updates_a_reading_sent_twice_and_fails_when_a_reading_is_not_stored()
    {
        // Two sensors with the same time give two rows.
        var first = await Post("api/Home/ApplyLogDump?wmoCode=10001", new { WmoCode = "10001", Entries = new[] { Reading("2024-05-01T10:00:00", "Air Temperature", 21.5), Reading("2024-05-01T10:00:00", "Rain", 0.5) } });
        Assert.Equal((HttpStatusCode.OK, "True"), first);
        // Same time and sensor as before, so the Air Temperature row is updated from 21.5 to 23.0
        // rather than duplicated.
        var again = await Post("api/Home/ApplyLogDump?wmoCode=10001", new { WmoCode = "10001", Entries = new[] { Reading("2024-05-01T10:00:00", "Air Temperature", 23.0) } });
        Assert.Equal((HttpStatusCode.OK, "True"), again);
        // A single entry without a time fails the whole request with 500.
        var noTime = await Post("api/Home/ApplyLogDump?wmoCode=10001", new { WmoCode = "10001", Entries = new[] { new { AliasName = "Rain", SensorValue = 1.0 } } });
        Assert.Equal(HttpStatusCode.InternalServerError, noTime.Status);
        // The entry without a time comes first, yet the Rain value 0.7 from the following entry is
        // still stored, as the check further down shows. So a failing entry does not stop the
        // later ones, even though the request answers 500.
        var noTimeThenAgain = await Post("api/Home/ApplyLogDump?wmoCode=10001", new { WmoCode = "10001", Entries = new object[] { new { AliasName = "Rain", SensorValue = 1.0 }, Reading("2024-05-01T10:00:00", "Rain", 0.7) } });
        Assert.Equal(HttpStatusCode.InternalServerError, noTimeThenAgain.Status);

        // Four readings were stored successfully across the posts, but the count is 2: one row per
        // sensor for this time.
        Assert.Equal(2L, await Scalar("SELECT count(*) FROM tblmeanvalue WHERE wmocode = '10001'"));
        Assert.Equal(23.0, await Scalar("SELECT value FROM tblmeanvalue WHERE wmocode = '10001' AND sensoraliasname = 'Air Temperature'"));
        Assert.Equal(22.0, await Scalar("SELECT minvalue FROM tblmeanvalue WHERE wmocode = '10001' AND sensoraliasname = 'Air Temperature'"));
        Assert.Equal(0.7, await Scalar("SELECT value FROM tblmeanvalue WHERE wmocode = '10001' AND sensoraliasname = 'Rain'"));
    }

    /// <summary>
    /// Builds a daily entry for station 10002 in which only the date, the air max and the sent flag
    /// vary. The numbers are sent as strings and read back as text.
    /// </summary>
    static object Day(string date, string airMax, bool isSent = false) =>
        new { DateTimeMilady = date, DateTimeShamsi = "1403/02/12", FK_StationID = 10002, AirTemperatureMax = airMax, RainSum = "1.2", Rain210 = "0.4", PressureSynop21 = "1012", ISComplete = true, Is_Sent = isSent };

    [Fact]
    public async Task ApplyDailyDump_stores_a_day_and_updates_a_day_sent_twice()
    {
        Assert.Equal((HttpStatusCode.OK, "True"), await Post("api/Home/ApplyDailyDump?wmoCode=10002", new { WmoCode = "10002", Entries = new[] { Day("2024-05-01T00:00:00", "30.5"), Day("2024-05-02T00:00:00", "28") } }));
        // Resending 2024-05-01 replaces its air max of 30.5 with 31.5, leaving two rows in total.
        Assert.Equal((HttpStatusCode.OK, "True"), await Post("api/Home/ApplyDailyDump?wmoCode=10002", new { WmoCode = "10002", Entries = new[] { Day("2024-05-01T00:00:00", "31.5") } }));

        Assert.Equal(2L, await Scalar("SELECT count(*) FROM tbldaily WHERE wmocode = '10002'"));
        Assert.Equal("31.5", await Scalar("SELECT airtemperaturemax FROM tbldaily WHERE wmocode = '10002' AND datetimemilady = '2024-05-01'"));
        Assert.Equal("1012", await Scalar("SELECT pressuresynop21 FROM tbldaily WHERE wmocode = '10002' AND datetimemilady = '2024-05-02'"));
        // ISComplete, sent as JSON true, is read back as a boolean.
        Assert.Equal(true, await Scalar("SELECT iscomplete FROM tbldaily WHERE wmocode = '10002' AND datetimemilady = '2024-05-02'"));
    }

    [Fact]
    public async Task SendSensorsOnlineValue_sets_last_values_and_fails_on_a_missing_column_or_an_unparsable_value()
    {
        // The sensor row must exist before the post, since the action sets lastvalue on an
        // existing row.
        await Sql("INSERT INTO tbljoinsensortype_loggermodule (wmocode, sensoraliasname) VALUES ('10003', 'Humidity')");
        var sent = await Post("api/Home/SendSensorsOnlineValue?wmoCode=10003", new[] { new { LastValueUpdatedDateTime = "2024-05-01T10:10:00", SensorAliasName = "Humidity", FK_StationID = 10003, SensorValue = 55.5 } });
        Assert.Equal((HttpStatusCode.OK, "True"), sent);
        Assert.Equal(55.5, await Scalar("SELECT lastvalue FROM tbljoinsensortype_loggermodule WHERE wmocode = '10003'"));

        // Leaving out LastValueUpdatedDateTime fails the request, and the check at the end shows
        // that lastvalue stays at 55.5 after both failures.
        var missing = await Post("api/Home/SendSensorsOnlineValue?wmoCode=10003", new[] { new { SensorAliasName = "Humidity", FK_StationID = 10003, SensorValue = 60.0 } });
        Assert.Equal(HttpStatusCode.InternalServerError, missing.Status);
        // The string "n/a" sent as SensorValue cannot be read as a number.
        var unparsable = await Post("api/Home/SendSensorsOnlineValue?wmoCode=10003", new[] { new { LastValueUpdatedDateTime = "2024-05-01T10:20:00", SensorAliasName = "Humidity", FK_StationID = 10003, SensorValue = "n/a" } });
        Assert.Equal(HttpStatusCode.InternalServerError, unparsable.Status);
        Assert.Equal(55.5, await Scalar("SELECT lastvalue FROM tbljoinsensortype_loggermodule WHERE wmocode = '10003'"));
    }

    [Fact]
    public async Task ApplySendVersions_stores_versions_and_answers_per_table_by_the_stamps()
    {
        await Station("10004", 4);
        // The province's own stamp, 2024-01-01, is older than the 2099 provinceseq the station
        // sends, so its answer is null. The role's stamp, 2030, is newer than the roleseq of 2029,
        // so the role stamp is returned.
        await Sql("UPDATE tblprovince SET lastupdatedatetime = '2024-01-01' WHERE provinceid = 4");
        await Sql("INSERT INTO tblroles (roleid, rolename, lastupdatedatetime) VALUES (4, 'observer', '2030-01-01')");
        // These values are stored on the station row. ChannelNo is sent as the number 3 and read
        // back as the text "3".
        var versions = new { AWSPlus = "2.1", AWS_Main_Service = "1.0", AWS_Sender_WEBAPI = "1.1", AWS_CalculatedParameters = "1.2", AWS_AlarmGeneratorService = "1.3", AWS_AlarmInsertService = "1.4", AWS_StandardReportService = "1.5", AWS_WatchDogService = "1.6", LogInterval = 10, ChannelNo = 3 };
        var stamps = new { provinceseq = "2099-01-01 00:00:00", regionseq = "", stationseq = "", parametrseq = "", standardMSGTimeseq = "", MonthlySensorMinMaxseq = "", userseq = "", roleseq = "2029-01-01 00:00:00", procedureseq = "" };

        var (status, body) = await Post("api/Home/ApplySendVersions?wmoCode=10004", new { DCSVersionTable = new[] { versions }, DCSMetaDaraTable = new[] { stamps } });

        Assert.Equal(HttpStatusCode.OK, status);
        // The answer holds a single row with one stamp column per table.
        var row = Rows(body).Single();
        Assert.Equal(System.Text.Json.JsonValueKind.Null, row.GetProperty("provinceseq").ValueKind);
        // roleseq is parsed as a date, so only its value is checked, not its text format.
        Assert.Equal(new DateTime(2030, 1, 1), DateTime.Parse(row.GetProperty("roleseq").GetString(), System.Globalization.CultureInfo.InvariantCulture));
        // For the empty procedureseq the answer is the fixed text 2000/01/01 00:00:00.
        Assert.Equal("2000/01/01 00:00:00", row.GetProperty("procedureseq").GetString());
        Assert.Equal("2.1", await Scalar("SELECT awsplus FROM tblstations WHERE wmocode = '10004'"));
        Assert.Equal("3", await Scalar("SELECT channelno FROM tblstations WHERE wmocode = '10004'"));
    }

    [Fact]
    public async Task ApplySendStandardMSG_stores_reports_and_answers_ERROR_for_a_ReportID_sent_twice()
    {
        // Builds a SYNOP report in which only ReportID and MSGNO vary.
        object Report(string id, string msgNo) => new { ReportID = id, ReportTypeName = "SYNOP", ReportContent = "AAXX 01064 40754", ReportDateTime = "2024-05-01T12:00:00", SendingToSwitch = true, SentToSwitch = false, UserName = "obs", Auto = true, ErrorContent = "", MSGNO = msgNo };

        // The third entry repeats ReportID 10005-1 with a different MSGNO.
        var (status, body) = await Post("api/Home/ApplySendStandardMSG?wmoCode=10005", new[] { Report("10005-1", ""), Report("10005-2", "7"), Report("10005-1", "8") });

        Assert.Equal(HttpStatusCode.OK, status);
        // The results come back one per entry, in request order. The repeated ReportID gets ERROR
        // while the request as a whole still answers 200.
        Assert.Equal(new[] { "10005-1 OK", "10005-2 OK", "10005-1 ERROR" }, Rows(body).Select(r => r.GetProperty("ReportID").GetString() + " " + r.GetProperty("Result").GetString()));
        Assert.Equal(7, await Scalar("SELECT msgno FROM tblreports WHERE reportid = '10005-2'"));
        // The empty MSGNO is stored as 0, and the repeat's "8" did not overwrite it.
        Assert.Equal(0, await Scalar("SELECT msgno FROM tblreports WHERE reportid = '10005-1'"));
    }
}
