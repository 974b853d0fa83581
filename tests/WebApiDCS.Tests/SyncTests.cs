/*
 * Tests the sync endpoints of the Home API. Each test seeds data for its own station code or
 * province, either by posting a dump or by inserting rows with SQL, then reads it back with GET
 * requests and checks the status and body. The codes 20001, 20002, 20003 and province 23 keep the
 * tests apart, and 20099 and 2399 are codes no test seeds, used for the case with no data.
 */
using System.Net;
using Xunit;
using static WebApiDCS.Tests.Hosted;

namespace WebApiDCS.Tests;

public class SyncTests
{
    [Fact]
    public async Task GetLastLogDateTime_gives_the_latest_reading_time_and_500_when_there_is_none()
    {
        // The two readings are posted out of time order. The expected answer therefore shows that
        // the action returns the latest time, not the last entry posted, written in UTC form with
        // a trailing Z.
        await Post("api/Home/ApplyLogDump?wmoCode=20001", new { WmoCode = "20001", Entries = new[] { Reading("2024-05-01T14:07:09", "Rain", 0), Reading("2024-05-01T09:00:00", "Rain", 0) } });

        Assert.Equal((HttpStatusCode.OK, "2024-05-01T14:07:09Z"), await Get("api/Home/GetLastLogDateTime?wmoCode=20001"));
        // For a station with no readings this action answers 500 rather than a default time.
        Assert.Equal(HttpStatusCode.InternalServerError, (await Get("api/Home/GetLastLogDateTime?wmoCode=20099")).Status);
    }

    [Fact]
    public async Task GetLastDailyDateTime_gives_the_latest_unsent_day_and_a_fixed_start_when_there_is_none()
    {
        // The 2024-05-04 day is later but already marked as sent, so it must be skipped and the
        // expected answer is 2024-05-03.
        await Post("api/Home/ApplyDailyDump?wmoCode=20002", new { WmoCode = "20002", Entries = new[] {
            new { DateTimeMilady = "2024-05-03T00:00:00", FK_StationID = 20002, Is_Sent = false },
            new { DateTimeMilady = "2024-05-04T00:00:00", FK_StationID = 20002, Is_Sent = true } } });

        Assert.Equal((HttpStatusCode.OK, "2024-05-03T00:00:00Z"), await Get("api/Home/GetLastDailyDateTime?wmoCode=20002"));
        // With no unsent day this action still answers 200, falling back to the fixed start
        // 2021-07-01, unlike GetLastLogDateTime.
        Assert.Equal((HttpStatusCode.OK, "2021-07-01T00:00:00Z"), await Get("api/Home/GetLastDailyDateTime?wmoCode=20099"));
    }

    [Fact]
    public async Task The_changes_actions_give_the_rows_of_their_tables_for_the_province_and_null_for_none()
    {
        // Station 20003 is placed in province 23. Each insert below gives one changes table a row
        // reachable from that province, except roles and procedures, which are fetched without a
        // province.
        await Station("20003", 23);
        await Sql("INSERT INTO tblregion (regionid, fk_provinceid, regionname) VALUES (231, 23, 'North')");
        await Sql("INSERT INTO tblparameters (wmocode, parametername) VALUES ('20003', 'Air Temperature')");
        await Sql("INSERT INTO tblstandardmsgtime (wmocode, reporttypename, sendtime) VALUES ('20003', 'SYNOP', '03:00')");
        await Sql("INSERT INTO tblmonthlysensorminmax (wmocode, sensoraliasname, monthnum, minvalue, maxvalue) VALUES ('20003', 'Rain', 1, 0, 90)");
        await Sql("INSERT INTO tblroles (roleid, rolename) VALUES (23, 'role23')");
        await Sql("INSERT INTO tblusers (username, password, fk_provinceid, fk_roleid) VALUES ('user23', 'pw', 23, 23)");
        await Sql("INSERT INTO tblprocedure (procedureid, procedurename) VALUES (23, 'procedure23')");

        // Maps each action, with its query, to a column and a value that some returned row must
        // hold. Numbers are compared as their JSON text, so the stored max of 90 is expected as
        // "90.0".
        var expected = new Dictionary<string, (string Column, string Value)>
        {
            ["GetProvinceChanges?ProvinceID=23"] = ("provinceid", "23"),
            ["GetRegionChanges?ProvinceID=23"] = ("regionname", "North"),
            ["GetStationChanges?ProvinceID=23"] = ("wmocode", "20003"),
            ["GetParameterChanges?ProvinceID=23"] = ("parametername", "Air Temperature"),
            ["GetstandardMSGTimeChanges?ProvinceID=23"] = ("sendtime", "03:00"),
            ["GetMonthlySensorMinMaxChanges?ProvinceID=23"] = ("maxvalue", "90.0"),
            ["GetUserChanges?ProvinceID=23"] = ("username", "user23"),
            ["GetRoleChanges"] = ("rolename", "role23"),
            ["GetProcedureChanges"] = ("procedurename", "procedure23"),
        };
        foreach (var (action, (column, value)) in expected)
        {
            var (status, body) = await Get("api/Home/" + action);
            Assert.Equal(HttpStatusCode.OK, status);
            // Contains rather than Equal, because a table may also hold rows seeded by other
            // tests.
            Assert.Contains(value, Rows(body).Select(r => r.GetProperty(column).ToString()));
        }
        // A province with no regions gives a body that Rows turns into null, not an empty list.
        Assert.Null(Rows((await Get("api/Home/GetRegionChanges?ProvinceID=2399")).Body));
    }
}
