// Stand-in for SQL Server: the TDS 7.4 wire format, the part that SqlClient uses.
// Reads the client's messages and writes the server's tokens; the SQL itself runs on PostgreSQL.
using System.Text;

/// <summary>
/// Frames TDS messages both ways. ReadMessage joins the packets of one client message, each with an
/// 8-byte header, until a packet has the end-of-message status bit set. Send splits a reply into
/// packets of at most PacketSize bytes. TdsReader decodes values from a joined body, and TdsWriter
/// collects tokens in a MemoryStream that a caller hands to Send.
/// </summary>
static class Tds
{
    public const byte Batch = 1, Rpc = 3, Reply = 4, Attention = 6, Login7 = 16, PreLogin = 18;
    public const int PacketSize = 4096;

    public static byte[] ReadMessage(Stream s, out byte type)
    {
        var body = new MemoryStream();
        type = 0;
        while (true)
        {
            var head = ReadExact(s, 8);
            if (head == null) return null;
            type = head[0];
            int len = (head[2] << 8) | head[3];
            var part = ReadExact(s, len - 8);
            if (part == null) return null;
            body.Write(part, 0, part.Length);
            if ((head[1] & 1) != 0) return body.ToArray();
        }
    }

    static byte[] ReadExact(Stream s, int n)
    {
        var b = new byte[n];
        int got = 0;
        while (got < n)
        {
            int r = s.Read(b, got, n - got);
            if (r <= 0) return null;
            got += r;
        }
        return b;
    }

    public static void Send(Stream s, byte type, byte[] data)
    {
        int pos = 0; byte id = 1;
        do
        {
            int n = Math.Min(PacketSize - 8, data.Length - pos);
            bool last = pos + n >= data.Length;
            var p = new byte[n + 8];
            p[0] = type; p[1] = (byte)(last ? 1 : 0);
            p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8);
            // Header bytes 4 and 5, the SPID, stay zero in every packet here, whereas SQL Server
            // puts the session's process id in each reply header.
            p[6] = id++;
            Array.Copy(data, pos, p, 8, n);
            s.Write(p, 0, p.Length);
            pos += n;
        } while (pos < data.Length);
        s.Flush();
    }
}

/// <summary>Reads the values of a client message.</summary>
class TdsReader
{
    readonly byte[] b; public int Pos;
    public TdsReader(byte[] data, int pos = 0) { b = data; Pos = pos; }
    public bool More => Pos < b.Length;
    public byte U8() => b[Pos++];
    public ushort U16() { var v = BitConverter.ToUInt16(b, Pos); Pos += 2; return v; }
    public uint U32() { var v = BitConverter.ToUInt32(b, Pos); Pos += 4; return v; }
    public ulong U64() { var v = BitConverter.ToUInt64(b, Pos); Pos += 8; return v; }
    public byte[] Bytes(int n) { var v = new byte[n]; Array.Copy(b, Pos, v, 0, n); Pos += n; return v; }
    public string Chars(int n) { var v = Encoding.Unicode.GetString(b, Pos, n * 2); Pos += n * 2; return v; }
    public string Rest() => Encoding.Unicode.GetString(b, Pos, b.Length - Pos);
    public void SkipAllHeaders() { Pos += (int)BitConverter.ToUInt32(b, Pos); }

