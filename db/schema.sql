-- The ICSDB database: tables and the stored procedures that the web API calls, in PostgreSQL (behind the
-- SQL Server stand-in, stubs/TdsServer, which calls each procedure by its lower-cased name with named
-- arguments). Loaded by scripts/start.sh into an empty database.
-- Every procedure is plpgsql with "#variable_conflict use_variable": a bare name is the parameter and a
-- column is always written with its table's alias.

CREATE TABLE tblprovince (
    provinceid int PRIMARY KEY,
    provincename text,
    lastupdatedatetime timestamp
);

CREATE TABLE tblregion (
    regionid int PRIMARY KEY,
    fk_provinceid int REFERENCES tblprovince,
    regionname text,
    lastupdatedatetime timestamp
);

CREATE TABLE tblstations (
    stationid bigint PRIMARY KEY,
    wmocode text NOT NULL UNIQUE,
    icaocode text,
    stationname text,
    fk_provinceid int REFERENCES tblprovince,
    fk_regionid int REFERENCES tblregion,
    awsplus text,
    aws_main_service text,
    aws_sender_webapi text,
    aws_calculatedparameters text,
    aws_alarmgeneratorservice text,
    aws_alarminsertservice text,
    aws_standardreportservice text,
    aws_watchdogservice text,
    loginterval text,
    channelno text,
    lastupdatedatetime timestamp
);

-- A station's sensors, each with the last value the station sent online.
CREATE TABLE tbljoinsensortype_loggermodule (
    joinsensortype_loggermoduleid serial PRIMARY KEY,
    wmocode text NOT NULL,
    sensoraliasname text NOT NULL,
    lastvalue double precision,
    lastvalueupdateddatetime timestamp,
    UNIQUE (wmocode, sensoraliasname)
);

CREATE TABLE tblparameters (
    parametersid serial PRIMARY KEY,
    wmocode text NOT NULL,
    parametername text,
    unit text,
    lastupdatedatetime timestamp
);

CREATE TABLE tblstandardmsgtime (
    standardmsgtimeid serial PRIMARY KEY,
    wmocode text NOT NULL,
    reporttypename text,
    sendtime text,
    lastupdatedatetime timestamp
);

CREATE TABLE tblmonthlysensorminmax (
    monthlysensorminmaxid serial PRIMARY KEY,
    wmocode text NOT NULL,
    sensoraliasname text NOT NULL,
    monthnum int NOT NULL,
    minvalue double precision,
    maxvalue double precision,
    lastupdatedatetime timestamp,
    UNIQUE (wmocode, sensoraliasname, monthnum)
);

CREATE TABLE tblroles (
    roleid int PRIMARY KEY,
    rolename text,
    lastupdatedatetime timestamp
);

CREATE TABLE tblusers (
    userid serial PRIMARY KEY,
    username text NOT NULL UNIQUE,
    password text NOT NULL,
    fk_provinceid int REFERENCES tblprovince,
    fk_roleid int REFERENCES tblroles,
    lastupdatedatetime timestamp
);

CREATE TABLE tblprocedure (
    procedureid int PRIMARY KEY,
    procedurename text,
    lastupdatedatetime timestamp
);

-- One reading per station, time and sensor alias. Quality-control level 0 means the reading passed;
-- any other level marks it problematic.
CREATE TABLE tblmeanvalue (
    wmocode text NOT NULL,
    meanvaluedatetime timestamp NOT NULL,
    sensoraliasname text NOT NULL,
    value double precision,
    minvalue double precision,
    maxvalue double precision,
    qualitycontrollevel int,
    qualitydescription text,
    PRIMARY KEY (wmocode, meanvaluedatetime, sensoraliasname)
);

