// STAND-IN FOR SQL SERVER (not part of the product). SQL Server can't be had on these machines, so this
// small TDS 7.4 server listens on 127.0.0.1 and answers what System.Data.SqlClient sends: PRELOGIN (no
// encryption), LOGIN7 (accepted as is), and RPC calls of stored procedures. Each RPC is handed on to the
// PostgreSQL function of the same name (lower-cased, as PostgreSQL folds unquoted names) with named
// arguments, the values passed as Npgsql parameters. Results come back as TDS result sets; PostgreSQL
// errors come back as TDS errors. Settings: TDS_PORT (default 14330) and PG_CONNECTION.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using Npgsql;
using NpgsqlTypes;

var port = int.Parse(Environment.GetEnvironmentVariable("TDS_PORT") ?? "14330");
var pg = Environment.GetEnvironmentVariable("PG_CONNECTION") ?? "Host=127.0.0.1;Port=5432;Username=dcs;Password=dcs;Database=icsdb";
var dataSource = NpgsqlDataSource.Create(pg);
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"TDS stand-in listening on 127.0.0.1:{port}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new TdsSession(client, dataSource).RunAsync());
}

class TdsSession(TcpClient client, NpgsqlDataSource dataSource)
{
    readonly NetworkStream stream = client.GetStream();

    public async Task RunAsync()
    {
        try
        {
            await using var pg = await dataSource.OpenConnectionAsync();
            while (true)
            {
                var (type, message) = await ReadMessageAsync();
                if (message == null) break;
                var reply = new TdsWriter();
                switch (type)
                {
                    case 0x12: WritePreLogin(reply); break;
                    // Unlike SQL Server, which also sends ENVCHANGE tokens for the database,
                    // collation and packet size after login, this reply holds only the login ack
                    // and a DONE.
                    case 0x10: WriteLoginAck(reply); break;
                    case 0x03: await RunRpcAsync(pg, message, reply); break;
                    // The attention is acknowledged at once but cancels nothing, because messages
                    // are handled one after another; SQL Server cancels the running request.
                    case 0x06: reply.Done(0x0020, 0); break;
                    default: reply.Done(0, 0); break;
                }
                await SendAsync(reply.ToArray());
            }
        }
        catch (Exception e) when (e is IOException or SocketException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally { client.Dispose(); }
    }

    async Task<(byte, byte[])> ReadMessageAsync()
    {
        var body = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            if (!await ReadExactAsync(header)) return (0, null);
            var data = new byte[(header[2] << 8 | header[3]) - 8];
            if (!await ReadExactAsync(data)) return (0, null);
            body.Write(data);
            if ((header[1] & 0x01) != 0) return (header[0], body.ToArray());
        }
    }

    async Task<bool> ReadExactAsync(byte[] buffer)
    {
        for (int read = 0; read < buffer.Length;)
        {
            int n = await stream.ReadAsync(buffer.AsMemory(read));
            if (n == 0) return false;
            read += n;
        }
        return true;
    }

