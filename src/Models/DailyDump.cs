/*
 * Holds one station's WmoCode with its daily entries; Entries starts as an empty list, never null.
 */
using System.Collections.Generic;
using System.Web;

namespace WebApiDCS.Models
{
    public class DailyDump
    {
        public DailyDump()
        {
            Entries = new List<DailyEntry>();
        }
        public string WmoCode { get; set; }
        public IEnumerable<DailyEntry> Entries { get; set; }
    }
}