-- One row per station and day, as the station computed it (DailyEntry); readings are kept as sent.
CREATE TABLE tbldaily (
    wmocode text NOT NULL,
    fk_stationid bigint,
    datetimemilady timestamp NOT NULL,
    datetimeshamsi text,
    airtemperaturemin text,
    airtemperaturemax text,
    airtemperatureavg text,
    humiditymin text,
    humiditymax text,
    rainsum text,
    sunshine text,
    evaporation text,
    wsmax text,
    wdmax text,
    surfacetempmin text,
    surfacetempmax text,
    humidity03 text,
    humidity09 text,
    humidity15 text,
    temperature03 text,
    temperature09 text,
    temperature15 text,
    airpressure03 text,
    airpressure09 text,
    airpressure15 text,
    qff03 text,
    qff09 text,
    qff15 text,
    qffavg text,
    humidityavg text,
    iscomplete boolean,
    airpressureavg text,
    wettemp03 text,
    wettemp09 text,
    wettemp15 text,
    dewpoint03 text,
    dewpoint09 text,
    dewpoint15 text,
    soiltemp5 text,
    soiltemp10 text,
    soiltemp20 text,
    soiltemp50 text,
    soiltemp100 text,
    soiltemp30 text,
    wettempavg text,
    dewpointavg text,
    radiation text,
    waperpressure text,
    wdprevailing text,
    wsprevailing text,
    watertempmin text,
    watertempmax text,
    gustywd text,
    gustyws text,
    rain03 text,
    rain36 text,
    rain69 text,
    rain912 text,
    rain1215 text,
    rain1518 text,
    rain1821 text,
    rain210 text,
    soiltemp035 text,
    soiltemp0310 text,
    soiltemp0320 text,
    soiltemp0330 text,
    soiltemp0350 text,
    soiltemp03100 text,
    soiltemp095 text,
    soiltemp0910 text,
    soiltemp0920 text,
    soiltemp0930 text,
    soiltemp0950 text,
    soiltemp09100 text,
    soiltemp155 text,
    soiltemp1510 text,
    soiltemp1520 text,
    soiltemp1530 text,
    soiltemp1550 text,
    soiltemp15100 text,
    soilhumidity095 text,
    soilhumidity0910 text,
    soilhumidity0920 text,
    soilhumidity0930 text,
    soilhumidity0950 text,
    soilhumidity0970 text,
    soilhumidity09100 text,
    reflected text,
    diffused text,
    pressuresynop00 text,
    pressuresynop03 text,
    pressuresynop06 text,
    pressuresynop09 text,
    pressuresynop12 text,
    pressuresynop15 text,
    pressuresynop18 text,
    pressuresynop21 text,
    is_sent boolean,
    PRIMARY KEY (wmocode, datetimemilady)
);

CREATE TABLE tblreports (
    reportid text PRIMARY KEY,
    wmocode text NOT NULL,
    reporttypename text,
    reportcontent text,
    reportdatetime timestamp,
    sendingtoswitch text,
    senttoswitch text,
    username text,
    auto text,
    errorcontent text,
    msgno int
);

-- Station uploads

CREATE FUNCTION usp_tblmeanvalue_insert_for_center_api(wmocode text, meanvaluedatetime timestamp,
    value double precision, minvalue double precision, maxvalue double precision, qualitycontrollevel int,
    sensoraliasname text, qualitydescription text)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    INSERT INTO tblmeanvalue (wmocode, meanvaluedatetime, sensoraliasname, value, minvalue, maxvalue,
        qualitycontrollevel, qualitydescription)
    VALUES (wmocode, meanvaluedatetime, sensoraliasname, value, minvalue, maxvalue, qualitycontrollevel,
        qualitydescription);
END $$;

CREATE FUNCTION usp_tblmeanvalue_update_center_api(wmocode text, meanvaluedatetime timestamp,
    value double precision, qualitycontrollevel int, sensoraliasname text, qualitydescription text,
    minvalue double precision, maxvalue double precision)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE tblmeanvalue m SET value = value, minvalue = minvalue, maxvalue = maxvalue,
        qualitycontrollevel = qualitycontrollevel, qualitydescription = qualitydescription
    WHERE m.wmocode = wmocode AND m.meanvaluedatetime = meanvaluedatetime AND m.sensoraliasname = sensoraliasname;
END $$;

CREATE FUNCTION usp_tbldaily_isdayexist(wmocode text, strdate timestamp)
RETURNS TABLE (dailycount bigint) LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT count(*) FROM tbldaily d WHERE d.wmocode = wmocode AND d.datetimemilady = strdate;
END $$;