    async Task SendAsync(byte[] payload)
    {
        const int chunk = 4088;
        byte packetId = 1;
        for (int offset = 0; offset == 0 || offset < payload.Length; offset += chunk)
        {
            int len = Math.Min(chunk, payload.Length - offset);
            bool last = offset + len >= payload.Length;
            var packet = new byte[len + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((len + 8) >> 8);
            packet[3] = (byte)(len + 8);
            packet[6] = packetId++;
            Array.Copy(payload, offset, packet, 8, len);
            await stream.WriteAsync(packet);
        }
    }

    static void WritePreLogin(TdsWriter w)
    {
        // Option table (token, offset, length), terminator, then the data: VERSION, ENCRYPTION not
        // supported, INSTOPT, THREADID (empty), MARS off.
        byte[][] options = { new byte[] { 15, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            w.Byte((byte)i).UShortBE(offset).UShortBE(options[i].Length);
            offset += options[i].Length;
        }
        w.Byte(0xFF);
        foreach (var o in options) w.Bytes(o);
    }

    static void WriteLoginAck(TdsWriter w)
    {
        w.Byte(0xE3).UShort(8).Byte(7).Byte(5).Bytes(TdsWriter.Collation).Byte(0);
        var name = Encoding.Unicode.GetBytes("TdsServer");
        w.Byte(0xAD).UShort(1 + 4 + 1 + name.Length + 4).Byte(1).Bytes(new byte[] { 0x74, 0, 0, 4 })
            .Byte((byte)(name.Length / 2)).Bytes(name).Bytes(new byte[] { 15, 0, 0, 0 });
        w.Done(0, 0);
    }

    static string Quote(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";

    static async Task RunRpcAsync(NpgsqlConnection pg, byte[] message, TdsWriter w)
    {
        var r = new TdsReader(message);
        r.Skip((int)r.UInt() - 4);
        int nameLength = r.UShort();
        if (nameLength == 0xFFFF)
        {
            w.Error("Procedure ids are not supported by this stand-in").Done(0x0002, 0);
            return;
        }
        string procedure = r.Chars(nameLength);
        r.UShort();
        var names = new List<string>();
        await using var cmd = new NpgsqlCommand { Connection = pg };
        while (!r.End)
        {
            string name = r.Chars(r.Byte()).TrimStart('@');
            // The parameter's status flags are read and ignored, so output parameters are passed
            // in as plain inputs and never sent back, unlike SQL Server.
            r.Byte();
            names.Add($"{Quote(name)} => ${names.Count + 1}");
            cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Unknown, Value = (object)r.Value() ?? DBNull.Value });
        }
        cmd.CommandText = $"SELECT * FROM {Quote(procedure)}({string.Join(", ", names)})";
        try
        {
            // One transaction a call, so that a procedure whose columns are only known when it runs can
            // hand back a cursor (refcursor), whose rows are then fetched as the result set.
            await using var tx = await pg.BeginTransactionAsync();
            cmd.Transaction = tx;
            var reader = await cmd.ExecuteReaderAsync();
            if (reader.FieldCount == 1 && reader.GetDataTypeName(0) == "refcursor" && await reader.ReadAsync())
            {
                var cursor = reader.GetString(0).Replace("\"", "\"\"");
                await reader.DisposeAsync();
                reader = await new NpgsqlCommand($"FETCH ALL FROM \"{cursor}\"", pg, tx).ExecuteReaderAsync();
            }
            await using (reader)
            {
                if (reader.FieldCount == 1 && reader.GetDataTypeName(0) == "void")
                {
                    w.Done(0, 0);
                }
                else
                {
                    var rows = new List<object[]>();
                    while (await reader.ReadAsync())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    var columns = Enumerable.Range(0, reader.FieldCount)
                        .Select(i => new Column(reader.GetName(i), Type.GetTypeCode(reader.GetFieldType(i)), rows.Any(row => row[i] is string s && s.Length > 4000)))
                        .ToArray();
                    // The reply ends in a plain DONE with no RETURNSTATUS or DONEPROC token,
                    // whereas SQL Server sends both after an RPC.
                    w.ResultSet(columns, rows).Done(0x0010, rows.Count);
                }
            }
            await tx.CommitAsync();
        }
        catch (PostgresException e)
        {
            w.Error(e.MessageText).Done(0x0002, 0);
        }
    }
}

record Column(string Name, TypeCode Type, bool Long);

class TdsReader(byte[] data)
{
    int pos;
    public bool End => pos >= data.Length;
    public void Skip(int n) => pos += n;
    public byte Byte() => data[pos++];
    public int UShort() { pos += 2; return BitConverter.ToUInt16(data, pos - 2); }
    public uint UInt() { pos += 4; return BitConverter.ToUInt32(data, pos - 4); }
    public string Chars(int n) { pos += n * 2; return Encoding.Unicode.GetString(data, pos - n * 2, n * 2); }
    byte[] Take(int n) { pos += n; return data[(pos - n)..pos]; }

    /// <summary>Reads one parameter's TYPE_INFO and value and gives the value as text for PostgreSQL to cast, or null.</summary>
    public string Value()
    {
        byte type = Byte();
        switch (type)
        {
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                {
                    int max = UShort();
                    Skip(5);
                    bool unicode = type == 0xE7 || type == 0xEF;
                    byte[] bytes;
                    if (max == 0xFFFF)
                    {
                        ulong total = BitConverter.ToUInt64(Take(8));
                        if (total == ulong.MaxValue) return null;
                        var all = new MemoryStream();
                        for (uint chunk; (chunk = UInt()) != 0;) all.Write(Take((int)chunk));
                        bytes = all.ToArray();
                    }
                    else
                    {
                        int len = UShort();
                        if (len == 0xFFFF) return null;
                        bytes = Take(len);
                    }
                    return unicode ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
                }
            case 0x26: case 0x6D: case 0x68: case 0x6F:
                {
                    Byte();
                    int len = Byte();
                    if (len == 0) return null;
                    var b = Take(len);
                    return type switch
                    {
                        0x26 => len switch { 1 => b[0].ToString(), 2 => BitConverter.ToInt16(b).ToString(), 4 => BitConverter.ToInt32(b).ToString(), _ => BitConverter.ToInt64(b).ToString() },
                        0x6D => (len == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b)).ToString("R", CultureInfo.InvariantCulture),
                        0x68 => b[0] != 0 ? "true" : "false",
                        _ => len == 4
                            ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2)).ToString("yyyy-MM-dd HH:mm:ss")
                            : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0)).ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    };
                }
            case 0x6C: case 0x6A:
                {
                    Byte();
                    Byte();
                    int scale = Byte();
                    int len = Byte();
                    if (len == 0) return null;
                    bool positive = Byte() == 1;
                    var digits = new BigInteger(Take(len - 1), isUnsigned: true).ToString().PadLeft(scale + 1, '0');
                    return (positive ? "" : "-") + (scale == 0 ? digits : digits[..^scale] + "." + digits[^scale..]);
                }
            default:
                throw new NotSupportedException($"TDS type 0x{type:X2} is not supported by this stand-in");
        }
    }
}

