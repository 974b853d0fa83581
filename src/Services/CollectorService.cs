/*
 * Takes the data that stations push, keyed by a wmoCode, and stores it in SQL Server through
 * stored procedures; it also returns change tables read through DatabaseService. Each public Apply
 * method first copies its input into a DataTable whose columns all hold text, then hands that
 * table to a private writer. Each writer opens one connection from the ICSDB connection string and
 * makes one procedure call per row. The writers fold the per-row outcomes into a long that is
 * either a success count or a negative code, and the Apply methods turn it into a bool, except the
 * version and report paths, which return tables. All steps report problems through WriteLogS into
 * a daily text file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WebApiDCS.Models;

using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Configuration;

namespace WebApiDCS.Services
{
    /// <summary>
    /// Each Apply and Get method catches its own exceptions and signals failure through false, null
    /// or an ERROR result row instead of throwing, so callers must check the returned value rather
    /// than wait for an exception.
    /// </summary>
    public class CollectorService : ICollectorService
    {
        /// <summary>
        /// Every method that calls into DatabaseService assigns a fresh DatabaseService here first,
        /// and so does each row of update_OR_Insert_tblDaily, so no call relies on an instance made
        /// by an earlier call.
        /// </summary>
        public DatabaseService _databaseService;
        #region ICollectorService

        /// <summary>
        /// Returns false when building the table or the insert throws, or when insert_into_tblMeanValue
        /// reports a failed row (-1, -2) or connection (-3). A return of 0 (no rows with a value) yields
        /// true.
        /// </summary>
        public async Task<bool> ApplyLogDump(string wmoCode,LogDump logDump)
        {
            Int64 i = 0;
            // Columns are added with only a name, so each has the DataTable default type string.
            // The values assigned below are stored as their ToString() text in the current
            // culture, a null becomes DBNull, and insert_into_tblMeanValue later parses the text
            // back with Convert.
            DataTable tbl = new DataTable();
            _databaseService = new DatabaseService();
            tbl.Columns.Clear();
            tbl.Columns.Add("SensorValue");
            tbl.Columns.Add("MinValue");
            tbl.Columns.Add("MaxValue");
            tbl.Columns.Add("MeanValueDateTime");
            tbl.Columns.Add("FK_ParametersID");
            tbl.Columns.Add("SensorAliasName");
            tbl.Columns.Add("QualityControlLevel");
            tbl.Columns.Add("QualityDescription");

            try {
                // If logDump or its Entries is null, the loop throws and the catch below logs the
                // error and returns false. An empty Entries list reaches the writer as an empty
                // table, and nothing is written.
                foreach (LogEntry item in logDump.Entries)
                {
                    DataRow row = tbl.NewRow();
                    // The DateTime is kept as text here and read back with Convert.ToDateTime in
                    // the writer, so formatting and parsing both use the current culture of the
                    // process.
                    row["MeanValueDateTime"] = item.DateTime;
                    row["SensorAliasName"] = item.AliasName;
                    row["FK_ParametersID"] = item.JoinSensorType_LoggerModuleID;
                    row["MinValue"] = item.MinValue;
                    row["MaxValue"] = item.MaxValue;
                    row["SensorValue"] = item.SensorValue;
                    row["QualityDescription"] = item.QualityDescription;
                    row["QualityControlLevel"] = item.QualityControlLevel;

                    // A row is added only after all eight cells are set. An exception partway
                    // through one entry leaves that row out, and the whole method then returns
                    // false, so no partial table is written.
                    tbl.Rows.Add(row);
                }
            }
            catch (Exception e)
            {
                // Only failures while copying entries are logged. The catch after the write
                // returns false without a log line.
                WriteLogS("logDump err:"+ e.Message);
                return false;

            }
             
            try
            {
                // A negative i marks a reading that was not stored.
                i = await insert_into_tblMeanValue(tbl,wmoCode);   
                return i >= 0;
            }

            catch (Exception ex)
            {
                // insert_into_tblMeanValue reads the ICSDB connection string before its own try,
                // so a configuration without that entry throws a NullReferenceException out of it.
                // That lands here, and the method returns false without logging anything.
                return false;
            }
        }

        /// <summary>
        /// Copies each DailyEntry into a text-typed DataTable and passes it to
        /// update_OR_Insert_tblDaily, which inserts or updates one tblDaily row per entry. Returns
        /// true when that writer reports zero or more, and false when copying throws (for example
        /// on a null dailyDump or Entries) or when the writer returns a negative code.
        /// </summary>
        public async Task<bool> ApplyDailyDump(string wmoCode,DailyDump dailyDump)
        {
            Int64 i = 0;
            DataTable tbl = new DataTable();
            _databaseService = new DatabaseService();
            tbl.Columns.Clear();
            // The code is logged on entry for every daily dump, before any checking, so a null
            // code still produces a line with nothing after the label.
            WriteLogS("ApplyDailyDump wmoCode" + wmoCode);
            // These names are the exact keys that update_OR_Insert_tblDaily reads and, with an @
            // prefix, the parameter names it sends. A new column must be added here, in the row
            // copy below and in both the insert and the update parameter lists, or reading it in
            // the writer throws for every row.
            tbl.Columns.Add("FK_StationID");
            tbl.Columns.Add("DateTimeMilady");
            tbl.Columns.Add("DateTimeShamsi");
            tbl.Columns.Add("AirTemperatureMin");
            tbl.Columns.Add("AirTemperatureMax");
            tbl.Columns.Add("AirTemperatureAvg");
            tbl.Columns.Add("HumidityMin");
            tbl.Columns.Add("HumidityMax");
            tbl.Columns.Add("RainSum");
            tbl.Columns.Add("SunShine");
            tbl.Columns.Add("Evaporation");
            tbl.Columns.Add("WSMax");
            tbl.Columns.Add("WDMax");
            tbl.Columns.Add("SurfaceTempMin");
            tbl.Columns.Add("SurfaceTempMax");
            tbl.Columns.Add("Humidity03");
            tbl.Columns.Add("Humidity09");
            tbl.Columns.Add("Humidity15");
            tbl.Columns.Add("Temperature03");
            tbl.Columns.Add("Temperature09");
            tbl.Columns.Add("Temperature15");
            tbl.Columns.Add("AirPressure03");
            tbl.Columns.Add("AirPressure09");
            tbl.Columns.Add("AirPressure15");
            tbl.Columns.Add("QFF03");
            tbl.Columns.Add("QFF09");
            tbl.Columns.Add("QFF15");
            tbl.Columns.Add("QFFAvg");
            tbl.Columns.Add("HumidityAvg");
            tbl.Columns.Add("ISComplete");
            tbl.Columns.Add("AirPressureAvg");
            tbl.Columns.Add("WetTemp03");
            tbl.Columns.Add("WetTemp09");
            tbl.Columns.Add("WetTemp15");
            tbl.Columns.Add("DewPoint03");
            tbl.Columns.Add("DewPoint09");
            tbl.Columns.Add("DewPoint15");
            tbl.Columns.Add("SoilTemp5");
            tbl.Columns.Add("SoilTemp10");
            tbl.Columns.Add("SoilTemp20");
            tbl.Columns.Add("SoilTemp50");
            tbl.Columns.Add("SoilTemp100");
            tbl.Columns.Add("SoilTemp30");
            tbl.Columns.Add("WetTempAvg");
            tbl.Columns.Add("DewPointAvg");
            tbl.Columns.Add("Radiation");
            tbl.Columns.Add("WaperPressure");
            tbl.Columns.Add("WDPrevailing");
            tbl.Columns.Add("WSPrevailing");
            tbl.Columns.Add("WaterTempMin");
            tbl.Columns.Add("WaterTempMax");
            tbl.Columns.Add("GustyWD");
            tbl.Columns.Add("GustyWS");
            tbl.Columns.Add("Rain03");
            tbl.Columns.Add("Rain36");
            tbl.Columns.Add("Rain69");
            tbl.Columns.Add("Rain912");
            tbl.Columns.Add("Rain1215");
            tbl.Columns.Add("Rain1518");
            tbl.Columns.Add("Rain1821");
            tbl.Columns.Add("Rain210");
            tbl.Columns.Add("SoilTemp035");
            tbl.Columns.Add("SoilTemp0310");
            tbl.Columns.Add("SoilTemp0320");
            tbl.Columns.Add("SoilTemp0330");
            tbl.Columns.Add("SoilTemp0350");
            tbl.Columns.Add("SoilTemp03100");
            tbl.Columns.Add("SoilTemp095");
            tbl.Columns.Add("SoilTemp0910");
            tbl.Columns.Add("SoilTemp0920");
            tbl.Columns.Add("SoilTemp0930");
            tbl.Columns.Add("SoilTemp0950");
            tbl.Columns.Add("SoilTemp09100");
            tbl.Columns.Add("SoilTemp155");
            tbl.Columns.Add("SoilTemp1510");
            tbl.Columns.Add("SoilTemp1520");
            tbl.Columns.Add("SoilTemp1530");
            tbl.Columns.Add("SoilTemp1550");
            tbl.Columns.Add("SoilTemp15100");
            tbl.Columns.Add("SoilHumidity095");
            tbl.Columns.Add("SoilHumidity0910");
            tbl.Columns.Add("SoilHumidity0920");
            tbl.Columns.Add("SoilHumidity0930");
            tbl.Columns.Add("SoilHumidity0950");
            tbl.Columns.Add("SoilHumidity0970");
            tbl.Columns.Add("SoilHumidity09100");
            tbl.Columns.Add("Reflected");
            tbl.Columns.Add("Diffused");
            tbl.Columns.Add("PressureSynop00");
            tbl.Columns.Add("PressureSynop03");
            tbl.Columns.Add("PressureSynop06");
            tbl.Columns.Add("PressureSynop09");
            tbl.Columns.Add("PressureSynop12");
            tbl.Columns.Add("PressureSynop15");
            tbl.Columns.Add("PressureSynop18");
            tbl.Columns.Add("PressureSynop21");
            tbl.Columns.Add("Is_Sent");
            try
            {
                // Entries are copied in the order given, and the writer handles rows in that same
                // order. Order matters there because its error text and negative code carry over
                // from one row to the next.
                foreach (DailyEntry item in dailyDump.Entries)
                {


                    DataRow row = tbl.NewRow();

                    // Every property is stored as text or DBNull, and nothing is range-checked
                    // here. A bad number or date fails only when the procedure call for that row
                    // runs and the server converts the text.
                    row["FK_StationID"] = item.FK_StationID;
                    // This text is also what the writer passes to the day-existence check, so the
                    // culture's date format at this point decides which day that check looks up.
                    row["DateTimeMilady"] = item.DateTimeMilady;
                    row["DateTimeShamsi"] = item.DateTimeShamsi;
                    row["AirTemperatureMin"] = item.AirTemperatureMin;
                    row["AirTemperatureMax"] = item.AirTemperatureMax;
                    row["AirTemperatureAvg"] = item.AirTemperatureAvg;
                    row["HumidityMin"] = item.HumidityMin;
                    row["HumidityMax"] = item.HumidityMax;
                    row["RainSum"] = item.RainSum;
                    row["SunShine"] = item.SunShine;
                    row["Evaporation"] = item.Evaporation;
                    row["WSMax"] = item.WSMax;
                    row["WDMax"] = item.WDMax;
                    row["SurfaceTempMin"] = item.SurfaceTempMin;
                    row["SurfaceTempMax"] = item.SurfaceTempMax;
                    row["Humidity03"] = item.Humidity03;
                    row["Humidity09"] = item.Humidity09;
                    row["Humidity15"] = item.Humidity15;
                    row["Temperature03"] = item.Temperature03;
                    row["Temperature09"] = item.Temperature09;
                    row["Temperature15"] = item.Temperature15;
                    row["AirPressure03"] = item.AirPressure03;
                    row["AirPressure09"] = item.AirPressure09;
                    row["AirPressure15"] = item.AirPressure15;
                    row["QFF03"] = item.QFF03;
                    row["QFF09"] = item.QFF09;
                    row["QFF15"] = item.QFF15;
                    row["QFFAvg"] = item.QFFAvg;
                    row["HumidityAvg"] = item.HumidityAvg;
                    row["ISComplete"] = item.ISComplete;
                    row["AirPressureAvg"] = item.AirPressureAvg;
                    row["WetTemp03"] = item.WetTemp03;
                    row["WetTemp09"] = item.WetTemp09;
                    row["WetTemp15"] = item.WetTemp15;
                    row["DewPoint03"] = item.DewPoint03;
                    row["DewPoint09"] = item.DewPoint09;
                    row["DewPoint15"] = item.DewPoint15;
                    row["SoilTemp5"] = item.SoilTemp5;
                    row["SoilTemp10"] = item.SoilTemp10;
                    row["SoilTemp20"] = item.SoilTemp20;
                    row["SoilTemp50"] = item.SoilTemp50;
                    row["SoilTemp100"] = item.SoilTemp100;
                    row["SoilTemp30"] = item.SoilTemp30;
                    row["WetTempAvg"] = item.WetTempAvg;
                    row["DewPointAvg"] = item.DewPointAvg;
                    row["Radiation"] = item.Radiation;
                    row["WaperPressure"] = item.WaperPressure;
                    row["WDPrevailing"] = item.WDPrevailing;
                    row["WSPrevailing"] = item.WSPrevailing;
                    row["WaterTempMin"] = item.WaterTempMin;
                    row["WaterTempMax"] = item.WaterTempMax;
                    row["GustyWD"] = item.GustyWD;
                    row["GustyWS"] = item.GustyWS;
                    row["Rain03"] = item.Rain03;
                    row["Rain36"] = item.Rain36;
                    row["Rain69"] = item.Rain69;
                    row["Rain912"] = item.Rain912;
                    row["Rain1215"] = item.Rain1215;
                    row["Rain1518"] = item.Rain1518;
                    row["Rain1821"] = item.Rain1821;
                    row["Rain210"] = item.Rain210;
                    row["SoilTemp035"] = item.SoilTemp035;
                    row["SoilTemp0310"] = item.SoilTemp0310;
                    row["SoilTemp0320"] = item.SoilTemp0320;
                    row["SoilTemp0330"] = item.SoilTemp0330;
                    row["SoilTemp0350"] = item.SoilTemp0350;
                    row["SoilTemp03100"] = item.SoilTemp03100;
                    row["SoilTemp095"] = item.SoilTemp095;
                    row["SoilTemp0910"] = item.SoilTemp0910;
                    row["SoilTemp0920"] = item.SoilTemp0920;
                    row["SoilTemp0930"] = item.SoilTemp0930;
                    row["SoilTemp0950"] = item.SoilTemp0950;
                    row["SoilTemp09100"] = item.SoilTemp09100;
                    row["SoilTemp155"] = item.SoilTemp155;
                    row["SoilTemp1510"] = item.SoilTemp1510;
                    row["SoilTemp1520"] = item.SoilTemp1520;
                    row["SoilTemp1530"] = item.SoilTemp1530;
                    row["SoilTemp1550"] = item.SoilTemp1550;
                    row["SoilTemp15100"] = item.SoilTemp15100;
                    row["SoilHumidity095"] = item.SoilHumidity095;
                    row["SoilHumidity0910"] = item.SoilHumidity0910;
                    row["SoilHumidity0920"] = item.SoilHumidity0920;
                    row["SoilHumidity0930"] = item.SoilHumidity0930;
                    row["SoilHumidity0950"] = item.SoilHumidity0950;
                    row["SoilHumidity0970"] = item.SoilHumidity0970;
                    row["SoilHumidity09100"] = item.SoilHumidity09100;
                    row["Reflected"] = item.Reflected;
                    row["Diffused"] = item.Diffused;
                    row["PressureSynop00"] = item.PressureSynop00;
                    row["PressureSynop03"] = item.PressureSynop03;
                    row["PressureSynop06"] = item.PressureSynop06;
                    row["PressureSynop09"] = item.PressureSynop09;
                    row["PressureSynop12"] = item.PressureSynop12;
                    row["PressureSynop15"] = item.PressureSynop15;
                    row["PressureSynop18"] = item.PressureSynop18;
                    row["PressureSynop21"] = item.PressureSynop21;
                    row["Is_Sent"] = item.Is_Sent;

                    tbl.Rows.Add(row);
                }

                try
                {
                    // The row count is logged before writing starts, so a later error line can be
                    // matched to the size of the batch that produced it.
                    WriteLogS("start update_OR_Insert_tblDaily " + tbl.Rows.Count);
                    // False when a row failed (-1, -2), the connection failed (-3) or an exception
                    // escaped the per-row handling.
                    i = await update_OR_Insert_tblDaily(tbl, wmoCode);
                    return i >= 0;

                }
                catch (Exception e)
                {
                    // Reached only if an exception escapes update_OR_Insert_tblDaily. Its per-row
                    // handlers catch row errors, but its read of the ICSDB connection string comes
                    // before its own try and can throw out to here.
                    WriteLogS("start update_OR_Insert_tblDaily err" + e.Message);

                    return false;
                }
            }
            catch (Exception e)
            {

                // Reached when building the table throws, for example on a null dailyDump or
                // Entries. Nothing has been written to the database at that point.
                WriteLogS("DailyDump err:" + e.Message);

                return false;
            }
        }

        /// <summary>
        /// Copies four columns of the incoming table into a new table and sends it to
        /// Update_into_tbljoin, which makes one sensor update call per row. A null table, or one
        /// that lacks any of the four source columns, makes the copy throw and returns false.
        /// Otherwise false means the writer returned -1 or -3.
        /// </summary>
        public async Task<bool> ApplySensorsOnlineValue(string wmoCode, DataTable tbl)
        {

            Int64 i = 0;
            DataTable tblparameters = new DataTable();
            _databaseService = new DatabaseService();
            tblparameters.Columns.Clear();
            tblparameters.Columns.Add("SensorValue");
            tblparameters.Columns.Add("SensorAliasName");
            tblparameters.Columns.Add("FK_StationID");
            tblparameters.Columns.Add("LastUpdateDateTime");
            try
            {
                for (int a = 0; a < tbl.Rows.Count; a++)
                {
                    DataRow row1 = tblparameters.NewRow();
                    // The source column is LastValueUpdatedDateTime, but Update_into_tbljoin reads
                    // LastUpdateDateTime, so this rename must change in step with that method.
                    row1["LastUpdateDateTime"] = tbl.Rows[a]["LastValueUpdatedDateTime"];
                    row1["SensorAliasName"] = tbl.Rows[a]["SensorAliasName"];
                    row1["FK_StationID"] = tbl.Rows[a]["FK_StationID"];
                    row1["SensorValue"] = tbl.Rows[a]["SensorValue"];
                    tblparameters.Rows.Add(row1);
                }
            }
            catch (Exception e)
            {

                // A copy failure returns false without a log line, unlike the log-dump and daily
                // paths, so the log holds no trace of it.
                return false;
            }
            try
            {
                // A batch whose rows all lack a SensorValue writes nothing and returns 0, which
                // still counts as success here.
                i = await Update_into_tbljoin(tblparameters, wmoCode);
               
                return i >= 0;
            }

            catch (Exception e)
            {
                return false;

            }

        }

        /// <summary>
        /// Sends one usp_tblJoinSensorType_LoggerModule_Update_DCS call per row that has a sensor
        /// value. Returns the number of successful calls, -1 if any row failed, or -3 if the
        /// connection itself fails.
        /// </summary>
        private async Task<long> Update_into_tbljoin(DataTable tblparameters, string wmocode)
        {
            // strError holds only the last failure message. Its one use is to turn the final
            // result into -1 once any row has failed.
            string strError = "";
            long lngRet = 0;
            // The connection string is read before the try, so a configuration without ICSDB
            // throws out of this method instead of returning -3.
            string connStr = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var connection = new SqlConnection(connStr))
                {
                    // The connection is opened synchronously and shared by every command in the
                    // loop. The using block closes it after the last row, or when an exception
                    // escapes the loop.
                    connection.Open();
                    for (int i = 0; i < tblparameters.Rows.Count; i++)
                    {
                        try
                        {
                            // Rows whose SensorValue is DBNull or empty text are skipped without a
                            // call. They are neither counted nor treated as errors.
                            if (Convert.IsDBNull((tblparameters.Rows[i]["SensorValue"])) == false && tblparameters.Rows[i]["SensorValue"].ToString() != "")
                            {

                                {
                                    using (SqlCommand cmd = new SqlCommand())
                                    {
                                        cmd.Parameters.Clear();
                                        cmd.CommandType = CommandType.StoredProcedure;
                                        cmd.Connection = connection;
                                        cmd.CommandText = "usp_tblJoinSensorType_LoggerModule_Update_DCS";

                                        
                                        cmd.Parameters.AddWithValue("@WMOCode", wmocode);   
                                        // Both values are parsed from the text that
                                        // ApplySensorsOnlineValue stored. A DBNull or unparsable
                                        // date or value throws, so that row fails and the whole
                                        // call ends as -1.
                                        cmd.Parameters.AddWithValue("@LastValueUpdatedDateTime", Convert.ToDateTime(tblparameters.Rows[i]["LastUpdateDateTime"]));
                                        cmd.Parameters.AddWithValue("@SensorValue", Convert.ToDouble(tblparameters.Rows[i]["SensorValue"]));
                                        cmd.Parameters.AddWithValue("@SensorAliasName", tblparameters.Rows[i]["SensorAliasName"].ToString());


                                         
                                        await cmd.ExecuteNonQueryAsync();

                                        // The count rises only after the call returns without an
                                        // exception. The rows-affected result is ignored, so a
                                        // call that matches no database row still counts.
                                        lngRet++;
                                    }
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing row is dropped and the loop goes on with the next. The
                            // message in strError makes the call return -1.
                            strError = ex.Message;
                        }
                    }
                }

                // Worked example: with five rows, where one has no value and one throws, lngRet
                // ends at 3 but -1 is returned. Without the throwing row, 4 would be returned.
                return strError == "" ? lngRet : -1;
            }
            catch (Exception e)
            {
                // A failure to open the connection, or any other exception outside the per-row
                // catch, returns -3 without a log line.
                return -3;
            }
        }

        /// <summary>
        /// Sends one usp_tblStations_Update_Versions call per row. A null table writes nothing and
        /// returns 0. Per-row failures are dropped, and a connection failure returns 9999.
        /// </summary>
        private async Task<long> Update_into_tblStations_Versions(DataTable tblversions, string wmocode)
        {
            long lngRet = 0;
            string connStr = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var connection = new SqlConnection(connStr))
                {
                    connection.Open();
                    // The connection is opened before this null check, so a null table still
                    // returns 9999 when the database cannot be reached, not 0.
                    if (tblversions != null)
                    {
                        for (int i = 0; i < tblversions.Rows.Count; i++)
                        {
                            try
                            {
                                using (SqlCommand cmd = new SqlCommand())
                                {
                                    cmd.Parameters.Clear();
                                    cmd.CommandType = CommandType.StoredProcedure;
                                    cmd.Connection = connection;
                                    cmd.CommandText = "usp_tblStations_Update_Versions";


                                    cmd.Parameters.AddWithValue("@WMOCode", wmocode);
                                    // Cell values are passed as they are, so their types are those
                                    // of the caller's DCSVersionTable columns. DBNull cells reach
                                    // the procedure as SQL NULL.
                                    cmd.Parameters.AddWithValue("@AWSPlus", tblversions.Rows[i]["AWSPlus"]);
                                    cmd.Parameters.AddWithValue("@AWS_Main_Service", tblversions.Rows[i]["AWS_Main_Service"]);
                                    cmd.Parameters.AddWithValue("@AWS_Sender_WEBAPI", tblversions.Rows[i]["AWS_Sender_WEBAPI"]);
                                    // Only AWS_CalculatedParameters is sent as ToString() text, so
                                    // a DBNull there arrives as an empty string instead of NULL.
                                    cmd.Parameters.AddWithValue("@AWS_CalculatedParameters", tblversions.Rows[i]["AWS_CalculatedParameters"].ToString());
                                    cmd.Parameters.AddWithValue("@AWS_AlarmGeneratorService", tblversions.Rows[i]["AWS_AlarmGeneratorService"]);
                                    cmd.Parameters.AddWithValue("@AWS_AlarmInsertService", tblversions.Rows[i]["AWS_AlarmInsertService"]);
                                    cmd.Parameters.AddWithValue("@AWS_StandardReportService", tblversions.Rows[i]["AWS_StandardReportService"]);
                                    cmd.Parameters.AddWithValue("@AWS_WatchDogService", tblversions.Rows[i]["AWS_WatchDogService"]);
                                    cmd.Parameters.AddWithValue("@LogInterval", tblversions.Rows[i]["LogInterval"]);
                                    cmd.Parameters.AddWithValue("@ChannelNo", tblversions.Rows[i]["ChannelNo"]);

                                    await cmd.ExecuteNonQueryAsync();

                                    // A row counts only when its call returns. A row that throws,
                                    // including one whose table lacks any of these columns, is
                                    // dropped without a log line and without changing the count.
                                    lngRet++;
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }
                // ApplySendVersion compares this value only with fixed failure codes, so any
                // count, including 0 or one below the row count, lets it go on to the metadata
                // comparison.
                return lngRet;
            }
            catch (Exception e)
            {
                // Only a failure to open the connection, or another exception outside the row
                // loop, gives 9999. Per-row failures never reach this catch.
                return 9999;
            }
        }

        /// <summary>
        /// Writes each text-typed mean-value row through usp_tblMeanValue_Insert_For_Center_api.
        /// When that insert fails with a duplicate-key message, it writes the same values through
        /// usp_tblMeanValue_Update_Center_api instead. The result is the number of successful
        /// calls, or a negative code: -1 after a failure that is not a duplicate, -2 when an update
        /// step throws, -3 when anything outside the per-row handling throws.
        /// </summary>
        private async Task<long> insert_into_tblMeanValue(DataTable tblSamplings, string wmocode)
        {
            // strError outlives each row. A message set by one row is still read by the duplicate
            // check of every later row until the duplicate branch clears it.
            string strError = "";
            long lngRet = 0;
            string connStr = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                using (var connection = new SqlConnection(connStr))
                {
                    connection.Open();
                    for (int i = 0; i < tblSamplings.Rows.Count; i++)
                    {

                        try
                        {
                            // A row with a DBNull or empty SensorValue is not inserted or counted,
                            // but the second step below still runs for it.
                            if (Convert.IsDBNull((tblSamplings.Rows[i]["SensorValue"])) == false && tblSamplings.Rows[i]["SensorValue"].ToString() != "")
                            {

                                {
                                    using (SqlCommand cmd = new SqlCommand())
                                    {
                                        cmd.Parameters.Clear();
                                        cmd.CommandType = CommandType.StoredProcedure;
                                        cmd.Connection = connection;
                                        cmd.CommandText = "usp_tblMeanValue_Insert_For_Center_api";
                                        cmd.Parameters.AddWithValue("@WMOCode", wmocode); 
                                        // Both values are parsed back from text with the current
                                        // culture. A date or number that does not parse throws
                                        // here and lands in strError, and the row ends as -1
                                        // because that message has no duplicate-key text.
                                        cmd.Parameters.AddWithValue("@MeanValueDateTime", Convert.ToDateTime(tblSamplings.Rows[i]["MeanValueDateTime"]));
                                        cmd.Parameters.AddWithValue("@Value", Convert.ToDouble(tblSamplings.Rows[i]["SensorValue"]));
                                         
                                        if (Convert.IsDBNull(tblSamplings.Rows[i]["MinValue"]))
                                        {
                                            cmd.Parameters.AddWithValue("@MinValue", -99996);
                                        }
                                        else
                                        {
                                            cmd.Parameters.AddWithValue("@MinValue", Convert.ToDouble(tblSamplings.Rows[i]["MinValue"]));

                                        }
                                        if (Convert.IsDBNull(tblSamplings.Rows[i]["MaxValue"]))
                                        {
                                            cmd.Parameters.AddWithValue("@MaxValue", -99996);

                                        }
                                        else
                                        {
                                            cmd.Parameters.AddWithValue("@MaxValue", Convert.ToDouble(tblSamplings.Rows[i]["MaxValue"]));

                                        }                                        
                                        

                                        // QualityControlLevel and QualityDescription go out as the
                                        // stored text, or as SQL NULL when the cell is DBNull.
                                        cmd.Parameters.AddWithValue("@QualityControlLevel", tblSamplings.Rows[i]["QualityControlLevel"]);
                                        cmd.Parameters.AddWithValue("@SensorAliasName", tblSamplings.Rows[i]["SensorAliasName"].ToString());
                                        cmd.Parameters.AddWithValue("@QualityDescription", tblSamplings.Rows[i]["QualityDescription"]);

                                        await cmd.ExecuteNonQueryAsync();

                                        // Counts only while no row has failed; a negative mark stays.
                                        if (lngRet >= 0) lngRet++;
                                    }
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            // The insert failure is stored but not logged. The step that follows
                            // decides whether it becomes an update or a -1.
                            strError = ex.Message;
                        }
                        try
                        {
                            // This is a substring match on the exception text, which SQL Server
                            // puts in its messages for primary key and unique index violations. A
                            // message worded any other way takes the -1 branch.
                            if (strError.Contains("duplicate key"))
                            {
                                // Only this branch clears strError. After any other error the text
                                // stays set, so every later row in the same call that needs no
                                // update sets lngRet back to -1 in the else branch below; a
                                // successful update leaves an earlier -1 or -2 as it is.
                                strError = "";
                                using (SqlCommand cmd = new SqlCommand())
                                {
                                    cmd.Parameters.Clear();
                                    cmd.Connection = connection;
                                    cmd.CommandType = CommandType.StoredProcedure;
                                    cmd.Parameters.AddWithValue("@WMOCode", wmocode); 
                                    // The update gets the same values as the insert. With
                                    // CommandType.StoredProcedure the parameters bind by name, so
                                    // the different order here has no effect.
                                    cmd.Parameters.AddWithValue("@MeanValueDateTime", Convert.ToDateTime(tblSamplings.Rows[i]["MeanValueDateTime"]));
                                    cmd.Parameters.AddWithValue("@Value", Convert.ToDouble(tblSamplings.Rows[i]["SensorValue"]));
                                    cmd.Parameters.AddWithValue("@QualityControlLevel", tblSamplings.Rows[i]["QualityControlLevel"]);
                                    cmd.Parameters.AddWithValue("@SensorAliasName", tblSamplings.Rows[i]["SensorAliasName"].ToString());
                                    cmd.Parameters.AddWithValue("@QualityDescription", tblSamplings.Rows[i]["QualityDescription"]);
                                    if (Convert.IsDBNull(tblSamplings.Rows[i]["MinValue"]))
                                    {
                                        cmd.Parameters.AddWithValue("@MinValue", -99996);
                                    }
                                    else
                                    {
                                        cmd.Parameters.AddWithValue("@MinValue", Convert.ToDouble(tblSamplings.Rows[i]["MinValue"]));

                                    }
                                    if (Convert.IsDBNull(tblSamplings.Rows[i]["MaxValue"]))
                                    {
                                        cmd.Parameters.AddWithValue("@MaxValue", -99996);

                                    }
                                    else
                                    {
                                        cmd.Parameters.AddWithValue("@MaxValue", Convert.ToDouble(tblSamplings.Rows[i]["MaxValue"]));

                                    }

                                    // CommandText is read only when the command executes, so
                                    // setting it after the parameters changes nothing.
                                    cmd.CommandText = "usp_tblMeanValue_Update_Center_api";
                                    
                                    await cmd.ExecuteNonQueryAsync();

                                    // A successful update counts like an insert, so a row that hit
                                    // a duplicate key adds exactly one to the result.
                                    if (lngRet >= 0) lngRet++;
                                }
                            }
                            else
                            {
                                if (strError != "")
                                {
                                    // This branch covers a row that was skipped, a row whose
                                    // insert succeeded, or a row whose insert failed for another
                                    // reason. A set strError, from this row or an earlier one,
                                    // turns the result into -1.
                                    lngRet = -1;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteLogS("usp_tblMeanValue_Update_Center_api" + ex.Message);
                            // A failing update is logged and sets -2, overwriting any count or
                            // earlier -1. A later failure that is not a duplicate can turn it back
                            // into -1, so the final code reflects the last kind of failure seen.
                            lngRet = -2;

                        }
                    }
                }

                // Worked example: the first row inserts (1), the second hits a duplicate key and
                // is updated (2), and the third has no SensorValue with strError empty. The result
                // is 2, and ApplyLogDump returns true. If the second row's update had thrown, the
                // result would be -2 and would stay -2 through the third row.
                return lngRet;
            }
            catch (Exception e)
            {
                // Reached when the connection cannot be opened or something outside the per-row
                // handlers throws. It is logged and reported as -3.
                WriteLogS("insert_into_tblMeanValue "+ e.Message) ;
                return -3;
            }
        }

        /// <summary>
        /// For each daily row, asks the database whether that station already has the day. It then
        /// runs usp_tblDaily_Insert_All when the day is new or usp_tblDaily_Update_All when it
        /// exists. Return codes follow insert_into_tblMeanValue: a count, -1, -2, or -3 when the
        /// connection fails.
        /// </summary>
        private async Task<long> update_OR_Insert_tblDaily(DataTable tblDaily, string wmocode)
        {
            string strError = "";
            long lngRet = 0;
            string connStr = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            try
            {
                // flag is declared outside the loop. If the existence check throws or finds no row,
                // flag is reset and the row falls back to insert.
                Boolean flag = false;
                using (var connection = new SqlConnection(connStr))
                {
                    // One connection serves every insert and update. The day-existence check at
                    // the top of each row goes through DatabaseService, which is not given this
                    // connection.
                    connection.Open();
                    // Each row runs in two steps. The first decides whether the day exists and
                    // inserts it when it does not. The second updates an existing day, or turns a
                    // stored error into -1. The same flag drives both steps, so a row gets an
                    // insert or an update, never both.
                    for (int i = 0; i < tblDaily.Rows.Count; i++)
                    {
                        try
                        {
                            try
                            {
                                // A new DatabaseService is created for every row, and the day is
                                // passed as the ToString() of the stored DateTimeMilady text. That
                                // text's format is what the check receives.
                                _databaseService = new DatabaseService();
                                DataTable 
                                
                                dt=  await _databaseService.tblDaily_IsDayExist(wmocode, tblDaily.Rows[i]["DateTimeMilady"].ToString());
                                // The check must return a row with a dailycount column. An empty
                                // result throws here, and the row is then handled as a new day.
                                if (int.Parse(dt.Rows[0]["dailycount"].ToString()) > 0)
                                {
                                    flag = true;
                                }
                                else { flag = false; }
                            }
                            catch (Exception e)
                            {
                                flag = false;

                            }
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                // flag is false both when the day was not found and when the check
                                // threw, so a failed check leads to an insert attempt rather than
                                // an update.
                                if (flag == false)
                                {


                                    cmd.Parameters.Clear();
                                    cmd.CommandType = CommandType.StoredProcedure;
                                    cmd.Connection = connection;
                                    cmd.CommandText = "usp_tblDaily_Insert_All";

                                    cmd.Parameters.AddWithValue("@WMOCode", wmocode);
                                    // All daily values go out as the stored text, with DBNull
                                    // cells sent as SQL NULL. Any conversion to numbers or dates
                                    // happens on the server when the call runs.
                                    cmd.Parameters.AddWithValue("@FK_StationID", tblDaily.Rows[i]["FK_StationID"]);
                                    cmd.Parameters.AddWithValue("@DateTimeMilady", tblDaily.Rows[i]["DateTimeMilady"]);
                                    cmd.Parameters.AddWithValue("@DateTimeShamsi", tblDaily.Rows[i]["DateTimeShamsi"]);
                                    cmd.Parameters.AddWithValue("@AirTemperatureMin", tblDaily.Rows[i]["AirTemperatureMin"]);
                                    cmd.Parameters.AddWithValue("@AirTemperatureMax", tblDaily.Rows[i]["AirTemperatureMax"]);
                                    cmd.Parameters.AddWithValue("@AirTemperatureAvg", tblDaily.Rows[i]["AirTemperatureAvg"]);
                                    cmd.Parameters.AddWithValue("@HumidityMin", tblDaily.Rows[i]["HumidityMin"]);
                                    cmd.Parameters.AddWithValue("@HumidityMax", tblDaily.Rows[i]["HumidityMax"]);
                                    cmd.Parameters.AddWithValue("@RainSum", tblDaily.Rows[i]["RainSum"]);
                                    cmd.Parameters.AddWithValue("@SunShine", tblDaily.Rows[i]["SunShine"]);
                                    cmd.Parameters.AddWithValue("@Evaporation", tblDaily.Rows[i]["Evaporation"]);
                                    cmd.Parameters.AddWithValue("@WSMax", tblDaily.Rows[i]["WSMax"]);
                                    cmd.Parameters.AddWithValue("@WDMax", tblDaily.Rows[i]["WDMax"]);
                                    cmd.Parameters.AddWithValue("@SurfaceTempMin", tblDaily.Rows[i]["SurfaceTempMin"]);
                                    cmd.Parameters.AddWithValue("@SurfaceTempMax", tblDaily.Rows[i]["SurfaceTempMax"]);
                                    cmd.Parameters.AddWithValue("@Humidity03", tblDaily.Rows[i]["Humidity03"]);
                                    cmd.Parameters.AddWithValue("@Humidity09", tblDaily.Rows[i]["Humidity09"]);
                                    cmd.Parameters.AddWithValue("@Humidity15", tblDaily.Rows[i]["Humidity15"]);
                                    cmd.Parameters.AddWithValue("@Temperature03", tblDaily.Rows[i]["Temperature03"]);
                                    cmd.Parameters.AddWithValue("@Temperature09", tblDaily.Rows[i]["Temperature09"]);
                                    cmd.Parameters.AddWithValue("@Temperature15", tblDaily.Rows[i]["Temperature15"]);
                                    cmd.Parameters.AddWithValue("@AirPressure03", tblDaily.Rows[i]["AirPressure03"]);
                                    cmd.Parameters.AddWithValue("@AirPressure09", tblDaily.Rows[i]["AirPressure09"]);
                                    cmd.Parameters.AddWithValue("@AirPressure15", tblDaily.Rows[i]["AirPressure15"]);
                                    cmd.Parameters.AddWithValue("@QFF03", tblDaily.Rows[i]["QFF03"]);
                                    cmd.Parameters.AddWithValue("@QFF09", tblDaily.Rows[i]["QFF09"]);
                                    cmd.Parameters.AddWithValue("@QFF15", tblDaily.Rows[i]["QFF15"]);
                                    cmd.Parameters.AddWithValue("@QFFAvg", tblDaily.Rows[i]["QFFAvg"]);
                                    cmd.Parameters.AddWithValue("@HumidityAvg", tblDaily.Rows[i]["HumidityAvg"]);
                                    cmd.Parameters.AddWithValue("@ISComplete", tblDaily.Rows[i]["ISComplete"]);
                                    cmd.Parameters.AddWithValue("@AirPressureAvg", tblDaily.Rows[i]["AirPressureAvg"]);
                                    cmd.Parameters.AddWithValue("@WetTemp03", tblDaily.Rows[i]["WetTemp03"]);
                                    cmd.Parameters.AddWithValue("@WetTemp09", tblDaily.Rows[i]["WetTemp09"]);
                                    cmd.Parameters.AddWithValue("@WetTemp15", tblDaily.Rows[i]["WetTemp15"]);
                                    cmd.Parameters.AddWithValue("@DewPoint03", tblDaily.Rows[i]["DewPoint03"]);
                                    cmd.Parameters.AddWithValue("@DewPoint09", tblDaily.Rows[i]["DewPoint09"]);
                                    cmd.Parameters.AddWithValue("@DewPoint15", tblDaily.Rows[i]["DewPoint15"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp5", tblDaily.Rows[i]["SoilTemp5"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp10", tblDaily.Rows[i]["SoilTemp10"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp20", tblDaily.Rows[i]["SoilTemp20"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp50", tblDaily.Rows[i]["SoilTemp50"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp100", tblDaily.Rows[i]["SoilTemp100"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp30", tblDaily.Rows[i]["SoilTemp30"]);
                                    cmd.Parameters.AddWithValue("@WetTempAvg", tblDaily.Rows[i]["WetTempAvg"]);
                                    cmd.Parameters.AddWithValue("@DewPointAvg", tblDaily.Rows[i]["DewPointAvg"]);
                                    cmd.Parameters.AddWithValue("@Radiation", tblDaily.Rows[i]["Radiation"]);
                                    cmd.Parameters.AddWithValue("@WaperPressure", tblDaily.Rows[i]["WaperPressure"]);
                                    cmd.Parameters.AddWithValue("@WDPrevailing", tblDaily.Rows[i]["WDPrevailing"]);
                                    cmd.Parameters.AddWithValue("@WSPrevailing", tblDaily.Rows[i]["WSPrevailing"]);
                                    cmd.Parameters.AddWithValue("@WaterTempMin", tblDaily.Rows[i]["WaterTempMin"]);
                                    cmd.Parameters.AddWithValue("@WaterTempMax", tblDaily.Rows[i]["WaterTempMax"]);
                                    cmd.Parameters.AddWithValue("@GustyWD", tblDaily.Rows[i]["GustyWD"]);
                                    cmd.Parameters.AddWithValue("@GustyWS", tblDaily.Rows[i]["GustyWS"]);
                                    cmd.Parameters.AddWithValue("@Rain03", tblDaily.Rows[i]["Rain03"]);
                                    cmd.Parameters.AddWithValue("@Rain36", tblDaily.Rows[i]["Rain36"]);
                                    cmd.Parameters.AddWithValue("@Rain69", tblDaily.Rows[i]["Rain69"]);
                                    cmd.Parameters.AddWithValue("@Rain912", tblDaily.Rows[i]["Rain912"]);
                                    cmd.Parameters.AddWithValue("@Rain1215", tblDaily.Rows[i]["Rain1215"]);
                                    cmd.Parameters.AddWithValue("@Rain1518", tblDaily.Rows[i]["Rain1518"]);
                                    cmd.Parameters.AddWithValue("@Rain1821", tblDaily.Rows[i]["Rain1821"]);
                                    cmd.Parameters.AddWithValue("@Rain210", tblDaily.Rows[i]["Rain210"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp035", tblDaily.Rows[i]["SoilTemp035"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp0310", tblDaily.Rows[i]["SoilTemp0310"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp0320", tblDaily.Rows[i]["SoilTemp0320"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp0330", tblDaily.Rows[i]["SoilTemp0330"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp0350", tblDaily.Rows[i]["SoilTemp0350"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp03100", tblDaily.Rows[i]["SoilTemp03100"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp095", tblDaily.Rows[i]["SoilTemp095"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp0910", tblDaily.Rows[i]["SoilTemp0910"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp0920", tblDaily.Rows[i]["SoilTemp0920"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp0930", tblDaily.Rows[i]["SoilTemp0930"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp0950", tblDaily.Rows[i]["SoilTemp0950"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp09100", tblDaily.Rows[i]["SoilTemp09100"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp155", tblDaily.Rows[i]["SoilTemp155"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp1510", tblDaily.Rows[i]["SoilTemp1510"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp1520", tblDaily.Rows[i]["SoilTemp1520"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp1530", tblDaily.Rows[i]["SoilTemp1530"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp1550", tblDaily.Rows[i]["SoilTemp1550"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp15100", tblDaily.Rows[i]["SoilTemp15100"]);
                                    cmd.Parameters.AddWithValue("@SoilHumidity095", tblDaily.Rows[i]["SoilHumidity095"]);
                                    cmd.Parameters.AddWithValue("@SoilHumidity0910", tblDaily.Rows[i]["SoilHumidity0910"]);
                                    cmd.Parameters.AddWithValue("@SoilHumidity0920", tblDaily.Rows[i]["SoilHumidity0920"]);
                                    cmd.Parameters.AddWithValue("@SoilHumidity0930", tblDaily.Rows[i]["SoilHumidity0930"]);
                                    cmd.Parameters.AddWithValue("@SoilHumidity0950", tblDaily.Rows[i]["SoilHumidity0950"]);
                                    cmd.Parameters.AddWithValue("@SoilHumidity0970", tblDaily.Rows[i]["SoilHumidity0970"]);
                                    cmd.Parameters.AddWithValue("@SoilHumidity09100", tblDaily.Rows[i]["SoilHumidity09100"]);
                                    cmd.Parameters.AddWithValue("@Reflected", tblDaily.Rows[i]["Reflected"]);
                                    cmd.Parameters.AddWithValue("@Diffused", tblDaily.Rows[i]["Diffused"]);
                                    cmd.Parameters.AddWithValue("@PressureSynop00", tblDaily.Rows[i]["PressureSynop00"]);
                                    cmd.Parameters.AddWithValue("@PressureSynop03", tblDaily.Rows[i]["PressureSynop03"]);
                                    cmd.Parameters.AddWithValue("@PressureSynop06", tblDaily.Rows[i]["PressureSynop06"]);
                                    cmd.Parameters.AddWithValue("@PressureSynop09", tblDaily.Rows[i]["PressureSynop09"]);
                                    cmd.Parameters.AddWithValue("@PressureSynop12", tblDaily.Rows[i]["PressureSynop12"]);
                                    cmd.Parameters.AddWithValue("@PressureSynop15", tblDaily.Rows[i]["PressureSynop15"]);
                                    cmd.Parameters.AddWithValue("@PressureSynop18", tblDaily.Rows[i]["PressureSynop18"]);
                                    cmd.Parameters.AddWithValue("@PressureSynop21", tblDaily.Rows[i]["PressureSynop21"]);
                                    cmd.Parameters.AddWithValue("@Is_Sent", tblDaily.Rows[i]["Is_Sent"]);


                                    await cmd.ExecuteNonQueryAsync();

                                    // Counting stops once lngRet is negative. After a failure the
                                    // remaining inserts still run, but they no longer add to the
                                    // result.
                                    if (lngRet >= 0) lngRet++;
                                }
                            }


                        }
                        catch (Exception ex)
                        {

                            // This catch also gets failures from building parameters, such as a
                            // column absent from tblDaily. All of them are logged under the insert
                            // label, even when no insert was sent.
                            strError = ex.Message;
                            WriteLogS("usp_tblDaily_Insert_All err" + ex.Message) ;

                        }
                        try
                        {
                            // flag is true only when the check found the day, so an existing day
                            // always goes to usp_tblDaily_Update_All and never to the insert
                            // above.
                            if (flag)
                            {
                                // Cleared so an earlier failure's text is not carried on; an
                                // earlier -1 or -2 in lngRet stays after a successful update.
                                strError = "";
                                using (SqlCommand cmd = new SqlCommand())
                                {
                                    cmd.Parameters.Clear();
                                    cmd.Connection = connection;
                                    cmd.CommandType = CommandType.StoredProcedure;
                                    cmd.CommandText = "usp_tblDaily_Update_All";
                                    cmd.Parameters.AddWithValue("@WMOCode", wmocode);
                                    cmd.Parameters.AddWithValue("@FK_StationID", tblDaily.Rows[i]["FK_StationID"]);
                                    cmd.Parameters.AddWithValue("@DateTimeMilady", tblDaily.Rows[i]["DateTimeMilady"]);
                                    cmd.Parameters.AddWithValue("@DateTimeShamsi", tblDaily.Rows[i]["DateTimeShamsi"]);
                                    cmd.Parameters.AddWithValue("@AirTemperatureMin", tblDaily.Rows[i]["AirTemperatureMin"]);
                                    cmd.Parameters.AddWithValue("@AirTemperatureMax", tblDaily.Rows[i]["AirTemperatureMax"]);
                                    cmd.Parameters.AddWithValue("@AirTemperatureAvg", tblDaily.Rows[i]["AirTemperatureAvg"]);
                                    cmd.Parameters.AddWithValue("@HumidityMin", tblDaily.Rows[i]["HumidityMin"]);
                                    cmd.Parameters.AddWithValue("@HumidityMax", tblDaily.Rows[i]["HumidityMax"]);
                                    cmd.Parameters.AddWithValue("@RainSum", tblDaily.Rows[i]["RainSum"]);
                                    cmd.Parameters.AddWithValue("@SunShine", tblDaily.Rows[i]["SunShine"]);
                                    cmd.Parameters.AddWithValue("@Evaporation", tblDaily.Rows[i]["Evaporation"]);
                                    cmd.Parameters.AddWithValue("@WSMax", tblDaily.Rows[i]["WSMax"]);
                                    cmd.Parameters.AddWithValue("@WDMax", tblDaily.Rows[i]["WDMax"]);
                                    cmd.Parameters.AddWithValue("@SurfaceTempMin", tblDaily.Rows[i]["SurfaceTempMin"]);
                                    cmd.Parameters.AddWithValue("@SurfaceTempMax", tblDaily.Rows[i]["SurfaceTempMax"]);
                                    cmd.Parameters.AddWithValue("@Humidity03", tblDaily.Rows[i]["Humidity03"]);
                                    cmd.Parameters.AddWithValue("@Humidity09", tblDaily.Rows[i]["Humidity09"]);
                                    cmd.Parameters.AddWithValue("@Humidity15", tblDaily.Rows[i]["Humidity15"]);
                                    cmd.Parameters.AddWithValue("@Temperature03", tblDaily.Rows[i]["Temperature03"]);
                                    cmd.Parameters.AddWithValue("@Temperature09", tblDaily.Rows[i]["Temperature09"]);
                                    cmd.Parameters.AddWithValue("@Temperature15", tblDaily.Rows[i]["Temperature15"]);
                                    cmd.Parameters.AddWithValue("@AirPressure03", tblDaily.Rows[i]["AirPressure03"]);
                                    cmd.Parameters.AddWithValue("@AirPressure09", tblDaily.Rows[i]["AirPressure09"]);
                                    cmd.Parameters.AddWithValue("@AirPressure15", tblDaily.Rows[i]["AirPressure15"]);
                                    cmd.Parameters.AddWithValue("@QFF03", tblDaily.Rows[i]["QFF03"]);
                                    cmd.Parameters.AddWithValue("@QFF09", tblDaily.Rows[i]["QFF09"]);
                                    cmd.Parameters.AddWithValue("@QFF15", tblDaily.Rows[i]["QFF15"]);
                                    cmd.Parameters.AddWithValue("@QFFAvg", tblDaily.Rows[i]["QFFAvg"]);
                                    cmd.Parameters.AddWithValue("@HumidityAvg", tblDaily.Rows[i]["HumidityAvg"]);
                                    cmd.Parameters.AddWithValue("@ISComplete", tblDaily.Rows[i]["ISComplete"]);
                                    cmd.Parameters.AddWithValue("@AirPressureAvg", tblDaily.Rows[i]["AirPressureAvg"]);
                                    cmd.Parameters.AddWithValue("@WetTemp03", tblDaily.Rows[i]["WetTemp03"]);
                                    cmd.Parameters.AddWithValue("@WetTemp09", tblDaily.Rows[i]["WetTemp09"]);
                                    cmd.Parameters.AddWithValue("@WetTemp15", tblDaily.Rows[i]["WetTemp15"]);
                                    cmd.Parameters.AddWithValue("@DewPoint03", tblDaily.Rows[i]["DewPoint03"]);
                                    cmd.Parameters.AddWithValue("@DewPoint09", tblDaily.Rows[i]["DewPoint09"]);
                                    cmd.Parameters.AddWithValue("@DewPoint15", tblDaily.Rows[i]["DewPoint15"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp5", tblDaily.Rows[i]["SoilTemp5"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp10", tblDaily.Rows[i]["SoilTemp10"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp20", tblDaily.Rows[i]["SoilTemp20"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp50", tblDaily.Rows[i]["SoilTemp50"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp100", tblDaily.Rows[i]["SoilTemp100"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp30", tblDaily.Rows[i]["SoilTemp30"]);
                                    cmd.Parameters.AddWithValue("@WetTempAvg", tblDaily.Rows[i]["WetTempAvg"]);
                                    cmd.Parameters.AddWithValue("@DewPointAvg", tblDaily.Rows[i]["DewPointAvg"]);
                                    cmd.Parameters.AddWithValue("@Radiation", tblDaily.Rows[i]["Radiation"]);
                                    cmd.Parameters.AddWithValue("@WaperPressure", tblDaily.Rows[i]["WaperPressure"]);
                                    cmd.Parameters.AddWithValue("@WDPrevailing", tblDaily.Rows[i]["WDPrevailing"]);
                                    cmd.Parameters.AddWithValue("@WSPrevailing", tblDaily.Rows[i]["WSPrevailing"]);
                                    cmd.Parameters.AddWithValue("@WaterTempMin", tblDaily.Rows[i]["WaterTempMin"]);
                                    cmd.Parameters.AddWithValue("@WaterTempMax", tblDaily.Rows[i]["WaterTempMax"]);
                                    cmd.Parameters.AddWithValue("@GustyWD", tblDaily.Rows[i]["GustyWD"]);
                                    cmd.Parameters.AddWithValue("@GustyWS", tblDaily.Rows[i]["GustyWS"]);
                                    cmd.Parameters.AddWithValue("@Rain03", tblDaily.Rows[i]["Rain03"]);
                                    cmd.Parameters.AddWithValue("@Rain36", tblDaily.Rows[i]["Rain36"]);
                                    cmd.Parameters.AddWithValue("@Rain69", tblDaily.Rows[i]["Rain69"]);
                                    cmd.Parameters.AddWithValue("@Rain912", tblDaily.Rows[i]["Rain912"]);
                                    cmd.Parameters.AddWithValue("@Rain1215", tblDaily.Rows[i]["Rain1215"]);
                                    cmd.Parameters.AddWithValue("@Rain1518", tblDaily.Rows[i]["Rain1518"]);
                                    cmd.Parameters.AddWithValue("@Rain1821", tblDaily.Rows[i]["Rain1821"]);
                                    cmd.Parameters.AddWithValue("@Rain210", tblDaily.Rows[i]["Rain210"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp035", tblDaily.Rows[i]["SoilTemp035"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp0310", tblDaily.Rows[i]["SoilTemp0310"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp0320", tblDaily.Rows[i]["SoilTemp0320"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp0330", tblDaily.Rows[i]["SoilTemp0330"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp0350", tblDaily.Rows[i]["SoilTemp0350"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp03100", tblDaily.Rows[i]["SoilTemp03100"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp095", tblDaily.Rows[i]["SoilTemp095"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp0910", tblDaily.Rows[i]["SoilTemp0910"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp0920", tblDaily.Rows[i]["SoilTemp0920"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp0930", tblDaily.Rows[i]["SoilTemp0930"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp0950", tblDaily.Rows[i]["SoilTemp0950"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp09100", tblDaily.Rows[i]["SoilTemp09100"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp155", tblDaily.Rows[i]["SoilTemp155"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp1510", tblDaily.Rows[i]["SoilTemp1510"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp1520", tblDaily.Rows[i]["SoilTemp1520"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp1530", tblDaily.Rows[i]["SoilTemp1530"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp1550", tblDaily.Rows[i]["SoilTemp1550"]);
                                    cmd.Parameters.AddWithValue("@SoilTemp15100", tblDaily.Rows[i]["SoilTemp15100"]);
                                    cmd.Parameters.AddWithValue("@SoilHumidity095", tblDaily.Rows[i]["SoilHumidity095"]);
                                    cmd.Parameters.AddWithValue("@SoilHumidity0910", tblDaily.Rows[i]["SoilHumidity0910"]);
                                    cmd.Parameters.AddWithValue("@SoilHumidity0920", tblDaily.Rows[i]["SoilHumidity0920"]);
                                    cmd.Parameters.AddWithValue("@SoilHumidity0930", tblDaily.Rows[i]["SoilHumidity0930"]);
                                    cmd.Parameters.AddWithValue("@SoilHumidity0950", tblDaily.Rows[i]["SoilHumidity0950"]);
                                    cmd.Parameters.AddWithValue("@SoilHumidity0970", tblDaily.Rows[i]["SoilHumidity0970"]);
                                    cmd.Parameters.AddWithValue("@SoilHumidity09100", tblDaily.Rows[i]["SoilHumidity09100"]);
                                    cmd.Parameters.AddWithValue("@Reflected", tblDaily.Rows[i]["Reflected"]);
                                    cmd.Parameters.AddWithValue("@Diffused", tblDaily.Rows[i]["Diffused"]);
                                    cmd.Parameters.AddWithValue("@PressureSynop00", tblDaily.Rows[i]["PressureSynop00"]);
                                    cmd.Parameters.AddWithValue("@PressureSynop03", tblDaily.Rows[i]["PressureSynop03"]);
                                    cmd.Parameters.AddWithValue("@PressureSynop06", tblDaily.Rows[i]["PressureSynop06"]);
                                    cmd.Parameters.AddWithValue("@PressureSynop09", tblDaily.Rows[i]["PressureSynop09"]);
                                    cmd.Parameters.AddWithValue("@PressureSynop12", tblDaily.Rows[i]["PressureSynop12"]);
                                    cmd.Parameters.AddWithValue("@PressureSynop15", tblDaily.Rows[i]["PressureSynop15"]);
                                    cmd.Parameters.AddWithValue("@PressureSynop18", tblDaily.Rows[i]["PressureSynop18"]);
                                    cmd.Parameters.AddWithValue("@PressureSynop21", tblDaily.Rows[i]["PressureSynop21"]);
                                    cmd.Parameters.AddWithValue("@Is_Sent", tblDaily.Rows[i]["Is_Sent"]);


                                    await cmd.ExecuteNonQueryAsync();

                                    // As on the insert path, a successful update adds one only
                                    // while no failure has made lngRet negative.
                                    if (lngRet >= 0) lngRet++;
                                }
                            }
                            else
                            {
                                // strError is not cleared on the insert path. Once one insert has
                                // failed, every later new-day row in the same call sets -1 again,
                                // even when its own insert succeeded.
                                if (strError != "")
                                {
                                    lngRet = -1;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteLogS("usp_tblDaily_Update_All err" + ex.Message) ;
                            // An update failure is logged and sets -2, overwriting any count. A
                            // later insert failure, or leftover error text on a later new-day row,
                            // replaces it with -1.
                            lngRet = -2;
                        }
                    }

                }

                // Worked example: with two days, the first new and inserted (1) and the second
                // already present and updated (2), the result is 2 and ApplyDailyDump returns
                // true. If the first insert had thrown, the result would be -1 after the first row
                // and would stay -1 after the second row's update.
                return lngRet;
            }
            catch (Exception e)
            {
                // Logged and returned as -3 when the connection cannot be opened or an error
                // escapes both per-row handlers.
                WriteLogS("update_OR_Insert_tblDaily err " + e.Message);
                return -3;
            }
        }
        /// <summary>
        /// Stores the station's version rows first. It then compares nine metadata timestamps, sent
        /// by the station in DCSMetaDaraTable, with the ones GetLastMetaDataForUpdating returns for
        /// the station, and returns a one-row tblnatije with one cell per timestamp. It returns
        /// null when the version writer reports 999 or 9999, when either table has no first row or
        /// lacks one of the nine columns, when a timestamp does not parse, or when _VersionMetadata
        /// is null.
        /// </summary>
        public async Task<DataTable> ApplySendVersion(string wmocode, VersionMetadata _VersionMetadata)
        {
            Int64 k = 0;

            try
            {

                // The version write comes before any comparison and is not undone when the
                // comparison later fails and returns null.
                k = await Update_into_tblStations_Versions(_VersionMetadata.DCSVersionTable, wmocode);

                // Update_into_tblStations_Versions returns a row count, or 9999 when the connection
                // fails.
                if (k != 999 && k != 9999)
                {
                    // Only the first row of each input is read. Each cell is looked up by the same
                    // column name in dtLast, in DCSMetaDaraTable and here, so the nine names must
                    // match in all three tables.
                    DataTable tblnatije = new DataTable();
                    tblnatije.Columns.Clear();
                    tblnatije.Columns.Add("provinceseq");
                    tblnatije.Columns.Add("regionseq");
                    tblnatije.Columns.Add("stationseq");
                    tblnatije.Columns.Add("parametrseq");
                    tblnatije.Columns.Add("standardMSGTimeseq");
                    tblnatije.Columns.Add("MonthlySensorMinMaxseq");
                    tblnatije.Columns.Add("userseq");
                    tblnatije.Columns.Add("roleseq");
                    tblnatije.Columns.Add("procedureseq");

                    DataRow dr = tblnatije.NewRow();
                    try
                    {
                        _databaseService = new DatabaseService();
                        // dtLast must have at least one row. An empty result makes Rows[0] throw,
                        // and the catch below returns null.
                        DataTable dtLast = await _databaseService.GetLastMetaDataForUpdating(wmocode);
                        // Each of the nine blocks applies one rule with three outcomes. If either
                        // side is empty text (DBNull reads as empty), the cell gets the fixed
                        // timestamp literal. If the station's time is the same as or later than
                        // the server's, the cell is null. Otherwise the cell gets the server's
                        // later time.
                        if (dtLast.Rows[0]["provinceseq"].ToString() == "" || _VersionMetadata.DCSMetaDaraTable.Rows[0]["provinceseq"].ToString()=="")
                        {
                            // The same literal appears in all nine blocks, so changing it means
                            // changing every block.
                            dr["provinceseq"] = "2000/01/01 00:00:00";
                        }
                        else if (DateTime.Parse(_VersionMetadata.DCSMetaDaraTable.Rows[0]["provinceseq"].ToString()) >= DateTime.Parse(dtLast.Rows[0]["provinceseq"].ToString()))
                        {
                            // Assigning null stores DBNull in the text column, and the log line
                            // then shows nothing after the label. Because the test is
                            // greater-or-equal, a station time equal to the server time lands
                            // here.
                            dr["provinceseq"] = null;
                        }
                        else
                        {
                            // The server value is stored in a text column, so the caller receives
                            // dtLast's value converted to text.
                            dr["provinceseq"] = dtLast.Rows[0]["provinceseq"];

                        }
                        // Each decision is logged as soon as it is made, so the log shows the
                        // cells decided before a later block throws.
                        WriteLogS("provinceseq " + dr["provinceseq"]);

                        if (dtLast.Rows[0]["regionseq"].ToString() == "" || _VersionMetadata.DCSMetaDaraTable.Rows[0]["regionseq"].ToString() == "")
                        {
                            dr["regionseq"] = "2000/01/01 00:00:00";
                        }
                        else if (DateTime.Parse(_VersionMetadata.DCSMetaDaraTable.Rows[0]["regionseq"].ToString()) >= DateTime.Parse(dtLast.Rows[0]["regionseq"].ToString()))
                        {
                            dr["regionseq"] = null;
                        }
                        else
                        {
                            dr["regionseq"] = dtLast.Rows[0]["regionseq"];

                        }
                        WriteLogS("regionseq " + dr["regionseq"]);
                        // Both sides go through DateTime.Parse with the current culture. A value
                        // that cannot be parsed ends the whole method with null, not only this
                        // cell.
                        if (dtLast.Rows[0]["stationseq"].ToString() == "" || _VersionMetadata.DCSMetaDaraTable.Rows[0]["stationseq"].ToString() == "")
                        {
                            dr["stationseq"] = "2000/01/01 00:00:00";
                        }
                        else if (DateTime.Parse(_VersionMetadata.DCSMetaDaraTable.Rows[0]["stationseq"].ToString()) >= DateTime.Parse(dtLast.Rows[0]["stationseq"].ToString()))
                        {
                            dr["stationseq"] = null;
                        }
                        else
                        {
                            dr["stationseq"] = dtLast.Rows[0]["stationseq"];

                        }
                        WriteLogS("stationseq " + dr["stationseq"]);

                        if (dtLast.Rows[0]["parametrseq"].ToString() == "" || _VersionMetadata.DCSMetaDaraTable.Rows[0]["parametrseq"].ToString() == "")
                        {
                            dr["parametrseq"] = "2000/01/01 00:00:00";
                        }
                        else if (DateTime.Parse(_VersionMetadata.DCSMetaDaraTable.Rows[0]["parametrseq"].ToString()) >= DateTime.Parse(dtLast.Rows[0]["parametrseq"].ToString()))
                        {
                            dr["parametrseq"] = null;
                        }
                        else
                        {
                            dr["parametrseq"] = dtLast.Rows[0]["parametrseq"];

                        }

                        WriteLogS("parametrseq " + dr["parametrseq"]);
                        // Worked example: if the station's time is one second earlier than the
                        // server's, the else branch copies the server time; if both are the same
                        // second, the cell is null.
                        if (dtLast.Rows[0]["standardMSGTimeseq"].ToString() == "" || _VersionMetadata.DCSMetaDaraTable.Rows[0]["standardMSGTimeseq"].ToString() == "")
                        {
                            dr["standardMSGTimeseq"] = "2000/01/01 00:00:00";
                        }
                        else if (DateTime.Parse(_VersionMetadata.DCSMetaDaraTable.Rows[0]["standardMSGTimeseq"].ToString()) >= DateTime.Parse(dtLast.Rows[0]["standardMSGTimeseq"].ToString()))
                        {
                            dr["standardMSGTimeseq"] = null;
                        }
                        else
                        {
                            dr["standardMSGTimeseq"] = dtLast.Rows[0]["standardMSGTimeseq"];

                        }
                        WriteLogS("standardMSGTimeseq " + dr["standardMSGTimeseq"]);



                        if (dtLast.Rows[0]["MonthlySensorMinMaxseq"].ToString() == "" || _VersionMetadata.DCSMetaDaraTable.Rows[0]["MonthlySensorMinMaxseq"].ToString() == "")
                        {
                            dr["MonthlySensorMinMaxseq"] = "2000/01/01 00:00:00";
                        }
                        else if (DateTime.Parse(_VersionMetadata.DCSMetaDaraTable.Rows[0]["MonthlySensorMinMaxseq"].ToString()) >= DateTime.Parse(dtLast.Rows[0]["MonthlySensorMinMaxseq"].ToString()))
                        {
                            dr["MonthlySensorMinMaxseq"] = null;
                        }
                        else
                        {
                            dr["MonthlySensorMinMaxseq"] = dtLast.Rows[0]["MonthlySensorMinMaxseq"];

                        }
                        WriteLogS("MonthlySensorMinMaxseq " + dr["MonthlySensorMinMaxseq"]);


                        if (dtLast.Rows[0]["userseq"].ToString() == "" || _VersionMetadata.DCSMetaDaraTable.Rows[0]["userseq"].ToString() == "")
                        {
                            dr["userseq"] = "2000/01/01 00:00:00";
                        }
                        else if (DateTime.Parse(_VersionMetadata.DCSMetaDaraTable.Rows[0]["userseq"].ToString()) >= DateTime.Parse(dtLast.Rows[0]["userseq"].ToString()))
                        {
                            dr["userseq"] = null;
                        }
                        else
                        {
                            dr["userseq"] = dtLast.Rows[0]["userseq"];

                        }

                        WriteLogS("userseq " + dr["userseq"]);

                        if (dtLast.Rows[0]["roleseq"].ToString() == "" || _VersionMetadata.DCSMetaDaraTable.Rows[0]["roleseq"].ToString() == "")
                        {
                            dr["roleseq"] = "2000/01/01 00:00:00";
                        }
                        else if (DateTime.Parse(_VersionMetadata.DCSMetaDaraTable.Rows[0]["roleseq"].ToString()) >= DateTime.Parse(dtLast.Rows[0]["roleseq"].ToString()))
                        {
                            dr["roleseq"] = null;
                        }
                        else
                        {
                            dr["roleseq"] = dtLast.Rows[0]["roleseq"];

                        }
                        WriteLogS("roleseq " + dr["roleseq"]);
                        if (dtLast.Rows[0]["procedureseq"].ToString() == "" || _VersionMetadata.DCSMetaDaraTable.Rows[0]["procedureseq"].ToString() == "")
                        {
                            dr["procedureseq"] = "2000/01/01 00:00:00";
                        }
                        else if (DateTime.Parse(_VersionMetadata.DCSMetaDaraTable.Rows[0]["procedureseq"].ToString()) >= DateTime.Parse(dtLast.Rows[0]["procedureseq"].ToString()))
                        {
                            dr["procedureseq"] = null;
                        }
                        else
                        {
                            dr["procedureseq"] = dtLast.Rows[0]["procedureseq"];

                        }
                        WriteLogS("procedureseq " + dr["procedureseq"]);


                        // The row is added only after all nine cells are set. Any exception before
                        // this point returns null, so the caller never gets a partly filled row.
                        tblnatije.Rows.Add(dr);

                        return tblnatije;
                    }
                    catch (Exception ex)
                    {
                        // Reached on parse errors, absent rows or columns, or a null
                        // DCSMetaDaraTable. The version rows written above stay in the database.
                        WriteLogS("ApplySendVersion "+ ex.Message);


                        return null;
                    }

                }
                else
                {
                    // Returned when the version writer reports one of the two failure codes. The
                    // metadata comparison is not attempted.
                    return null;
                }
            }
            catch (Exception e)
            {
                // Catches failures from the version write call itself, for example a null
                // _VersionMetadata, or a configuration without ICSDB, which that writer reads
                // before its own try.
                WriteLogS("ApplySendVersion2 " + e.Message);


                return null;
            }
        }

        /// <summary>
        /// Synchronous, unlike the other entry points. It always returns a table, possibly empty,
        /// listing each report ID with OK or ERROR. Null is returned only if insert_into_tblReports
        /// itself throws, which its own handling rules out.
        /// </summary>
        public DataTable ApplySendStandardMSG(string wmoCode, DataTable tbl)
        {
            try
            {
                return insert_into_tblReports(tbl, wmoCode);
            }
            catch (Exception ex)
            {
                // insert_into_tblReports reads the ICSDB connection string before its try, so a
                // configuration without that entry throws out to this catch and the method returns
                // null.
                WriteLogS("ApplySendStandardMSG " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Inserts each report row through usp_tblReports_InsertCenter on one connection,
        /// synchronously, and adds one result row per input row in input order: OK when the call
        /// returns, ERROR when something in that row throws. A failure outside the row loop returns
        /// the results gathered so far, which is an empty table if the loop never started.
        /// </summary>
        private DataTable insert_into_tblReports(DataTable tblreports, string wmocode)
        {
            string connStr = ConfigurationManager.ConnectionStrings["ICSDB"].ToString();
            // Both result columns hold text. ReportID gets the ReportID cell's ToString(), so a
            // DBNull ID shows up as an empty string.
            DataTable tblReportResult = new DataTable();
            tblReportResult.Columns.Clear();
            tblReportResult.Columns.Add("ReportID");
            tblReportResult.Columns.Add("Result");

            try
            {
                using (var connection = new SqlConnection(connStr))
                {
                    connection.Open();
                    // A null tblreports throws here inside the using block, and the outer catch
                    // turns that into an empty result table.
                    for (int k = 0; k < tblreports.Rows.Count; k++)
                    {

                        try
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {

                                cmd.Parameters.Clear();
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.Connection = connection;
                                cmd.CommandText = "usp_tblReports_InsertCenter";

                                // These eight log lines run before any parameter is built, so a
                                // row without one of these columns throws on its log line and is
                                // reported as ERROR without a database call. If ReportID itself is
                                // absent, the catch's own read of it throws, and the outer catch
                                // ends the whole loop.
                                WriteLogS(tblreports.Rows[k]["ReportID"].ToString());
                                WriteLogS(tblreports.Rows[k]["ReportTypeName"].ToString());
                                WriteLogS(tblreports.Rows[k]["ReportContent"].ToString());
                                WriteLogS(tblreports.Rows[k]["ReportDateTime"].ToString());
                                WriteLogS(tblreports.Rows[k]["SendingToSwitch"].ToString());
                                WriteLogS(tblreports.Rows[k]["UserName"].ToString());
                                WriteLogS(tblreports.Rows[k]["Auto"].ToString());
                                WriteLogS(tblreports.Rows[k]["ErrorContent"].ToString());
                                 // The MSGNO log line has its own empty catch, so a table without
                                 // MSGNO gets past this point. The read of MSGNO when the
                                 // parameters are built has no such guard, so such a row ends as
                                 // ERROR.
                                 try
                                {
                                    WriteLogS("MSGNO" + tblreports.Rows[k]["MSGNO"].ToString());

                                }
                                catch (Exception e)
                                {

                                }
                                
                                // Every value, including ReportDateTime and Auto, is sent as its
                                // ToString() text, so DBNull cells arrive as empty strings rather
                                // than NULL.
                                cmd.Parameters.AddWithValue("@WMOCode", wmocode.ToString());
                                cmd.Parameters.AddWithValue("@ReportID", tblreports.Rows[k]["ReportID"].ToString());
                                cmd.Parameters.AddWithValue("@ReportTypeName", tblreports.Rows[k]["ReportTypeName"].ToString());
                                cmd.Parameters.AddWithValue("@ReportContent", tblreports.Rows[k]["ReportContent"].ToString());
                                cmd.Parameters.AddWithValue("@ReportDateTime", tblreports.Rows[k]["ReportDateTime"].ToString());
                                cmd.Parameters.AddWithValue("@SendingToSwitch", tblreports.Rows[k]["SendingToSwitch"].ToString());
                                cmd.Parameters.AddWithValue("@SentToSwitch", tblreports.Rows[k]["SentToSwitch"].ToString());
                                cmd.Parameters.AddWithValue("@UserName", tblreports.Rows[k]["UserName"].ToString());
                                cmd.Parameters.AddWithValue("@Auto", tblreports.Rows[k]["Auto"].ToString());
                                cmd.Parameters.AddWithValue("@ErrorContent", tblreports.Rows[k]["ErrorContent"].ToString());
                                // An empty MSGNO, which includes DBNull, is sent as the integer 0;
                                // any other value is sent as text.
                                if (tblreports.Rows[k]["MSGNO"].ToString() == "")
                                {
                                    cmd.Parameters.AddWithValue("@MSGNO", 0);

                                }
                                else
                                {
                                    cmd.Parameters.AddWithValue("@MSGNO", tblreports.Rows[k]["MSGNO"].ToString());

                                }
                                // The call is synchronous, unlike the other writers, and its
                                // rows-affected result is ignored, so OK only means the call
                                // returned without an exception.
                                cmd.ExecuteNonQuery();
                                // After each successful call the thread waits 500 ms in delay, so
                                // a batch of 20 reports that all succeed takes at least 10
                                // seconds. Failed rows skip the wait.
                                delay(500);
                                WriteLogS("usp_tblReports_InsertCenter"+ tblreports.Rows[k]["ReportID"].ToString());
                               
                                DataRow dr = tblReportResult.NewRow();
                                dr["ReportID"] = tblreports.Rows[k]["ReportID"].ToString();
                                dr["Result"] = "OK";

                                tblReportResult.Rows.Add(dr);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Both branches add the same ERROR row and differ only in their log
                            // text, so the result table cannot show whether a report failed on a
                            // duplicate key or for another reason.
                            if (ex.Message.Contains("duplicate key"))
                            {

                                WriteLogS("usp_tblReports_InsertCenter duplicate err" + tblreports.Rows[k]["ReportID"].ToString() + ex.Message);
                                DataRow dr = tblReportResult.NewRow();
                                dr["ReportID"] = tblreports.Rows[k]["ReportID"].ToString();
                                dr["Result"] = "ERROR";

                                tblReportResult.Rows.Add(dr);
                            }
                            else
                            {
                                WriteLogS("usp_tblReports_InsertCenter err" + tblreports.Rows[k]["ReportID"].ToString() + ex.Message);
                                DataRow dr = tblReportResult.NewRow();
                                dr["ReportID"] = tblreports.Rows[k]["ReportID"].ToString();
                                dr["Result"] = "ERROR";

                                tblReportResult.Rows.Add(dr);
                            }
                            
                            
                         }
                    }
                }
                // Results are listed in the log only after the loop completes. A failure that
                // jumps to the outer catch skips this listing.
                for (int k = 0; k < tblReportResult.Rows.Count; k++)
                {
                    WriteLogS("tblReportResult" + tblReportResult.Rows[k]["ReportID"].ToString());

                }

                return tblReportResult;
                
            }
            catch (Exception e)
            {
                WriteLogS("insert_into_tblReports "+ e.Message);
                // The partial table is returned like a normal result, so when the loop stops early
                // the caller gets fewer result rows than it sent.
                return tblReportResult;
            }
        }

        /// <summary>
        /// Busy-waits for ms milliseconds. DateTime ticks are 100 ns, so 10^4 ticks
        /// (TimeSpan.TicksPerMillisecond) make one millisecond: 500 ms waits until 5,000,000 ticks
        /// have passed.
        /// </summary>
        public  void delay(Int64  ms)
        {   Int64  start = DateTime.Now.Ticks;
            // DateTime.Now is read on each pass, so a change to the system clock during the wait
            // can shorten or lengthen it. A zero or negative ms returns at once.
            while ((DateTime.Now.Ticks - start) < ms * TimeSpan.TicksPerMillisecond)
            {
                // DoEvents processes any pending Windows Forms messages for the calling thread on
                // each pass, and the loop never sleeps, so the thread stays busy for the whole
                // wait.
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Each Get method below creates a fresh DatabaseService, awaits the matching query and
        /// returns its table unchanged. Any exception is logged with the method's name and turned
        /// into null, so callers must treat null as a possible result.
        /// </summary>
        public async Task<DataTable> GetProvinceChanges(string wmocode)
        {
            try
            {
                _databaseService = new DatabaseService();
                return await _databaseService.GetProvinceChanges(wmocode);
            }
            catch (Exception e)
            {
                WriteLogS("GetProvinceChanges " + e.Message);


                return null;
            }

        }
        /// <summary>
        /// Follows the same pattern. Only the DatabaseService call and the log label change, and
        /// the label is what tells failures of these methods apart in the log.
        /// </summary>
        public async Task<DataTable> GetRegionChanges(string wmocode)
        {
            try
            {
                _databaseService = new DatabaseService();
                return await _databaseService.GetRegionChanges(wmocode);
            }
            catch (Exception e)
            {
                WriteLogS("GetRegionChanges " + e.Message);


                return null;
            }
        }

        public async Task<DataTable> GetStationChanges(string wmocode)
        {
            try
            {
                _databaseService = new DatabaseService();
                return await _databaseService.GetStationChanges(wmocode);
            }
            catch (Exception e)
            {
                WriteLogS("GetStationChanges " + e.Message);


                return null;
            }
        }

        public async Task<DataTable> GetParameterChanges(string wmocode)
        {
            try
            {
                _databaseService = new DatabaseService();
                return await _databaseService.GetParameterChanges(wmocode);
            }
            catch (Exception e)
            {
                WriteLogS("GetParameterChanges " + e.Message);

                return null;
            }
        }

        public async Task<DataTable> GetstandardMSGTimeChanges(string wmocode)
        {
            try
            {
                _databaseService = new DatabaseService();
                return await _databaseService.GetstandardMSGTimeChanges(wmocode);
            }
            catch (Exception e)
            {
                WriteLogS("GetstandardMSGTimeChanges " + e.Message);



                return null;
            }
        }
        public async Task<DataTable> GetMonthlySensorMinMaxChanges(string wmocode)
        {
            try
            {
                _databaseService = new DatabaseService();
                return await _databaseService.GetMonthlySensorMinMaxChanges(wmocode);
            }
            catch (Exception e)
            {
                WriteLogS("GetMonthlySensorMinMaxChanges " + e.Message);

                return null;
            }
        }

        public async Task<DataTable> GetUserChanges(string wmocode)
        {
            try
            {
                _databaseService = new DatabaseService();
                return await _databaseService.GetUserChanges(wmocode);
            }
            catch (Exception e)
            {
                WriteLogS("GetUserChanges " + e.Message);

                return null;
            }
        }
        /// <summary>
        /// GetRoleChanges and GetProcedureChanges take no wmocode, so the queries behind them
        /// receive no station code.
        /// </summary>
        public async Task<DataTable> GetRoleChanges()
        {
            try
            {
                _databaseService = new DatabaseService();
                return await _databaseService.GetRoleChanges();
            }
            catch (Exception e)
            {
                WriteLogS("GetRoleChanges " + e.Message);

                return null;
            }
        }
        public async Task<DataTable> GetProcedureChanges()
        {
            try
            {
                _databaseService = new DatabaseService();
                return await _databaseService.GetProcedureChanges();
            }
            catch (Exception e)
            {
                WriteLogS("GetProcedureChanges " + e.Message);

                return null;
            }
        }



        #endregion
        /// <summary>
        /// Appends one line to a file per calendar day, creating the folder when it does not exist.
        /// Any exception, such as a failed folder creation or a file held open elsewhere, is
        /// swallowed, so logging never interrupts the caller, and the return value is always an
        /// empty string.
        /// </summary>
        public string WriteLogS(string log)
        {
            try
            {
                // The folder is fixed in code rather than read from configuration, so writing the
                // log elsewhere requires changing this line.
                String path1 = "c:\\test\\";
                if (!Directory.Exists(path1))
                {
                    Directory.CreateDirectory(path1);
                }

                // Report contents are logged in full by insert_into_tblReports, so this file grows
                // with every report batch.
                lock (DatabaseService._logLock)
                {
                    // Appending happens inside the lock on DatabaseService._logLock, so code in
                    // this process that locks the same object cannot write at the same moment.
                    // DateTime.Now is read twice, for the file name and for the line prefix, so a
                    // line written as the day changes can land in one day's file with the other
                    // day's stamp. The prefix keeps only hours and minutes, so all lines within
                    // one minute share the same stamp.
                    File.AppendAllText(Path.Combine(path1, "WebApiDCS" + DateTime.Now.ToString("yyyyMMdd") + ".txt"), DateTime.Now.ToString("yyyy/MM/dd-HH:mm: ") + log + "\r\n");
                }



            }
            catch (Exception e)
            {
            }
            return "";
        }
    }
}
