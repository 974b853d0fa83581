/*
 * Holds one logged sensor reading and renders only its timestamp as two padded columns, date then
 * time, which line up under the heading LogDump writes.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using WebApiDCS;
using WebApiDCS.Models;


namespace WebApiDCS.Models
{
    public class LogEntry
    {
        public DateTime DateTime { get; set; }
        public string AliasName { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public double SensorValue { get; set; }
        public int QualityControlLevel { get; set; }
        public string QualityDescription { get; set; }
        public decimal JoinSensorType_LoggerModuleID { get; set; }

        public override string ToString() => ToString(25,' ');

        public string ToString(int padWidth, char paddingChar = ' ')
        {
            var str = new StringBuilder();
            // Only DateTime is rendered, and the values and quality fields are left out. HH gives
            // a 24-hour clock, so 2:05:09 in the afternoon prints as 14:05:09.
            str.Append(DateTime.ToString("yyyy-MM-dd").PadRight(padWidth, paddingChar));
            str.Append(DateTime.ToString("HH:mm:ss").PadRight(padWidth, paddingChar));
            return str.ToString();

        }

    }
}
