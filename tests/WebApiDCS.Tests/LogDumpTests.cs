/*
 * Checks LogDump.ToString: fixed-width fields padded with a chosen character, a Date/Time header,
 * then one row per entry, or null when the ICAO code is blank.
 */
using WebApiDCS.Models;
using Xunit;

namespace WebApiDCS.Tests;

public class LogDumpTests
{
    [Fact]
    public void ToString_gives_the_codes_then_a_Date_Time_row_per_entry_or_null_without_a_code()
    {
        var dump = new LogDump { WmoCode = "40754", IcaoCode = "OIII", Vendor = "Vaisala", Entries = new[] { new LogEntry { DateTime = new DateTime(2020, 1, 5, 14, 7, 9) }, new LogEntry { DateTime = new DateTime(2020, 1, 5, 15, 0, 0) } } };

        var nl = Environment.NewLine;
        Assert.Equal("40754.....OIII......Vaisala...0........." + nl + "Date......Time......" + nl +
            "2020-01-05" + "14:07:09.." + nl + "2020-01-05" + "15:00:00.." + nl, dump.ToString(10, '.'));
        // Without arguments each field is 25 characters wide, padded with spaces.
        Assert.StartsWith("40754" + new string(' ', 20) + "OIII", dump.ToString());

        dump.IcaoCode = " ";
        Assert.Null(dump.ToString());
    }
}
