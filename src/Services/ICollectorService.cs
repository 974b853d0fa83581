/*
 * Declares the collector operations that HomeController calls. The Apply methods take a station's
 * WMO code with a dump, a table or version metadata. The Get...Changes methods return DataTables
 * of reference data for a WMO code, except role and procedure changes, which take no code.
 */
using System.Data;
using System.Threading.Tasks;
using WebApiDCS.Models;

namespace WebApiDCS.Services
{
    /// <summary>
    /// What HomeController asks of the collector; CollectorService is the implementation.
    /// </summary>
    public interface ICollectorService
    {
        Task<bool> ApplyLogDump(string wmoCode, LogDump logDump);
        Task<bool> ApplyDailyDump(string wmoCode, DailyDump dailyDump);
        Task<bool> ApplySensorsOnlineValue(string wmoCode, DataTable tbl);
        Task<DataTable> ApplySendVersion(string wmocode, VersionMetadata _VersionMetadata);
        /// <summary>
        /// This is the only synchronous member: it returns the DataTable itself rather than a Task.
        /// </summary>
        DataTable ApplySendStandardMSG(string wmoCode, DataTable tbl);
        Task<DataTable> GetProvinceChanges(string wmocode);
        Task<DataTable> GetRegionChanges(string wmocode);
        Task<DataTable> GetStationChanges(string wmocode);
        Task<DataTable> GetParameterChanges(string wmocode);
        Task<DataTable> GetstandardMSGTimeChanges(string wmocode);
        Task<DataTable> GetMonthlySensorMinMaxChanges(string wmocode);
        Task<DataTable> GetUserChanges(string wmocode);
        Task<DataTable> GetRoleChanges();
        Task<DataTable> GetProcedureChanges();
    }
}