class TdsWriter
{
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly MemoryStream ms = new();
    public byte[] ToArray() => ms.ToArray();
    public TdsWriter Byte(byte b) { ms.WriteByte(b); return this; }
    public TdsWriter Bytes(byte[] b) { ms.Write(b); return this; }
    public TdsWriter UShort(int v) => Bytes(BitConverter.GetBytes((ushort)v));
    public TdsWriter UShortBE(int v) => Byte((byte)(v >> 8)).Byte((byte)v);
    TdsWriter BVarChar(string s) => Byte((byte)s.Length).Bytes(Encoding.Unicode.GetBytes(s));

    public TdsWriter Done(int status, long count) => Byte(0xFD).UShort(status).UShort(0).Bytes(BitConverter.GetBytes(count));

    public TdsWriter Error(string text)
    {
        var body = new TdsWriter().Bytes(BitConverter.GetBytes(50000)).Byte(1).Byte(16)
            .UShort(text.Length).Bytes(Encoding.Unicode.GetBytes(text)).BVarChar("TdsServer").BVarChar("").Bytes(new byte[4]).ToArray();
        return Byte(0xAA).UShort(body.Length).Bytes(body);
    }

    public TdsWriter ResultSet(Column[] columns, List<object[]> rows)
    {
        Byte(0x81).UShort(columns.Length);
        foreach (var c in columns)
        {
            Bytes(new byte[4]).UShort(0x0001);
            // Column types follow the .NET value type, not a declared SQL type: all integers as
            // 8-byte INTN, floats and decimals as 8-byte FLTN, and everything else as nvarchar of
            // 8000 bytes or max.
            switch (c.Type)
            {
                case TypeCode.Int16: case TypeCode.Int32: case TypeCode.Int64: Byte(0x26).Byte(8); break;
                case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal: Byte(0x6D).Byte(8); break;
                case TypeCode.Boolean: Byte(0x68).Byte(1); break;
                case TypeCode.DateTime: Byte(0x6F).Byte(8); break;
                default: Byte(0xE7).UShort(c.Long ? 0xFFFF : 8000).Bytes(Collation); break;
            }
            BVarChar(c.Name);
        }
        foreach (var row in rows)
        {
            Byte(0xD1);
            for (int i = 0; i < columns.Length; i++)
            {
                var v = row[i];
                bool isNull = v is DBNull;
                switch (columns[i].Type)
                {
                    case TypeCode.Int16: case TypeCode.Int32: case TypeCode.Int64:
                        if (isNull) Byte(0); else Byte(8).Bytes(BitConverter.GetBytes(Convert.ToInt64(v)));
                        break;
                    case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
                        if (isNull) Byte(0); else Byte(8).Bytes(BitConverter.GetBytes(Convert.ToDouble(v)));
                        break;
                    case TypeCode.Boolean:
                        if (isNull) Byte(0); else Byte(1).Byte((byte)((bool)v ? 1 : 0));
                        break;
                    case TypeCode.DateTime:
                        if (isNull) { Byte(0); break; }
                        var t = (DateTime)v - new DateTime(1900, 1, 1);
                        Byte(8).Bytes(BitConverter.GetBytes(t.Days)).Bytes(BitConverter.GetBytes((uint)Math.Round((t - TimeSpan.FromDays(t.Days)).TotalMilliseconds * 0.3)));
                        break;
                    default:
                        var bytes = isNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                        if (!columns[i].Long) { if (isNull) UShort(0xFFFF); else UShort(bytes.Length).Bytes(bytes); }
                        else if (isNull) Bytes(BitConverter.GetBytes(ulong.MaxValue));
                        else
                        {
                            Bytes(BitConverter.GetBytes((ulong)bytes.Length));
                            if (bytes.Length > 0) Bytes(BitConverter.GetBytes(bytes.Length)).Bytes(bytes);
                            Bytes(new byte[4]);
                        }
                        break;
                }
            }
        }
        return this;
    }
}