CREATE FUNCTION usp_tbldaily_insert_all(
    wmocode text, fk_stationid bigint, datetimemilady timestamp, datetimeshamsi text, airtemperaturemin text,
    airtemperaturemax text, airtemperatureavg text, humiditymin text, humiditymax text, rainsum text,
    sunshine text, evaporation text, wsmax text, wdmax text, surfacetempmin text, surfacetempmax text,
    humidity03 text, humidity09 text, humidity15 text, temperature03 text, temperature09 text, temperature15 text,
    airpressure03 text, airpressure09 text, airpressure15 text, qff03 text, qff09 text, qff15 text, qffavg text,
    humidityavg text, iscomplete boolean, airpressureavg text, wettemp03 text, wettemp09 text, wettemp15 text,
    dewpoint03 text, dewpoint09 text, dewpoint15 text, soiltemp5 text, soiltemp10 text, soiltemp20 text,
    soiltemp50 text, soiltemp100 text, soiltemp30 text, wettempavg text, dewpointavg text, radiation text,
    waperpressure text, wdprevailing text, wsprevailing text, watertempmin text, watertempmax text, gustywd text,
    gustyws text, rain03 text, rain36 text, rain69 text, rain912 text, rain1215 text, rain1518 text, rain1821 text,
    rain210 text, soiltemp035 text, soiltemp0310 text, soiltemp0320 text, soiltemp0330 text, soiltemp0350 text,
    soiltemp03100 text, soiltemp095 text, soiltemp0910 text, soiltemp0920 text, soiltemp0930 text,
    soiltemp0950 text, soiltemp09100 text, soiltemp155 text, soiltemp1510 text, soiltemp1520 text,
    soiltemp1530 text, soiltemp1550 text, soiltemp15100 text, soilhumidity095 text, soilhumidity0910 text,
    soilhumidity0920 text, soilhumidity0930 text, soilhumidity0950 text, soilhumidity0970 text,
    soilhumidity09100 text, reflected text, diffused text, pressuresynop00 text, pressuresynop03 text,
    pressuresynop06 text, pressuresynop09 text, pressuresynop12 text, pressuresynop15 text, pressuresynop18 text,
    pressuresynop21 text, is_sent boolean)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    INSERT INTO tbldaily (wmocode, fk_stationid, datetimemilady, datetimeshamsi, airtemperaturemin, airtemperaturemax, airtemperatureavg,
    humiditymin, humiditymax, rainsum, sunshine, evaporation, wsmax, wdmax, surfacetempmin, surfacetempmax,
    humidity03, humidity09, humidity15, temperature03, temperature09, temperature15, airpressure03, airpressure09,
    airpressure15, qff03, qff09, qff15, qffavg, humidityavg, iscomplete, airpressureavg, wettemp03, wettemp09,
    wettemp15, dewpoint03, dewpoint09, dewpoint15, soiltemp5, soiltemp10, soiltemp20, soiltemp50, soiltemp100,
    soiltemp30, wettempavg, dewpointavg, radiation, waperpressure, wdprevailing, wsprevailing, watertempmin,
    watertempmax, gustywd, gustyws, rain03, rain36, rain69, rain912, rain1215, rain1518, rain1821, rain210,
    soiltemp035, soiltemp0310, soiltemp0320, soiltemp0330, soiltemp0350, soiltemp03100, soiltemp095, soiltemp0910,
    soiltemp0920, soiltemp0930, soiltemp0950, soiltemp09100, soiltemp155, soiltemp1510, soiltemp1520, soiltemp1530,
    soiltemp1550, soiltemp15100, soilhumidity095, soilhumidity0910, soilhumidity0920, soilhumidity0930,
    soilhumidity0950, soilhumidity0970, soilhumidity09100, reflected, diffused, pressuresynop00, pressuresynop03,
    pressuresynop06, pressuresynop09, pressuresynop12, pressuresynop15, pressuresynop18, pressuresynop21, is_sent)
    VALUES (wmocode, fk_stationid, datetimemilady, datetimeshamsi, airtemperaturemin, airtemperaturemax, airtemperatureavg,
    humiditymin, humiditymax, rainsum, sunshine, evaporation, wsmax, wdmax, surfacetempmin, surfacetempmax,
    humidity03, humidity09, humidity15, temperature03, temperature09, temperature15, airpressure03, airpressure09,
    airpressure15, qff03, qff09, qff15, qffavg, humidityavg, iscomplete, airpressureavg, wettemp03, wettemp09,
    wettemp15, dewpoint03, dewpoint09, dewpoint15, soiltemp5, soiltemp10, soiltemp20, soiltemp50, soiltemp100,
    soiltemp30, wettempavg, dewpointavg, radiation, waperpressure, wdprevailing, wsprevailing, watertempmin,
    watertempmax, gustywd, gustyws, rain03, rain36, rain69, rain912, rain1215, rain1518, rain1821, rain210,
    soiltemp035, soiltemp0310, soiltemp0320, soiltemp0330, soiltemp0350, soiltemp03100, soiltemp095, soiltemp0910,
    soiltemp0920, soiltemp0930, soiltemp0950, soiltemp09100, soiltemp155, soiltemp1510, soiltemp1520, soiltemp1530,
    soiltemp1550, soiltemp15100, soilhumidity095, soilhumidity0910, soilhumidity0920, soilhumidity0930,
    soilhumidity0950, soilhumidity0970, soilhumidity09100, reflected, diffused, pressuresynop00, pressuresynop03,
    pressuresynop06, pressuresynop09, pressuresynop12, pressuresynop15, pressuresynop18, pressuresynop21, is_sent);