    /// <summary>One RPC parameter value of the given TYPE_INFO, as a .NET value (DBNull for NULL).</summary>
    public object TypedValue()
    {
        byte t = U8();
        switch (t)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24: // INTN BITN FLTN DATETIMN MONEYN GUID
                {
                    U8(); int n = U8();
                    if (n == 0) return DBNull.Value;
                    var v = Bytes(n);
                    if (t == 0x26) return n == 1 ? v[0] : n == 2 ? BitConverter.ToInt16(v) : n == 4 ? BitConverter.ToInt32(v) : (object)BitConverter.ToInt64(v);
                    if (t == 0x68) return v[0] != 0;
                    if (t == 0x6D) return n == 4 ? BitConverter.ToSingle(v) : (object)BitConverter.ToDouble(v);
                    if (t == 0x24) return new Guid(v);
                    if (t == 0x6E) return (n == 4 ? BitConverter.ToInt32(v) : ((long)BitConverter.ToInt32(v) << 32) | BitConverter.ToUInt32(v, 4)) / 10000m;
                    if (n == 4) return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(v)).AddMinutes(BitConverter.ToUInt16(v, 2));
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) * 10 / 3.0));
                }
            case 0x6A: case 0x6C: // DECIMALN NUMERICN
                {
                    U8(); U8(); int scale = U8(); int n = U8();
                    if (n == 0) return DBNull.Value;
                    int sign = U8(); var mag = Bytes(n - 1);
                    var big = new System.Numerics.BigInteger(mag, isUnsigned: true);
                    var d = (decimal)big / (decimal)System.Numerics.BigInteger.Pow(10, scale);
                    return sign == 1 ? d : -d;
                }
            case 0x28: // DATEN
                {
                    int n = U8(); if (n == 0) return DBNull.Value;
                    var v = Bytes(3);
                    return DateTime.MinValue.AddDays(v[0] | v[1] << 8 | v[2] << 16);
                }
            case 0x2A: // DATETIME2N
                {
                    int scale = U8(); int n = U8(); if (n == 0) return DBNull.Value;
                    var v = Bytes(n); long units = 0;
                    for (int i = n - 4; i >= 0; i--) units = units << 8 | v[i];
                    int days = v[n - 3] | v[n - 2] << 8 | v[n - 1] << 16;
                    return DateTime.MinValue.AddDays(days).AddTicks(units * (long)Math.Pow(10, 7 - scale));
                }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD: // NVARCHAR NCHAR VARCHAR CHAR VARBINARY BINARY
                {
                    int max = U16();
                    if (t != 0xA5 && t != 0xAD) Bytes(5);
                    byte[] raw;
                    if (max == 0xFFFF) raw = Plp();
                    else { int n = U16(); raw = n == 0xFFFF ? null : Bytes(n); }
                    if (raw == null) return DBNull.Value;
                    if (t == 0xA5 || t == 0xAD) return raw;
                    return t == 0xE7 || t == 0xEF ? Encoding.Unicode.GetString(raw) : Encoding.Latin1.GetString(raw);
                }
            case 0x63: case 0x23: // NTEXT TEXT
                {
                    U32(); Bytes(5); U8(); int n = (int)U32();
                    var raw = Bytes(n);
                    return t == 0x63 ? Encoding.Unicode.GetString(raw) : Encoding.Latin1.GetString(raw);
                }
            case 0xF1: // XML
                {
                    if (U8() != 0) { Bytes(U8() * 2); Bytes(U8() * 2); Bytes(U16() * 2); }
                    var raw = Plp();
                    return raw == null ? DBNull.Value : Encoding.Unicode.GetString(raw);
                }
            default:
                // Types outside these cases fail here, such as TIME and DATETIMEOFFSET, which SQL
                // Server accepts as RPC parameters.
                throw new NotSupportedException("parameter type 0x" + t.ToString("x2"));
        }
    }

    byte[] Plp()
    {
        ulong total = U64();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        while (true)
        {
            int n = (int)U32();
            if (n == 0) return ms.ToArray();
            ms.Write(b, Pos, n); Pos += n;
        }
    }
}

