/*
 * Pairs two DataTable references; the class neither fills nor reads them itself.
 */
using System.Data;
using System.Data.SqlClient;
using WebApiDCS;
using WebApiDCS.Models;

namespace WebApiDCS.Models
{
    public class VersionMetadata
    {
        public DataTable DCSVersionTable { get; set; }
        public DataTable DCSMetaDaraTable { get; set; }

    }
}