END $$;

CREATE FUNCTION usp_tbldaily_update_all(
    wmocode text, fk_stationid bigint, datetimemilady timestamp, datetimeshamsi text, airtemperaturemin text,
    airtemperaturemax text, airtemperatureavg text, humiditymin text, humiditymax text, rainsum text,
    sunshine text, evaporation text, wsmax text, wdmax text, surfacetempmin text, surfacetempmax text,
    humidity03 text, humidity09 text, humidity15 text, temperature03 text, temperature09 text, temperature15 text,
    airpressure03 text, airpressure09 text, airpressure15 text, qff03 text, qff09 text, qff15 text, qffavg text,
    humidityavg text, iscomplete boolean, airpressureavg text, wettemp03 text, wettemp09 text, wettemp15 text,
    dewpoint03 text, dewpoint09 text, dewpoint15 text, soiltemp5 text, soiltemp10 text, soiltemp20 text,
    soiltemp50 text, soiltemp100 text, soiltemp30 text, wettempavg text, dewpointavg text, radiation text,
    waperpressure text, wdprevailing text, wsprevailing text, watertempmin text, watertempmax text, gustywd text,
    gustyws text, rain03 text, rain36 text, rain69 text, rain912 text, rain1215 text, rain1518 text, rain1821 text,
    rain210 text, soiltemp035 text, soiltemp0310 text, soiltemp0320 text, soiltemp0330 text, soiltemp0350 text,
    soiltemp03100 text, soiltemp095 text, soiltemp0910 text, soiltemp0920 text, soiltemp0930 text,
    soiltemp0950 text, soiltemp09100 text, soiltemp155 text, soiltemp1510 text, soiltemp1520 text,
    soiltemp1530 text, soiltemp1550 text, soiltemp15100 text, soilhumidity095 text, soilhumidity0910 text,
    soilhumidity0920 text, soilhumidity0930 text, soilhumidity0950 text, soilhumidity0970 text,
    soilhumidity09100 text, reflected text, diffused text, pressuresynop00 text, pressuresynop03 text,
    pressuresynop06 text, pressuresynop09 text, pressuresynop12 text, pressuresynop15 text, pressuresynop18 text,
    pressuresynop21 text, is_sent boolean)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE tbldaily d SET fk_stationid = fk_stationid, datetimeshamsi = datetimeshamsi, airtemperaturemin = airtemperaturemin,
    airtemperaturemax = airtemperaturemax, airtemperatureavg = airtemperatureavg, humiditymin = humiditymin,
    humiditymax = humiditymax, rainsum = rainsum, sunshine = sunshine, evaporation = evaporation, wsmax = wsmax,
    wdmax = wdmax, surfacetempmin = surfacetempmin, surfacetempmax = surfacetempmax, humidity03 = humidity03,
    humidity09 = humidity09, humidity15 = humidity15, temperature03 = temperature03, temperature09 = temperature09,
    temperature15 = temperature15, airpressure03 = airpressure03, airpressure09 = airpressure09,
    airpressure15 = airpressure15, qff03 = qff03, qff09 = qff09, qff15 = qff15, qffavg = qffavg,
    humidityavg = humidityavg, iscomplete = iscomplete, airpressureavg = airpressureavg, wettemp03 = wettemp03,
    wettemp09 = wettemp09, wettemp15 = wettemp15, dewpoint03 = dewpoint03, dewpoint09 = dewpoint09,
    dewpoint15 = dewpoint15, soiltemp5 = soiltemp5, soiltemp10 = soiltemp10, soiltemp20 = soiltemp20,
    soiltemp50 = soiltemp50, soiltemp100 = soiltemp100, soiltemp30 = soiltemp30, wettempavg = wettempavg,
    dewpointavg = dewpointavg, radiation = radiation, waperpressure = waperpressure, wdprevailing = wdprevailing,
    wsprevailing = wsprevailing, watertempmin = watertempmin, watertempmax = watertempmax, gustywd = gustywd,
    gustyws = gustyws, rain03 = rain03, rain36 = rain36, rain69 = rain69, rain912 = rain912, rain1215 = rain1215,
    rain1518 = rain1518, rain1821 = rain1821, rain210 = rain210, soiltemp035 = soiltemp035,
    soiltemp0310 = soiltemp0310, soiltemp0320 = soiltemp0320, soiltemp0330 = soiltemp0330,
    soiltemp0350 = soiltemp0350, soiltemp03100 = soiltemp03100, soiltemp095 = soiltemp095,
    soiltemp0910 = soiltemp0910, soiltemp0920 = soiltemp0920, soiltemp0930 = soiltemp0930,
    soiltemp0950 = soiltemp0950, soiltemp09100 = soiltemp09100, soiltemp155 = soiltemp155,
    soiltemp1510 = soiltemp1510, soiltemp1520 = soiltemp1520, soiltemp1530 = soiltemp1530,
    soiltemp1550 = soiltemp1550, soiltemp15100 = soiltemp15100, soilhumidity095 = soilhumidity095,
    soilhumidity0910 = soilhumidity0910, soilhumidity0920 = soilhumidity0920, soilhumidity0930 = soilhumidity0930,
    soilhumidity0950 = soilhumidity0950, soilhumidity0970 = soilhumidity0970,
    soilhumidity09100 = soilhumidity09100, reflected = reflected, diffused = diffused,
    pressuresynop00 = pressuresynop00, pressuresynop03 = pressuresynop03, pressuresynop06 = pressuresynop06,
    pressuresynop09 = pressuresynop09, pressuresynop12 = pressuresynop12, pressuresynop15 = pressuresynop15,
    pressuresynop18 = pressuresynop18, pressuresynop21 = pressuresynop21, is_sent = is_sent
    WHERE d.wmocode = wmocode AND d.datetimemilady = datetimemilady;