/// <summary>Writes the server's tokens.</summary>
class TdsWriter
{
    public readonly MemoryStream Out = new MemoryStream();
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public void U8(int v) => Out.WriteByte((byte)v);
    public void U16(int v) { U8(v); U8(v >> 8); }
    public void U32(long v) { U16((int)v); U16((int)(v >> 16)); }
    public void U64(long v) { U32(v); U32(v >> 32); }
    public void Raw(byte[] v) => Out.Write(v, 0, v.Length);
    public void BVarChar(string s) { U8(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { U16(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }

    /// <summary>A token whose body starts with its own 2-byte length.</summary>
    public void Sized(byte token, Action<TdsWriter> body)
    {
        var w = new TdsWriter(); body(w);
        U8(token); U16((int)w.Out.Length); Raw(w.Out.ToArray());
    }

    public void EnvChange(int type, string now, string old) =>
        Sized(0xE3, w => { w.U8(type); w.BVarChar(now); w.BVarChar(old); });

    public void LoginAck(string database)
    {
        EnvChange(1, database, "master");
        Sized(0xE3, w => { w.U8(7); w.U8(5); w.Raw(Collation); w.U8(0); });
        EnvChange(4, Tds.PacketSize.ToString(), Tds.PacketSize.ToString());
        Sized(0xAD, w =>
        {
            w.U8(1); w.Raw(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.BVarChar("Microsoft SQL Server"); w.Raw(new byte[] { 11, 0, 0, 0 });
        });
        Done(0xFD, 0, 0, 0);
    }

    public void Error(string message, int number = 50000)
    {
        Sized(0xAA, w =>
        {
            w.U32(number); w.U8(1); w.U8(16);
            w.UsVarChar(message.Length > 4000 ? message.Substring(0, 4000) : message);
            w.BVarChar("127.0.0.1"); w.BVarChar(""); w.U32(1);
        });
    }

    /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF). Status: 1 more, 2 error, 0x10 count, 0x20 attention.</summary>
    public void Done(int token, int status, int curCmd, long count)
    {
        U8(token); U16(status); U16(curCmd); U64(count);
    }

    public void ReturnStatus(int value) { U8(0x79); U32(value); }

    public void ReturnValue(int ordinal, string name, object value)
    {
        U8(0xAC); U16(ordinal); BVarChar(name); U8(1); U32(0); U16(0);
        var col = new Column { Kind = value is int || value is long ? ColKind.Int : ColKind.Text };
        col.WriteTypeInfo(this);
        col.WriteValue(this, value);
    }

    public void Result(ResultSet r)
    {
        U8(0x81); U16(r.Columns.Count);
        foreach (var c in r.Columns) { U32(0); U16(c.Nullable); c.WriteTypeInfo(this); BVarChar(c.Name); }
        foreach (var row in r.Rows)
        {
            U8(0xD1);
            for (int i = 0; i < row.Length; i++) r.Columns[i].WriteValue(this, row[i]);
        }
    }
}

enum ColKind { Int, Long, Decimal, Float, DateTime, Bit, Text }

class Column
{
    public string Name = "";
    public ColKind Kind;
    public int Scale;
    public int Nullable = 1;

    public static ColKind KindOf(Type t)
    {
        if (t == typeof(int) || t == typeof(short) || t == typeof(byte)) return ColKind.Int;
        if (t == typeof(long)) return ColKind.Long;
        if (t == typeof(decimal)) return ColKind.Decimal;
        if (t == typeof(double) || t == typeof(float)) return ColKind.Float;
        if (t == typeof(DateTime) || t == typeof(DateOnly) || t == typeof(DateTimeOffset)) return ColKind.DateTime;
        if (t == typeof(bool)) return ColKind.Bit;
        return ColKind.Text;
    }

    public void WriteTypeInfo(TdsWriter w)
    {
        switch (Kind)
        {
            case ColKind.Int: w.U8(0x26); w.U8(4); break;
            case ColKind.Long: w.U8(0x26); w.U8(8); break;
            case ColKind.Decimal: w.U8(0x6A); w.U8(17); w.U8(38); w.U8(Scale); break;
            case ColKind.Float: w.U8(0x6D); w.U8(8); break;
            case ColKind.DateTime: w.U8(0x6F); w.U8(8); break;
            case ColKind.Bit: w.U8(0x68); w.U8(1); break;
            // Every text column is declared as nvarchar(max) with one fixed collation, where SQL
            // Server declares each column's own type and length.
            default: w.U8(0xE7); w.U16(0xFFFF); w.Raw(TdsWriter.Collation); break;
        }
    }

    public void WriteValue(TdsWriter w, object v)
    {
        bool isNull = v == null || v is DBNull;
        switch (Kind)
        {
            case ColKind.Int: if (isNull) w.U8(0); else { w.U8(4); w.U32(Convert.ToInt32(v)); } break;
            case ColKind.Long: if (isNull) w.U8(0); else { w.U8(8); w.U64(Convert.ToInt64(v)); } break;
            case ColKind.Float: if (isNull) w.U8(0); else { w.U8(8); w.Raw(BitConverter.GetBytes(Convert.ToDouble(v))); } break;
            case ColKind.Bit: if (isNull) w.U8(0); else { w.U8(1); w.U8((bool)v ? 1 : 0); } break;
            case ColKind.DateTime:
                if (isNull) { w.U8(0); break; }
                {
                    var d = v is DateOnly o ? o.ToDateTime(TimeOnly.MinValue) : v is DateTimeOffset f ? f.DateTime : (DateTime)v;
                    var since = d - new DateTime(1900, 1, 1);
                    int days = (int)Math.Floor(since.TotalDays);
                    w.U8(8); w.U32(days); w.U32((long)Math.Round((since - TimeSpan.FromDays(days)).TotalMilliseconds * 0.3));
                }
                break;
            case ColKind.Decimal:
                if (isNull) { w.U8(0); break; }
                {
                    var d = Math.Round(Convert.ToDecimal(v), Scale);
                    var bits = decimal.GetBits(d); int s = (bits[3] >> 16) & 0xFF;
                    var big = (new System.Numerics.BigInteger((uint)bits[2]) << 64) | (new System.Numerics.BigInteger((uint)bits[1]) << 32) | (uint)bits[0];
                    big *= System.Numerics.BigInteger.Pow(10, Scale - s);
                    var mag = new byte[16]; big.TryWriteBytes(mag, out _, isUnsigned: true);
                    w.U8(17); w.U8(d < 0 ? 0 : 1); w.Raw(mag);
                }
                break;
            default:
                if (isNull) { w.U64(-1); break; }
                {
                    var bytes = Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                    w.U64(bytes.Length);
                    if (bytes.Length > 0) { w.U32(bytes.Length); w.Raw(bytes); }
                    w.U32(0);
                }
                break;
        }
    }
}

class ResultSet
{
    public List<Column> Columns = new List<Column>();
    public List<object[]> Rows = new List<object[]>();
}
