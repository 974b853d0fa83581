/*
 * Runs stored procedures in the ICSDB database and hands each result back as a DataTable, a
 * formatted timestamp string or null. Every query method takes the same path: read the connection
 * string, open a new SqlConnection, run one stored procedure with its inputs bound as named
 * parameters, and load the first result set into a DataTable before the connection is disposed.
 * Anything thrown inside a method's try is not rethrown; its message goes through WriteLogS to a
 * daily text file and the method returns null. Callers therefore cannot tell a failure from an
 * empty answer. The only state shared between calls and instances is the static lock around
 * log-file appends.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Threading.Tasks;
using WebApiDCS.Models;

namespace WebApiDCS.Services
{
    /// <summary>
    /// Keeps no per-instance state: every query method opens and disposes its own connection, so
    /// separate instances behave the same and calls do not depend on each other's order.
    /// </summary>
    public class DatabaseService
    {
        /// <summary>
        /// Taken around every append to the shared daily log files, so that two requests logging
        /// at the same moment do not fail on each other's open file.
        /// </summary>
        internal static readonly object _logLock = new object();

        #region Update Gate

        /// <summary>
        /// Runs USP_GetProvinceChanges for one station code and returns its rows. It returns null
        /// in two cases: when the procedure yields no rows, and when anything in the try throws,
        /// after the message has been logged.
        /// </summary>
        public async Task<DataTable> GetProvinceChanges(string wmocode)
        {
            // Read before the try, so a missing ICSDB entry makes ToString throw outside the catch
            // and reaches the caller as a faulted task instead of a logged null.
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    // The connection must be open before the command runs; disposing it at the end
                    // of the using block closes it again, whichever way the method leaves.
                    cn.Open();
                    using (var cmd = new SqlCommand("USP_GetProvinceChanges", cn))
                    {
                        // With StoredProcedure the command text is taken as a procedure name, and
                        // the parameters below travel by name instead of being pasted into SQL
                        // text.
                        cmd.CommandType = CommandType.StoredProcedure;
                        // AddWithValue infers the SQL type from the .NET value, so the string goes
                        // out as Unicode text and any conversion to the procedure's declared type
                        // happens on the server.
                        cmd.Parameters.AddWithValue("@wmocode", wmocode);
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            // An empty result gives null rather than a zero-row table, so callers
                            // must check for null instead of testing Rows.Count.
                            if (reader.HasRows)
                            {
                                var data = new DataTable();
                                // Load reads the whole result set into memory. It has to finish
                                // here, because the using blocks dispose the reader and the
                                // connection as soon as the method returns.
                                data.Load(reader);
                                return data;
                            }
                            else return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // The procedure name leads the message so that a log line shows which call failed.
                WriteLogS("USP_GetProvinceChanges " + exception.Message);
                return null;
            }
        }
        /// <summary>
        /// Same steps as GetProvinceChanges, run against USP_GetRegionChanges; null means either no
        /// rows or a failure that was logged.
        /// </summary>
        public async Task<DataTable> GetRegionChanges(string wmocode)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand("USP_GetRegionChanges", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@wmocode", wmocode);
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            if (reader.HasRows)
                            {
                                var data = new DataTable();
                                data.Load(reader);
                                return data;
                            }
                            else return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("USP_GetRegionChanges " + exception.Message);
                return null;
            }
        }

        public async Task<DataTable> GetStationChanges(string wmocode)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand("USP_GetStationChanges", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@wmocode", wmocode);
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            if (reader.HasRows)
                            {
                                var data = new DataTable();
                                data.Load(reader);
                                return data;
                            }
                            else return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("USP_GetStationChanges " + exception.Message);
                return null;
            }
        }
        /// <summary>
        /// Same steps as GetProvinceChanges, run against USP_GetParameterChanges; the returned
        /// table holds the procedure's first result set as it stands.
        /// </summary>
        public async Task<DataTable> GetParameterChanges(string wmocode)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand("USP_GetParameterChanges", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@wmocode", wmocode);
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            if (reader.HasRows)
                            {
                                var data = new DataTable();
                                data.Load(reader);
                                return data;
                            }
                            else return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("USP_GetParameterChanges " + exception.Message);
                return null;
            }
        }
        /// <summary>
        /// Same steps as GetProvinceChanges, run against USP_GetMonthlySensorMinMaxChanges for one
        /// station code.
        /// </summary>
        public async Task<DataTable> GetMonthlySensorMinMaxChanges(string wmocode)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand("USP_GetMonthlySensorMinMaxChanges", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@wmocode", wmocode);
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            if (reader.HasRows)
                            {
                                var data = new DataTable();
                                data.Load(reader);
                                return data;
                            }
                            else return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("USP_GetMonthlySensorMinMaxChanges " + exception.Message);
                return null;
            }
        }
        /// <summary>
        /// Runs USP_GetStandardMSGTimeChanges with the steps of GetProvinceChanges; the result is
        /// null when there are no rows or when an error was logged.
        /// </summary>
        public async Task<DataTable> GetstandardMSGTimeChanges(string wmocode)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand("USP_GetStandardMSGTimeChanges", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@wmocode", wmocode);
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            if (reader.HasRows)
                            {
                                var data = new DataTable();
                                data.Load(reader);
                                return data;
                            }
                            else return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("USP_GetStandardMSGTimeChanges " + exception.Message);
                return null;
            }
        }
        /// <summary>
        /// Same steps as GetProvinceChanges, run against USP_GetUserChanges for the given station
        /// code.
        /// </summary>
        public async Task<DataTable> GetUserChanges(string wmocode)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand("USP_GetUserChanges", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@wmocode", wmocode);
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            if (reader.HasRows)
                            {
                                var data = new DataTable();
                                data.Load(reader);
                                return data;
                            }
                            else return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("USP_GetUserChanges " + exception.Message);
                return null;
            }
        }
        /// <summary>
        /// Takes no station code: usp_tblRoles_Select_all runs without parameters, so every caller
        /// gets the same full table, or null when it is empty or the call fails.
        /// </summary>
        public async Task<DataTable> GetRoleChanges()
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand("usp_tblRoles_Select_all", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // No parameters are added before executing; the procedure is called with
                        // none.
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            if (reader.HasRows)
                            {
                                var data = new DataTable();
                                data.Load(reader);
                                return data;
                            }
                            else return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("GetRokeChanges err " + exception.Message);
                return null;
            }
        }
        /// <summary>
        /// Like GetRoleChanges, runs a parameterless select-all procedure,
        /// usp_tblProcedure_Select_all, and returns null for an empty result or a logged failure.
        /// </summary>
        public async Task<DataTable> GetProcedureChanges()
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand("usp_tblProcedure_Select_all", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            if (reader.HasRows)
                            {
                                var data = new DataTable();
                                data.Load(reader);
                                return data;
                            }
                            else return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("GetRokeChanges err " + exception.Message);
                return null;
            }
        }
        #endregion
        #region uplodeData

        /// <summary>
        /// Runs usp_GetLastMetaDataForUpdating for one station code and returns its first result
        /// set, or null on no rows or a logged failure.
        /// </summary>
        public async Task<DataTable> GetLastMetaDataForUpdating(string wmocode)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand("usp_GetLastMetaDataForUpdating", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@wmocode", wmocode);
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            if (reader.HasRows)
                            {
                                var data = new DataTable();
                                data.Load(reader);
                                return data;
                            }
                            else return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("usp_GetLastMetaDataForUpdating " + exception.Message);
                return null;
            }
        }

        public async Task<DataTable> GetLastSensors(string wmoCode)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand("usp_GetKnownSensorsOfStation__WithOutNA", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@WMOCode", wmoCode);
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            if (reader.HasRows)
                            {
                                var data = new DataTable();
                                data.Load(reader);
                                return data;
                            }
                            else return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("usp_GetKnownSensorsOfStation__WithOutNA " + exception.Message);
                return null;
            }
        }
        /// <summary>
        /// Takes the same station code plus a month value and runs the _Zamarin variant of the
        /// known-sensors procedure. Both are bound as text, so the month number arrives as a string
        /// and the server converts it if its parameter is numeric.
        /// </summary>
        public async Task<DataTable> GetLastSensors_zamarin(string wmoCode, string monthnum)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand("usp_GetKnownSensorsOfStation__WithOutNA_Zamarin", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@WMOCode", wmoCode);
                        cmd.Parameters.AddWithValue("@MonthNum", monthnum);
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            if (reader.HasRows)
                            {
                                var data = new DataTable();
                                data.Load(reader);
                                return data;
                            }
                            else return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("usp_GetKnownSensorsOfStation__WithOutNA " + exception.Message);
                return null;
            }
        }
        /// <summary>
        /// Runs usp_tblMeanValues_MAX_MIN__BySensorAliasName for one station and one sensor alias;
        /// the table holds whatever columns that procedure returns, or the method returns null.
        /// </summary>
        public async Task<DataTable> GetLastCalculatedMinMax(string wmoCode, string SensorAliasName)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand("usp_tblMeanValues_MAX_MIN__BySensorAliasName", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@WMOCode", wmoCode);
                        // The alias is passed exactly as given; no trimming or case change happens
                        // here, so matching is left to the procedure.
                        cmd.Parameters.AddWithValue("@SensorAliasName", SensorAliasName);
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            if (reader.HasRows)
                            {
                                var data = new DataTable();
                                data.Load(reader);
                                return data;
                            }
                            else return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("usp_GetKnownSensorsOfStation__WithOutNA " + exception.Message);
                return null;
            }
        }
        /// <summary>
        /// Same two inputs as GetLastCalculatedMinMax; only the procedure differs, here
        /// usp_tblMeanValues_Sum_BySensorAliasName.
        /// </summary>
        public async Task<DataTable> GetLastCalculatedSum(string wmoCode, string SensorAliasName)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand("usp_tblMeanValues_Sum_BySensorAliasName", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@WMOCode", wmoCode);
                        cmd.Parameters.AddWithValue("@SensorAliasName", SensorAliasName);
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            if (reader.HasRows)
                            {
                                var data = new DataTable();
                                data.Load(reader);
                                return data;
                            }
                            else return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("usp_GetKnownSensorsOfStation__WithOutNA " + exception.Message);
                return null;
            }
        }
        /// <summary>
        /// Same two inputs as GetLastCalculatedMinMax, run against
        /// usp_tblMeanValues_AVG_BySensorAliasName; null on no rows or a logged failure.
        /// </summary>
        public async Task<DataTable> GetLastCalculatedAVG(string wmoCode, string SensorAliasName)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand("usp_tblMeanValues_AVG_BySensorAliasName", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@WMOCode", wmoCode);
                        cmd.Parameters.AddWithValue("@SensorAliasName", SensorAliasName);
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            if (reader.HasRows)
                            {
                                var data = new DataTable();
                                data.Load(reader);
                                return data;
                            }
                            else return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("usp_GetKnownSensorsOfStation__WithOutNA " + exception.Message);
                return null;
            }
        }


        #endregion
        #region Default
        /// <summary>
        /// Returns the stations of one province from usp_tblStations_Select_By_ProvinceCode2, and
        /// writes the province code to the daily log on every call, even when the query succeeds.
        /// </summary>
        public async Task<DataTable> GetStations(string ProvinceCode)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                // The log write has its own try, so trouble while logging the input does not skip
                // the query that follows.
                try
                {
                    WriteLogS("ProvinceCode" + ProvinceCode);
                }
                catch (Exception exception)
                {
                    WriteLogS("ProvinceCode err" + exception.Message);
                }
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    // The query runs only after that log line has been written.
                    using (var cmd = new SqlCommand("usp_tblStations_Select_By_ProvinceCode2", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@ProvinceCode", ProvinceCode);
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            if (reader.HasRows)
                            {
                                var data = new DataTable();
                                data.Load(reader);
                                return data;
                            }
                            else return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("usp_tblStations_Select_By_ProvinceCode2 " + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends the user name and password as parameters to LoginCheckZamarin and returns whatever
        /// rows it yields. A null result covers both no matching row and a logged failure, so a
        /// caller that treats null as a rejected login also rejects on database errors.
        /// </summary>
        public async Task<DataTable> Login(string Username, string password)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand("LoginCheckZamarin", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Both values are bound as parameters and passed as received; nothing is
                        // hashed or changed here.
                        cmd.Parameters.AddWithValue("@UserName", Username);
                        cmd.Parameters.AddWithValue("@Password", password);
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            if (reader.HasRows)
                            {
                                var data = new DataTable();
                                data.Load(reader);
                                return data;
                            }
                            else return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("LoginCheckZamarin " + exception.Message);
                return null;
            }
        }
        /// <summary>
        /// Runs usp_tblStations_SelectRowByWMOCode for one station code and returns its rows, or
        /// null when there are none or the call fails.
        /// </summary>
        public async Task<DataTable> GetStationsByWMOCode(string WMOCode)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand("usp_tblStations_SelectRowByWMOCode", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@WMOCode", WMOCode);
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            if (reader.HasRows)
                            {
                                var data = new DataTable();
                                data.Load(reader);
                                return data;
                            }
                            else return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("usp_tblStations_SelectRowByWMOCode " + exception.Message);
                return null;
            }
        }
        /// <summary>
        /// Takes a station code and a start and end date-time as strings and runs the
        /// _Problematic_excell report procedure. The inputs are the same as for
        /// GetReportByDateTime.
        /// </summary>
        public async Task<DataTable> GetReportByDateTime_BadQC(string WMOCode, string StartDateTime,string EndDateTime)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand("usp_Report_By_Sensor_with_Pivot_Datetime_Problematic_excell", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@WMOCode", WMOCode);
                        // The date-times are sent as text, not DateTime values, so their format
                        // must be one the procedure's parameter type can convert on the server.
                        cmd.Parameters.AddWithValue("@StartDateTime", StartDateTime);
                        cmd.Parameters.AddWithValue("@EndDateTime", EndDateTime);
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            if (reader.HasRows)
                            {
                                var data = new DataTable();
                                data.Load(reader);
                                return data;
                            }
                            else return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("usp_Report_By_Sensor_with_Pivot_Datetime " + exception.Message);
                return null;
            }
        }
        /// <summary>
        /// Runs usp_Report_By_Sensor_with_Pivot_Datetime over the given range for one station; the
        /// returned table's columns are set by the procedure.
        /// </summary>
        public async Task<DataTable> GetReportByDateTime(string WMOCode, string StartDateTime,string EndDateTime)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand("usp_Report_By_Sensor_with_Pivot_Datetime", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@WMOCode", WMOCode);
                        cmd.Parameters.AddWithValue("@StartDateTime", StartDateTime);
                        cmd.Parameters.AddWithValue("@EndDateTime", EndDateTime);
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            if (reader.HasRows)
                            {
                                var data = new DataTable();
                                data.Load(reader);
                                return data;
                            }
                            else return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("usp_Report_By_Sensor_with_Pivot_Datetime " + exception.Message);
                return null;
            }
        }
        /// <summary>
        /// Asks usp_GetLastMeanValueDateTimebyWMOCode for a single value and returns it as a
        /// formatted string, or null when there is no row or something fails.
        /// </summary>
        public async Task<string> GetLastLogDateTime(string wmoCode)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand("usp_GetLastMeanValueDateTimebyWMOCode", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@WMOCode", wmoCode);
                        // ExecuteScalarAsync returns the first column of the first row and ignores
                        // the rest; with no rows at all it returns null.
                        var value = await cmd.ExecuteScalarAsync();
                        // This catches only the no-row case. A SQL NULL arrives as DBNull, which
                        // passes this check; the cast below then throws, and the catch logs it and
                        // returns null.
                        if (value != null)
                        {
                            // The unboxing cast needs the column to be a DateTime. Any other type
                            // throws into the catch.
                            DateTime dt = (DateTime)value;
                            // T and Z are not format specifiers, so they are copied literally: a
                            // value at hour 14, minute 7, second 9 comes out ending in
                            // "T14:07:09Z". The DateTime itself is formatted as stored, with no
                            // time-zone shift.
                            return dt.ToString("yyyy-MM-ddTHH:mm:ssZ");
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("usp_GetLastMeanValueDateTimebyWMOCode " + exception.Message);
                return null;
            }
        }
        /// <summary>
        /// Same scalar handling as GetLastLogDateTime, run against usp_tblDaily_DateTime, with one
        /// extra input that is always false.
        /// </summary>
        public async Task<string> GetLastDailyDateTime(string wmoCode)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand("usp_tblDaily_DateTime", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@WMOCode", wmoCode);
                        // A bool given to AddWithValue is sent as a SQL bit, so @IS_SENT is always
                        // 0 from this method.
                        cmd.Parameters.AddWithValue("@IS_SENT", false);

                        // The no-row, DBNull and non-DateTime cases end up as in
                        // GetLastLogDateTime: null, or a logged exception followed by null.
                        var value = await cmd.ExecuteScalarAsync();
                        if (value != null)
                        {
                            DateTime dt = (DateTime)value;
                            return dt.ToString("yyyy-MM-ddTHH:mm:ssZ");
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("GetLastDailyDateTime " + exception.Message);
                return null;
            }
        }
        /// <summary>
        /// Runs usp_GetSensorsOfStation for one station code and returns its rows, or null for no
        /// rows or a logged failure.
        /// </summary>
        public async Task<DataTable> GetSensors(string wmoCode)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand("usp_GetSensorsOfStation", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@WMOCode", wmoCode);
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            if (reader.HasRows)
                            {
                                var data = new DataTable();
                                data.Load(reader);
                                return data;
                            }
                            else return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("usp_GetSensorsOfStation " + exception.Message);
                return null;
            }
        }
        /// <summary>
        /// Returns a table rather than a bool: a caller learns whether the day exists from getting
        /// rows back (non-null) or not. That check cannot tell a missing day from a failed query.
        /// </summary>
        public async Task<DataTable> tblDaily_IsDayExist(string wmoCode, string StrDate)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand("usp_tblDaily_IsDayExist", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@WMOCode", wmoCode);
                        // The date is passed through as a string, so how it is read is up to the
                        // procedure's declared parameter type.
                        cmd.Parameters.AddWithValue("@StrDate", StrDate);
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            if (reader.HasRows)
                            {
                                var data = new DataTable();
                                data.Load(reader);
                                return data;
                            }
                            else return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                WriteLogS("usp_GetSensorsOfStation " + exception.Message);
                return null;
            }
        }
        #endregion
        /// <summary>
        /// Appends one timestamped line to a per-day text file and always returns an empty string.
        /// The catch swallows every error from creating the folder or writing the file, so logging
        /// never throws back into the query methods that call it from their own catch blocks.
        /// </summary>
        public string WriteLogS(string log)
        {
            try
            {
                // A fixed folder on drive C: every instance and every day writes under this one
                // path.
                string path = @"c:\test\";
                // The folder check sits outside the lock; that is harmless because CreateDirectory
                // does nothing when the folder already exists, so two racing calls both go
                // through.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // The lock is static, so it orders appends from all instances in this process; it
                // does nothing to coordinate with other processes writing the same file.
                lock (_logLock)
                {
                    // The file name carries the day as yyyyMMdd, so a new file starts each day,
                    // and each line begins with the date plus hours and minutes. For example, a
                    // call at 09:05 writes a line starting "yyyy/MM/dd-09:05: " followed by the
                    // message and CRLF.
                    File.AppendAllText(Path.Combine(path, "WebApiDCS_DB" + DateTime.Now.ToString("yyyyMMdd") + ".txt"), DateTime.Now.ToString("yyyy/MM/dd-HH:mm: ") + log + "\r\n");
                }
            }
            catch
            {
            }
            // The return value carries no status: it is empty whether or not the write succeeded.
            return "";
        }
    }
}