END $$;

CREATE FUNCTION usp_tbljoinsensortype_loggermodule_update_dcs(wmocode text, lastvalueupdateddatetime timestamp,
    sensorvalue double precision, sensoraliasname text)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE tbljoinsensortype_loggermodule s SET lastvalue = sensorvalue, lastvalueupdateddatetime = lastvalueupdateddatetime
    WHERE s.wmocode = wmocode AND s.sensoraliasname = sensoraliasname;
END $$;

CREATE FUNCTION usp_tblstations_update_versions(wmocode text, awsplus text, aws_main_service text,
    aws_sender_webapi text, aws_calculatedparameters text, aws_alarmgeneratorservice text,
    aws_alarminsertservice text, aws_standardreportservice text, aws_watchdogservice text, loginterval text,
    channelno text)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE tblstations s SET awsplus = awsplus, aws_main_service = aws_main_service,
        aws_sender_webapi = aws_sender_webapi, aws_calculatedparameters = aws_calculatedparameters,
        aws_alarmgeneratorservice = aws_alarmgeneratorservice, aws_alarminsertservice = aws_alarminsertservice,
        aws_standardreportservice = aws_standardreportservice, aws_watchdogservice = aws_watchdogservice,
        loginterval = loginterval, channelno = channelno
    WHERE s.wmocode = wmocode;
