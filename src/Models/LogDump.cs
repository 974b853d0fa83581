/*
 * Formats a log dump as fixed-width text: a header row of the three codes and the dump type, then
 * a Date/Time heading, then one line per entry from LogEntry's ToString.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using WebApiDCS;
using WebApiDCS.Models;
namespace WebApiDCS.Models
{
    public class LogDump
    {


        public LogDump()
        {
            Entries = new List<LogEntry>();
        }

        public DumpType Type { get; set; }
        public string WmoCode { get; set; }

        public string IcaoCode { get; set; }

        public string Vendor { get; set; }

        public IEnumerable<LogEntry> Entries { get; set; }

        public override string ToString()
        {
            return ToString(25);
        }

        public string ToString(int padWidth, char paddingChar = ' ')
        {
            // All three codes must be non-blank; otherwise the result is null, not a partial
            // header.
            if (string.IsNullOrWhiteSpace(WmoCode) || string.IsNullOrWhiteSpace(IcaoCode) || string.IsNullOrWhiteSpace(Vendor))
            {
                return null;
            }

            var str = new StringBuilder();
            // PadRight only widens: at width 25, "ABCD" gains 21 spaces, but a longer value stays
            // whole and shifts the later columns.
            str.Append(WmoCode.PadRight(padWidth, paddingChar));
            str.Append(IcaoCode.PadRight(padWidth, paddingChar));
            str.Append(Vendor.PadRight(padWidth, paddingChar));
            str.Append(Type.ToString().PadRight(padWidth, paddingChar));

            str.AppendLine();

            foreach (var item in Entries)
            {
                // A reference match with the first element puts the heading above the first entry
                // only; with no entries it is never written.
                if (item == Entries.First())
                {
                    str.Append("Date".PadRight(padWidth, paddingChar));
                    str.Append("Time".PadRight(padWidth, paddingChar));
                    str.AppendLine();
                }

                str.AppendLine(item.ToString(padWidth, paddingChar));
            }
            return str.ToString();
        }
    }
}
