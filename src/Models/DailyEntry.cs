/*
 * Holds one daily station record as a plain property bag with no logic: a DateTime, a text date,
 * an Int64 key, 92 string values and two flags. Nothing parses, validates or converts, so each
 * value is kept exactly as set, and any consistency between related properties rests on the code
 * that fills the object. Unset strings stay null, the key stays 0 and both flags stay false.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using WebApiDCS;
using WebApiDCS.Models;

namespace WebApiDCS.Models
{
    /// <summary>
    /// There is no constructor and every member is a public get/set auto-property, so any holder of
    /// an instance can overwrite any value at any time.
    /// </summary>
    public class DailyEntry
    {
        /// <summary>
        /// Independent of DateTimeShamsi: one is a DateTime, the other free text, and neither
        /// setter touches the other, so a mismatched pair is stored without complaint.
        /// </summary>
        public DateTime DateTimeMilady { get; set; }
        public string DateTimeShamsi { get; set; }
        /// <summary>
        /// Defaults to 0 when unset, and no value is rejected here.
        /// </summary>
        public Int64 FK_StationID { get; set; }
        /// <summary>
        /// Values are strings rather than numbers, so null, an empty string and non-numeric text
        /// are all kept as given; numeric ranges and units are left to the code that reads them.
        /// </summary>
        public string AirTemperatureMax { get; set; }
        public string AirTemperatureMin { get; set; }
        public string AirTemperatureAvg { get; set; }
        public string HumidityMin { get; set; }
        public string HumidityMax { get; set; }
        public string RainSum { get; set; }
        public string SunShine { get; set; }
        public string Evaporation { get; set; }
        public string WSMax { get; set; }
        public string WDMax { get; set; }
        public string SurfaceTempMin { get; set; }
        public string SurfaceTempMax { get; set; }
        public string Humidity03 { get; set; }
        public string Humidity09 { get; set; }
        public string Humidity15 { get; set; }
        public string Temperature03 { get; set; }
        public string Temperature09 { get; set; }
        public string Temperature15 { get; set; }

        public string AirPressure03 { get; set; }
        public string AirPressure09 { get; set; }
        public string AirPressure15 { get; set; }
        public string QFF03 { get; set; }
        public string QFF09 { get; set; }
        public string QFF15 { get; set; }
        /// <summary>
        /// QFFAvg and the other Avg properties are stored, not derived, so they can disagree with
        /// the matching 03, 09 and 15 values.
        /// </summary>
        public string QFFAvg { get; set; }
        public string HumidityAvg { get; set; }
        public string AirPressureAvg { get; set; }
        public string WetTemp03 { get; set; }
        public string DewPoint03 { get; set; }
        public string WetTemp09 { get; set; }
        public string WetTemp15 { get; set; }
        public string DewPoint09 { get; set; }
        public string DewPoint15 { get; set; }
        public string SoilTemp5 { get; set; }
        public string SoilTemp10 { get; set; }
        public string SoilTemp20 { get; set; }
        public string SoilTemp50 { get; set; }
        public string SoilTemp100 { get; set; }
        public string SoilTemp30 { get; set; }
        public string WetTempAvg { get; set; }
        public string DewPointAvg { get; set; }
        public string Radiation { get; set; }
        public string WaperPressure { get; set; }
        public string WDPrevailing { get; set; }
        public string WSPrevailing { get; set; }
        public string WaterTempMin { get; set; }
        public string WaterTempMax { get; set; }
        public string GustyWD { get; set; }
        public string GustyWS { get; set; }
        public string Rain03 { get; set; }
        public string Rain36 { get; set; }
        public string Rain69 { get; set; }
        public string Rain912 { get; set; }
        public string Rain1215 { get; set; }
        public string Rain1518 { get; set; }
        public string Rain1821 { get; set; }
        public string Rain210 { get; set; }
        public string SoilTemp035 { get; set; }
        public string SoilTemp0310 { get; set; }
        public string SoilTemp0320 { get; set; }
        public string SoilTemp0330 { get; set; }
        public string SoilTemp0350 { get; set; }
        public string SoilTemp03100 { get; set; }
        public string SoilTemp095 { get; set; }
        public string SoilTemp0910 { get; set; }
        public string SoilTemp0920 { get; set; }
        public string SoilTemp0930 { get; set; }
        public string SoilTemp0950 { get; set; }
        public string SoilTemp09100 { get; set; }
        public string SoilTemp155 { get; set; }
        public string SoilTemp1510 { get; set; }
        public string SoilTemp1520 { get; set; }
        public string SoilTemp1530 { get; set; }
        public string SoilTemp1550 { get; set; }
        public string SoilTemp15100 { get; set; }
        public string SoilHumidity095 { get; set; }
        public string SoilHumidity0910 { get; set; }
        public string SoilHumidity0920 { get; set; }
        public string SoilHumidity0930 { get; set; }
        public string SoilHumidity0950 { get; set; }
        public string SoilHumidity0970 { get; set; }
        public string SoilHumidity09100 { get; set; }
        public string Reflected { get; set; }
        public string Diffused { get; set; }
        public string PressureSynop00 { get; set; }
        public string PressureSynop03 { get; set; }
        public string PressureSynop06 { get; set; }
        public string PressureSynop09 { get; set; }
        public string PressureSynop12 { get; set; }
        public string PressureSynop15 { get; set; }
        public string PressureSynop18 { get; set; }
        public string PressureSynop21 { get; set; }
        /// <summary>
        /// Both flags default to false and nothing here sets them, so marking a record complete or
        /// sent is up to the caller.
        /// </summary>
        public bool ISComplete { get; set; }
        public bool Is_Sent { get; set; }
    }
}