END $$;

-- The latest change of each reference table, always as one row; a table with no stamp gives NULL.
CREATE FUNCTION usp_getlastmetadataforupdating(wmocode text)
RETURNS TABLE ("provinceseq" timestamp, "regionseq" timestamp, "stationseq" timestamp, "parametrseq" timestamp,
    "standardMSGTimeseq" timestamp, "MonthlySensorMinMaxseq" timestamp, "userseq" timestamp,
    "roleseq" timestamp, "procedureseq" timestamp) LANGUAGE plpgsql AS $$
BEGIN
    RETURN QUERY SELECT
        (SELECT max(t.lastupdatedatetime) FROM tblprovince t),
        (SELECT max(t.lastupdatedatetime) FROM tblregion t),
        (SELECT max(t.lastupdatedatetime) FROM tblstations t),
        (SELECT max(t.lastupdatedatetime) FROM tblparameters t),
        (SELECT max(t.lastupdatedatetime) FROM tblstandardmsgtime t),
        (SELECT max(t.lastupdatedatetime) FROM tblmonthlysensorminmax t),
        (SELECT max(t.lastupdatedatetime) FROM tblusers t),
        (SELECT max(t.lastupdatedatetime) FROM tblroles t),
        (SELECT max(t.lastupdatedatetime) FROM tblprocedure t);
END $$;

CREATE FUNCTION usp_tblreports_insertcenter(wmocode text, reportid text, reporttypename text, reportcontent text,
    reportdatetime timestamp, sendingtoswitch text, senttoswitch text, username text, auto text,
    errorcontent text, msgno int)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    INSERT INTO tblreports (reportid, wmocode, reporttypename, reportcontent, reportdatetime, sendingtoswitch,
        senttoswitch, username, auto, errorcontent, msgno)
    VALUES (reportid, wmocode, reporttypename, reportcontent, reportdatetime, sendingtoswitch, senttoswitch,
        username, auto, errorcontent, msgno);
END $$;

-- Station sync

CREATE FUNCTION usp_getlastmeanvaluedatetimebywmocode(wmocode text)
RETURNS timestamp LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN (SELECT max(m.meanvaluedatetime) FROM tblmeanvalue m WHERE m.wmocode = wmocode);
END $$;

CREATE FUNCTION usp_tbldaily_datetime(wmocode text, is_sent boolean)
RETURNS timestamp LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN (SELECT max(d.datetimemilady) FROM tbldaily d WHERE d.wmocode = wmocode AND d.is_sent = is_sent);
END $$;

-- Reference-data changes: the code a station sends is its province's id.

CREATE FUNCTION usp_getprovincechanges(wmocode int)
RETURNS SETOF tblprovince LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT * FROM tblprovince p WHERE p.provinceid = wmocode;
END $$;

CREATE FUNCTION usp_getregionchanges(wmocode int)
RETURNS SETOF tblregion LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT * FROM tblregion r WHERE r.fk_provinceid = wmocode ORDER BY r.regionid;
END $$;

CREATE FUNCTION usp_getstationchanges(wmocode int)
RETURNS SETOF tblstations LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT * FROM tblstations s WHERE s.fk_provinceid = wmocode ORDER BY s.stationid;
END $$;

CREATE FUNCTION usp_getparameterchanges(wmocode int)
RETURNS SETOF tblparameters LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT t.* FROM tblparameters t JOIN tblstations s ON s.wmocode = t.wmocode
    WHERE s.fk_provinceid = wmocode ORDER BY t.parametersid;
