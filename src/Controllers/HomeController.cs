/*
 * Exposes the HTTP endpoints of a weather station data service. Read endpoints create a new
 * DatabaseService for each request, await one query and return the result serialized with
 * Newtonsoft.Json under a text/plain content type. Upload endpoints hand station data to the
 * injected ICollectorService and map a false or null outcome to a bare 500 response. The
 * change-feed endpoints return the serialized result as a plain string. GetLastcalculated lists a
 * station's latest sensors, picks a min/max, average or sum query for each from its alias name,
 * and flattens the results into one table. WriteLogS appends trace lines to a daily file and takes
 * the static lock that DatabaseService exposes.
 */
namespace WebApiDCS.Controllers
{
    /// <summary>
    /// Actions fall into three groups: DatabaseService-backed reads, ICollectorService-backed
    /// uploads, and ICollectorService-backed change feeds.
    /// </summary>
    public class HomeController : System.Web.Http.ApiController
    {
        /// <summary>
        /// Set once by the constructor from dependency injection. Every upload and change-feed
        /// action uses it, and no DatabaseService-backed action does.
        /// </summary>
        private readonly WebApiDCS.Services.ICollectorService _collectorService;
        /// <summary>
        /// The constructor never sets this field, so it is null until an action assigns it. Each
        /// DatabaseService-backed action first overwrites it with a new instance and then uses only
        /// that instance.
        /// </summary>
        public WebApiDCS.Services.DatabaseService _databaseService;

        /// <summary>
        /// Only the collector service is injected. Database access is built inside each action
        /// instead.
        /// </summary>
        public HomeController(WebApiDCS.Services.ICollectorService collectorService)
        {
            this._collectorService = collectorService;
        }