END $$;

CREATE FUNCTION usp_getstandardmsgtimechanges(wmocode int)
RETURNS SETOF tblstandardmsgtime LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT t.* FROM tblstandardmsgtime t JOIN tblstations s ON s.wmocode = t.wmocode
    WHERE s.fk_provinceid = wmocode ORDER BY t.standardmsgtimeid;
END $$;

CREATE FUNCTION usp_getmonthlysensorminmaxchanges(wmocode int)
RETURNS SETOF tblmonthlysensorminmax LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT t.* FROM tblmonthlysensorminmax t JOIN tblstations s ON s.wmocode = t.wmocode
    WHERE s.fk_provinceid = wmocode ORDER BY t.monthlysensorminmaxid;
END $$;

CREATE FUNCTION usp_getuserchanges(wmocode int)
RETURNS SETOF tblusers LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT * FROM tblusers u WHERE u.fk_provinceid = wmocode ORDER BY u.userid;
END $$;

CREATE FUNCTION usp_tblroles_select_all()
RETURNS SETOF tblroles LANGUAGE sql AS $$ SELECT * FROM tblroles ORDER BY roleid $$;

CREATE FUNCTION usp_tblprocedure_select_all()
RETURNS SETOF tblprocedure LANGUAGE sql AS $$ SELECT * FROM tblprocedure ORDER BY procedureid $$;

-- Reading

-- usp_GetSensorsOfStation: every sensor of the station. The __WithOutNA ones leave out the sensors that
-- have no value yet (N/A), and the _Zamarin one adds that month's limits of each sensor.
CREATE FUNCTION usp_getsensorsofstation(wmocode text)
RETURNS TABLE ("SensorAliasName" text, "LastValue" double precision, "LastValueUpdatedDateTime" timestamp)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT s.sensoraliasname, s.lastvalue, s.lastvalueupdateddatetime
    FROM tbljoinsensortype_loggermodule s WHERE s.wmocode = wmocode ORDER BY s.sensoraliasname;
END $$;

CREATE FUNCTION usp_getknownsensorsofstation__withoutna(wmocode text)
RETURNS TABLE ("SensorAliasName" text, "LastValue" double precision, "LastValueUpdatedDateTime" timestamp)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT s.sensoraliasname, s.lastvalue, s.lastvalueupdateddatetime
    FROM tbljoinsensortype_loggermodule s
    WHERE s.wmocode = wmocode AND s.lastvalue IS NOT NULL ORDER BY s.sensoraliasname;
END $$;

CREATE FUNCTION usp_getknownsensorsofstation__withoutna_zamarin(wmocode text, monthnum int)
RETURNS TABLE ("SensorAliasName" text, "LastValue" double precision, "LastValueUpdatedDateTime" timestamp,
    "MinValue" double precision, "MaxValue" double precision) LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT s.sensoraliasname, s.lastvalue, s.lastvalueupdateddatetime, l.minvalue, l.maxvalue
    FROM tbljoinsensortype_loggermodule s
    LEFT JOIN tblmonthlysensorminmax l
        ON l.wmocode = s.wmocode AND l.sensoraliasname = s.sensoraliasname AND l.monthnum = monthnum
    WHERE s.wmocode = wmocode AND s.lastvalue IS NOT NULL ORDER BY s.sensoraliasname;
END $$;

-- The computed values of a sensor cover the calendar day of its latest stored reading, from 00:00 to that
-- reading.
CREATE FUNCTION latest_reading_day(wmocode text, sensoraliasname text)
RETURNS timestamp LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN (SELECT date_trunc('day', max(m.meanvaluedatetime)) FROM tblmeanvalue m
            WHERE m.wmocode = wmocode AND m.sensoraliasname = sensoraliasname);
END $$;

CREATE FUNCTION usp_tblmeanvalues_max_min__bysensoraliasname(wmocode text, sensoraliasname text)
RETURNS TABLE (minval double precision, maxval double precision) LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT min(m.value), max(m.value) FROM tblmeanvalue m
    WHERE m.wmocode = wmocode AND m.sensoraliasname = sensoraliasname
      AND m.meanvaluedatetime >= latest_reading_day(wmocode, sensoraliasname);
END $$;

CREATE FUNCTION usp_tblmeanvalues_avg_bysensoraliasname(wmocode text, sensoraliasname text)
RETURNS TABLE (avgval double precision) LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT avg(m.value) FROM tblmeanvalue m
    WHERE m.wmocode = wmocode AND m.sensoraliasname = sensoraliasname
      AND m.meanvaluedatetime >= latest_reading_day(wmocode, sensoraliasname);
END $$;

CREATE FUNCTION usp_tblmeanvalues_sum_bysensoraliasname(wmocode text, sensoraliasname text)
RETURNS TABLE (sumval double precision) LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT sum(m.value) FROM tblmeanvalue m
    WHERE m.wmocode = wmocode AND m.sensoraliasname = sensoraliasname
      AND m.meanvaluedatetime >= latest_reading_day(wmocode, sensoraliasname);
END $$;

CREATE FUNCTION usp_tblstations_select_by_provincecode2(provincecode int)
RETURNS SETOF tblstations LANGUAGE plpgsql AS $$
BEGIN
    RETURN QUERY SELECT * FROM tblstations s WHERE s.fk_provinceid = provincecode ORDER BY s.stationid;
END $$;

CREATE FUNCTION usp_tblstations_selectrowbywmocode(wmocode text)
RETURNS SETOF tblstations LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT * FROM tblstations s WHERE s.wmocode = wmocode;
END $$;

CREATE FUNCTION logincheckzamarin(username text, password text)
RETURNS TABLE ("UserID" int, "UserName" text, "FK_ProvinceID" int, "FK_RoleID" int) LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT u.userid, u.username, u.fk_provinceid, u.fk_roleid FROM tblusers u
    WHERE u.username = username AND u.password = password;
END $$;

-- The reports: one row per time and one column per sensor alias of the station between the two bounds.
-- The columns are only known when the call runs, so the rows come back through a cursor, which the
-- stand-in reads out. Values go in as parameters; the aliases become quoted column names.
CREATE FUNCTION report_pivot(wmocode text, startdatetime timestamp, enddatetime timestamp, problematic boolean)
RETURNS refcursor LANGUAGE plpgsql AS $$
DECLARE
    aliases text[];
    columns text := '';
    result refcursor;
BEGIN
    SELECT array_agg(DISTINCT m.sensoraliasname ORDER BY m.sensoraliasname) INTO aliases FROM tblmeanvalue m
    WHERE m.wmocode = report_pivot.wmocode AND m.meanvaluedatetime BETWEEN startdatetime AND enddatetime
      AND (NOT problematic OR m.qualitycontrollevel <> 0);
    FOR i IN 1 .. coalesce(array_length(aliases, 1), 0) LOOP
        columns := columns || format(', max(m.value) FILTER (WHERE m.sensoraliasname = ($5)[%s]) AS %I', i, aliases[i]);
    END LOOP;
    OPEN result FOR EXECUTE
        'SELECT m.meanvaluedatetime AS "MeanValueDateTime"' || columns || ' FROM tblmeanvalue m'
        ' WHERE m.wmocode = $1 AND m.meanvaluedatetime BETWEEN $2 AND $3 AND (NOT $4 OR m.qualitycontrollevel <> 0)'
        ' GROUP BY m.meanvaluedatetime ORDER BY m.meanvaluedatetime'
        USING wmocode, startdatetime, enddatetime, problematic, aliases;
    RETURN result;
END $$;

CREATE FUNCTION usp_report_by_sensor_with_pivot_datetime(wmocode text, startdatetime timestamp, enddatetime timestamp)
RETURNS refcursor LANGUAGE sql AS $$ SELECT report_pivot(wmocode, startdatetime, enddatetime, false) $$;

CREATE FUNCTION usp_report_by_sensor_with_pivot_datetime_problematic_excell(wmocode text, startdatetime timestamp,
    enddatetime timestamp)
RETURNS refcursor LANGUAGE sql AS $$ SELECT report_pivot(wmocode, startdatetime, enddatetime, true) $$;