        [System.Web.Http.HttpGet]
        public async System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> GetLastSensorsValue(string wmoCode)
        {
            // A new service instance for this call, replacing whatever the field held before.
            _databaseService = new WebApiDCS.Services.DatabaseService();
            var results = await _databaseService.GetLastSensors(wmoCode);
            System.Net.Http.HttpResponseMessage result = new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.OK);
            // GetLastSensors returns a table (GetLastcalculated reads its Rows), so Newtonsoft
            // writes it as a JSON array with one object per row.
            result.Content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(results), System.Text.Encoding.UTF8);
            // Replacing the header drops the charset parameter that StringContent added. The body
            // is JSON even though it is labelled text/plain, so clients must parse it themselves.
            result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");
            return result;
        }

        [System.Web.Http.HttpGet]
        public async System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> GetLastSensorsValueZamarin(string wmoCode)
        {
            _databaseService = new WebApiDCS.Services.DatabaseService();
            // The current month comes from the server's local clock as a two-digit string. For
            // example, month 3 is sent as "03".
            var results = await _databaseService.GetLastSensors_zamarin(wmoCode, System.DateTime.Now.Month.ToString("00"));
            System.Net.Http.HttpResponseMessage result = new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.OK);
            result.Content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(results), System.Text.Encoding.UTF8);
            result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");
            return result;
        }

        [System.Web.Http.HttpGet]
        public async System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> GetLastcalculated(string wmoCode)
        {
            _databaseService = new WebApiDCS.Services.DatabaseService();
            // Each returned row supplies one SensorAliasName. Every row produces exactly one
            // output row below, whatever its query returns.
            var sensors = await _databaseService.GetLastSensors(wmoCode);
            // Columns added by name alone are string-typed, so any numeric value assigned later is
            // stored as text. The column order here is the property order in the JSON objects.
            var tblAll = new System.Data.DataTable();
            tblAll.Columns.Clear();
            tblAll.Columns.Add("Minval");
            tblAll.Columns.Add("SensorAliasName");
            tblAll.Columns.Add("Maxval");
            tblAll.Columns.Add("Avgval");
            tblAll.Columns.Add("Sumval");
            // An empty sensor table gives an empty output table, and the response is still 200
            // with an empty JSON array.
            for (int i = 0; i < sensors.Rows.Count; i++)
            {
                System.Data.DataTable results;
                // The alias is tested against substrings in this order, and the first match wins.
                // string.Contains is ordinal and case-sensitive, so "temp" does not match "Temp".
                // Only "Wind Speed" and "Wind Direction" reach the average query, only "Rain" and
                // "Sun" reach the sum query, and everything else, including the final else, uses
                // min/max. Because "Temp" is tested earlier, an alias such as "Wind Speed Temp"
                // goes to min/max rather than average.
                if (sensors.Rows[i]["SensorAliasName"].ToString().Contains("Soil Temperature"))
                {
                    try
                    {
                        results = await _databaseService.GetLastCalculatedMinMax(wmoCode, sensors.Rows[i]["SensorAliasName"].ToString());
                    }
                    catch (System.Exception)
                    {
                        // A failing query is swallowed. With results null, every later read of
                        // results throws and is caught, so this sensor's row ends up holding only
                        // its alias name.
                        results = null;
                    }
                }
                else if (sensors.Rows[i]["SensorAliasName"].ToString().Contains("Temp"))
                {
                    try
                    {
                        results = await _databaseService.GetLastCalculatedMinMax(wmoCode, sensors.Rows[i]["SensorAliasName"].ToString());
                    }
                    catch (System.Exception)
                    {
                        results = null;
                    }
                }
                else if (sensors.Rows[i]["SensorAliasName"].ToString().Contains("Soil Moisture"))
                {
                    try
                    {
                        results = await _databaseService.GetLastCalculatedMinMax(wmoCode, sensors.Rows[i]["SensorAliasName"].ToString());
                    }
                    catch (System.Exception)
                    {
                        results = null;
                    }
                }
                else if (sensors.Rows[i]["SensorAliasName"].ToString().Contains("Humidity"))
                {
                    try
                    {
                        results = await _databaseService.GetLastCalculatedMinMax(wmoCode, sensors.Rows[i]["SensorAliasName"].ToString());
                    }
                    catch (System.Exception)
                    {
                        results = null;
                    }
                }
                else if (sensors.Rows[i]["SensorAliasName"].ToString().Contains("Battery"))
                {
                    try
                    {
                        results = await _databaseService.GetLastCalculatedMinMax(wmoCode, sensors.Rows[i]["SensorAliasName"].ToString());
                    }
                    catch (System.Exception)
                    {
                        results = null;
                    }
                }
                else if (sensors.Rows[i]["SensorAliasName"].ToString().Contains("Wind Speed"))
                {
                    try
                    {
                        // "Wind Speed 10m" lands here and is averaged, so its row is expected to
                        // fill Avgval rather than Minval and Maxval.
                        results = await _databaseService.GetLastCalculatedAVG(wmoCode, sensors.Rows[i]["SensorAliasName"].ToString());
                    }
                    catch (System.Exception)
                    {
                        results = null;
                    }
                }
                else if (sensors.Rows[i]["SensorAliasName"].ToString().Contains("Wind Direction"))
                {
                    try
                    {
                        results = await _databaseService.GetLastCalculatedAVG(wmoCode, sensors.Rows[i]["SensorAliasName"].ToString());
                    }
                    catch (System.Exception)
                    {
                        results = null;
                    }
                }
                else if (sensors.Rows[i]["SensorAliasName"].ToString().Contains("Air Pressure"))
                {
                    try
                    {
                        results = await _databaseService.GetLastCalculatedMinMax(wmoCode, sensors.Rows[i]["SensorAliasName"].ToString());
                    }
                    catch (System.Exception)
                    {
                        results = null;
                    }
                }
                else if (sensors.Rows[i]["SensorAliasName"].ToString().Contains("Radiation") || sensors.Rows[i]["SensorAliasName"].ToString().Contains("Net"))
                {
                    try
                    {
                        results = await _databaseService.GetLastCalculatedMinMax(wmoCode, sensors.Rows[i]["SensorAliasName"].ToString());
                    }
                    catch (System.Exception)
                    {
                        results = null;
                    }
                }
                else if (sensors.Rows[i]["SensorAliasName"].ToString().Contains("Evaporation"))
                {
                    try
                    {
                        results = await _databaseService.GetLastCalculatedMinMax(wmoCode, sensors.Rows[i]["SensorAliasName"].ToString());
                    }
                    catch (System.Exception)
                    {
                        results = null;
                    }
                }
                else if (sensors.Rows[i]["SensorAliasName"].ToString().Contains("Rain"))
                {
                    try
                    {
                        // "Rain 1h" is summed here. "Sunshine" would skip this branch because it
                        // lacks "Rain", then match "Sun" below and be summed as well.
                        results = await _databaseService.GetLastCalculatedSum(wmoCode, sensors.Rows[i]["SensorAliasName"].ToString());
                    }
                    catch (System.Exception)
                    {
                        results = null;
                    }
                }
                else if (sensors.Rows[i]["SensorAliasName"].ToString().Contains("Sun"))
                {
                    try
                    {
                        results = await _databaseService.GetLastCalculatedSum(wmoCode, sensors.Rows[i]["SensorAliasName"].ToString());
                    }
                    catch (System.Exception)
                    {
                        results = null;
                    }
                }
                else
                {
                    try
                    {
                        // Aliases matching none of the listed substrings fall back to the min/max
                        // query.
                        results = await _databaseService.GetLastCalculatedMinMax(wmoCode, sensors.Rows[i]["SensorAliasName"].ToString());
                    }
                    catch (System.Exception)
                    {
                        results = null;
                    }
                }
                // A new row is created for every sensor, whether or not its query succeeded.
                var d1 = tblAll.NewRow();
                try
                {
                    if (results.Rows[0]["minval"] != null)
                    {
                        d1["Minval"] = results.Rows[0]["minval"];
                    }
                }
                catch (System.Exception) { }
                try
                {
                    if (results.Rows[0]["maxval"] != null)
                    {
                        d1["Maxval"] = results.Rows[0]["maxval"];
                    }
                }
                catch (System.Exception) { }
                try
                {
                    // The alias is assigned before results is touched, so it is set even when the
                    // query failed and results is null.
                    d1["SensorAliasName"] = sensors.Rows[i]["SensorAliasName"].ToString();
                    if (results.Rows[0]["avgval"] != null)
                    {
                        d1["Avgval"] = results.Rows[0]["avgval"];
                    }
                }
                catch (System.Exception) { }
                try
                {
                    if (results.Rows[0]["sumval"] != null)
                    {
                        d1["Sumval"] = results.Rows[0]["sumval"];
                    }
                }
                catch (System.Exception) { }
                // The row is always added, so the output has as many rows as sensors and in the
                // same order.
                tblAll.Rows.Add(d1);
            }
            System.Net.Http.HttpResponseMessage result = new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.OK);
            // The output is serialized as an array of objects shaped like
            // {"Minval":"3.2","SensorAliasName":"Air
            // Temp","Maxval":"18.1","Avgval":null,"Sumval":null}. Values appear as strings because
            // the columns are string-typed.
            result.Content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(tblAll), System.Text.Encoding.UTF8);
            result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");
            return result;
        }

        [System.Web.Http.HttpGet]
        public async System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> GetStations(string ProvinceCode)
        {
            _databaseService = new WebApiDCS.Services.DatabaseService();
            // The province code is passed through as given, with no validation here.
            var results = await _databaseService.GetStations(ProvinceCode);
            System.Net.Http.HttpResponseMessage result = new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.OK);
            result.Content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(results));
            result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");
            return result;
        }

        [System.Web.Http.HttpGet]
        public async System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> Login(string Username, string Password)
        {
            _databaseService = new WebApiDCS.Services.DatabaseService();
            // Whatever DatabaseService.Login returns is serialized unchanged. The status is 200
            // whether or not the credentials matched, so the outcome must be read from the body.
            var results = await _databaseService.Login(Username, Password);
            System.Net.Http.HttpResponseMessage result = new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.OK);
            result.Content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(results));
            result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");
            return result;
        }

        [System.Web.Http.HttpPost]
        public System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> Login([System.Web.Http.FromBody] Newtonsoft.Json.Linq.JObject credentials)
        {
            // Reads both fields from the JSON body and delegates to the GET overload, so both
            // routes produce identical responses. A body without a "Username" or "Password" key
            // passes null for that value.
            return Login((string)credentials["Username"], (string)credentials["Password"]);
        }

        [System.Web.Http.HttpGet]
        public async System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> GetStationsByWMOCode(string WMOCode)
        {
            _databaseService = new WebApiDCS.Services.DatabaseService();
            var results = await _databaseService.GetStationsByWMOCode(WMOCode);
            System.Net.Http.HttpResponseMessage result = new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.OK);
            result.Content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(results));
            result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");
            return result;
        }

        [System.Web.Http.HttpGet]
        public async System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> GetReportByDateTime(string WMOCode, string startdate, string enddate)
        {
            _databaseService = new WebApiDCS.Services.DatabaseService();
            // The start and end dates are passed on as raw strings. Any parsing or format rules
            // belong to DatabaseService.
            var results = await _databaseService.GetReportByDateTime(WMOCode, startdate, enddate);
            System.Net.Http.HttpResponseMessage result = new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.OK);
            result.Content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(results));
            result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");
            return result;
        }

        [System.Web.Http.HttpGet]
        public async System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> GetReportByDateTime_BadQC(string WMOCode, string startdate, string enddate)
        {
            _databaseService = new WebApiDCS.Services.DatabaseService();
            // Same request and response shape as GetReportByDateTime, but it calls the service's
            // _BadQC query.
            var results = await _databaseService.GetReportByDateTime_BadQC(WMOCode, startdate, enddate);
            System.Net.Http.HttpResponseMessage result = new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.OK);
            result.Content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(results));
            result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");
            return result;
        }

        [System.Web.Http.HttpGet]
        public async System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> GetLastLogDateTime(string wmoCode)
        {
            // Logged before the query runs, so the log line appears even if the query throws.
            WriteLogS(" GetLastLogDateTime wmoCode" + wmoCode);
            _databaseService = new WebApiDCS.Services.DatabaseService();
            var _results = await _databaseService.GetLastLogDateTime(wmoCode);
            // Null, empty or whitespace yields a 500 with no body. Any other value is returned as
            // raw text, not JSON-encoded.
            if (string.IsNullOrWhiteSpace(_results))
            {
                return new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
            }
            System.Net.Http.HttpResponseMessage result = new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.OK);
            result.Content = new System.Net.Http.StringContent(_results, System.Text.Encoding.UTF8);
            result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");
            return result;
        }

        [System.Web.Http.HttpGet]
        public async System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> GetLastDailyDateTime(string wmoCode)
        {
            WriteLogS(" GetLastDailyDateTime wmoCode" + wmoCode);
            _databaseService = new WebApiDCS.Services.DatabaseService();
            var _results = await _databaseService.GetLastDailyDateTime(wmoCode);
            // Only null is replaced, by a fixed fallback timestamp, so a station with no daily
            // records still gets a starting point. An empty or whitespace string skips this and
            // still reaches the 500 check below.
            if (_results == null)
            {
                _results = "2021-07-01T00:00:00Z";
            }
            // Logs the value actually sent back, including the fallback.
            WriteLogS(" datyetime last " + _results);
            if (string.IsNullOrWhiteSpace(_results))
            {
                return new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
            }
            System.Net.Http.HttpResponseMessage result = new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.OK);
            result.Content = new System.Net.Http.StringContent(_results, System.Text.Encoding.UTF8);
            result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");
            return result;
        }

        [System.Web.Http.HttpPost]
        public async System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> ApplyLogDump(string wmoCode, [System.Web.Http.FromBody] WebApiDCS.Models.LogDump logDump)
        {
            // Raises the ASP.NET request timeout for this request to 30000 seconds before the dump
            // is processed.
            System.Web.HttpContext.Current.Server.ScriptTimeout = 30000;
            WriteLogS("wmoCode" + wmoCode);
            // The collector reports success as a bool. False becomes an empty 500, and true
            // becomes a 200 whose body is the text "True".
            var _results = await _collectorService.ApplyLogDump(wmoCode, logDump);
            if (!_results)
            {
                return new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
            }
            System.Net.Http.HttpResponseMessage result = new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.OK);
            result.Content = new System.Net.Http.StringContent(_results.ToString(), System.Text.Encoding.UTF8);
            result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");
            return result;
        }

        [System.Web.Http.HttpPost]
        public async System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> ApplyDailyDump(string wmoCode, [System.Web.Http.FromBody] WebApiDCS.Models.DailyDump dailyDump)
        {
            System.Web.HttpContext.Current.Server.ScriptTimeout = 30000;
            WriteLogS("wmoCode" + wmoCode);
            var _results = await _collectorService.ApplyDailyDump(wmoCode, dailyDump);
            if (!_results)
            {
                return new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
            }
            System.Net.Http.HttpResponseMessage result = new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.OK);
            result.Content = new System.Net.Http.StringContent(_results.ToString(), System.Text.Encoding.UTF8);
            result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");
            return result;
        }

        [System.Web.Http.HttpPost]
        public async System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> SendSensorsOnlineValue(string wmoCode, [System.Web.Http.FromBody] System.Data.DataTable tbl)
        {
            System.Web.HttpContext.Current.Server.ScriptTimeout = 30000;
            WriteLogS(" SendSensorsOnlineValue wmoCode" + wmoCode);
            var _results = await _collectorService.ApplySensorsOnlineValue(wmoCode, tbl);
            if (!_results)
            {
                return new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
            }
            System.Net.Http.HttpResponseMessage result = new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.OK);
            result.Content = new System.Net.Http.StringContent(_results.ToString(), System.Text.Encoding.UTF8);
            result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");
            return result;
        }

        /// <summary>
        /// This action has no verb attribute, and its name does not start with an HTTP verb, so Web
        /// API's convention routes it as POST.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> ApplySendVersions(string wmoCode, [System.Web.Http.FromBody] WebApiDCS.Models.VersionMetadata _VersionMetadata)
        {
            System.Web.HttpContext.Current.Server.ScriptTimeout = 30000;
            WriteLogS(" ApplySendVersions wmoCode" + wmoCode);
            var _results = await _collectorService.ApplySendVersion(wmoCode, _VersionMetadata);
            // A null result maps to 500. Any other object is returned as JSON.
            if (_results == null)
            {
                return new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
            }
            System.Net.Http.HttpResponseMessage result = new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.OK);
            result.Content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(_results), System.Text.Encoding.UTF8);
            result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");
            return result;
        }

        public async System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> ApplySendStandardMSG(string wmoCode, [System.Web.Http.FromBody] System.Data.DataTable tbl)
        {
            System.Web.HttpContext.Current.Server.ScriptTimeout = 30000;
            // The call is not awaited. Whatever the service returns is null-checked and serialized
            // as it stands.
            var _results = _collectorService.ApplySendStandardMSG(wmoCode, tbl);
            if (_results == null)
            {
                return new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
            }
            System.Net.Http.HttpResponseMessage result = new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.OK);
            result.Content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(_results), System.Text.Encoding.UTF8);
            result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");
            return result;
        }

        [System.Web.Http.HttpGet]
        public async System.Threading.Tasks.Task<string> GetProvinceChanges(string ProvinceID)
        {
            // Each change-feed action forwards its ProvinceID to the matching ICollectorService
            // method and serializes whatever comes back.
            var results = await _collectorService.GetProvinceChanges(ProvinceID);
            return Newtonsoft.Json.JsonConvert.SerializeObject(results);
        }

        [System.Web.Http.HttpGet]
        public async System.Threading.Tasks.Task<string> GetRegionChanges(string ProvinceID)
        {
            var results = await _collectorService.GetRegionChanges(ProvinceID);
            return Newtonsoft.Json.JsonConvert.SerializeObject(results);
        }

        [System.Web.Http.HttpGet]
        public async System.Threading.Tasks.Task<string> GetStationChanges(string ProvinceID)
        {
            var results = await _collectorService.GetStationChanges(ProvinceID);
            return Newtonsoft.Json.JsonConvert.SerializeObject(results);
        }

        [System.Web.Http.HttpGet]
        public async System.Threading.Tasks.Task<string> GetParameterChanges(string ProvinceID)
        {
            var results = await _collectorService.GetParameterChanges(ProvinceID);
            return Newtonsoft.Json.JsonConvert.SerializeObject(results);
        }

        [System.Web.Http.HttpGet]
        public async System.Threading.Tasks.Task<string> GetstandardMSGTimeChanges(string ProvinceID)
        {
            var results = await _collectorService.GetstandardMSGTimeChanges(ProvinceID);
            return Newtonsoft.Json.JsonConvert.SerializeObject(results);
        }

        [System.Web.Http.HttpGet]
        public async System.Threading.Tasks.Task<string> GetMonthlySensorMinMaxChanges(string ProvinceID)
        {
            var results = await _collectorService.GetMonthlySensorMinMaxChanges(ProvinceID);
            return Newtonsoft.Json.JsonConvert.SerializeObject(results);
        }

        [System.Web.Http.HttpGet]
        public async System.Threading.Tasks.Task<string> GetUserChanges(string ProvinceID)
        {
            var results = await _collectorService.GetUserChanges(ProvinceID);
            return Newtonsoft.Json.JsonConvert.SerializeObject(results);
        }

        [System.Web.Http.HttpGet]
        public async System.Threading.Tasks.Task<string> GetRoleChanges()
        {
            var results = await _collectorService.GetRoleChanges();
            return Newtonsoft.Json.JsonConvert.SerializeObject(results);
        }

        [System.Web.Http.HttpGet]
        public async System.Threading.Tasks.Task<string> GetProcedureChanges()
        {
            var results = await _collectorService.GetProcedureChanges();
            return Newtonsoft.Json.JsonConvert.SerializeObject(results);
        }

        /// <summary>
        /// Appends one timestamped line to a per-day file. It always returns an empty string, and
        /// every I/O failure is swallowed, so logging never fails a request.
        /// </summary>
        public string WriteLogS(string log)
        {
            try
            {
                // A fixed local folder, created on first use if it does not exist.
                string sourcePath = @"c:\test\";
                if(!System.IO.Directory.Exists(sourcePath))
                {
                    System.IO.Directory.CreateDirectory(sourcePath);
                }
                // The static lock object from DatabaseService, so only one thread at a time
                // appends while it holds that lock.
                lock (WebApiDCS.Services.DatabaseService._logLock)
                {
                    // The file name is "WebApiDCS" plus the yyyyMMdd date plus ".txt", so a new
                    // file starts each day. Each line is prefixed with a yyyy/MM/dd-HH:mm: stamp
                    // and ends with CRLF.
                    System.IO.File.AppendAllText(System.IO.Path.Combine(sourcePath, "WebApiDCS" + System.DateTime.Now.ToString("yyyyMMdd") + ".txt"), System.DateTime.Now.ToString("yyyy/MM/dd-HH:mm: ") + log + "\r\n");
                }
            }
            catch (System.Exception)
            {
            }
            return "";
        }
    }
}
