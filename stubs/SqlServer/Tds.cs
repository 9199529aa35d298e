// Stand-in for Microsoft SQL Server: the TDS framing, tokens and value codecs that the service's
// System.Data.SqlClient uses (see Program.cs).
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>Reads whole TDS messages (one or more packets up to EOM) and writes them back in packets.</summary>
class TdsStream
{
    readonly Stream stream;
    public int PacketSize = 4096;

    public TdsStream(Stream stream) { this.stream = stream; }

    /// <summary>The next message's type and payload, or null when the client has gone.</summary>
    public (byte Type, byte[] Payload)? ReadMessage()
    {
        var payload = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            if (!ReadExactly(header, 8)) return null;
            int length = (header[2] << 8) | header[3];
            var body = new byte[length - 8];
            if (!ReadExactly(body, body.Length)) return null;
            payload.Write(body);
            // Only the end-of-message bit of the status byte is read. The reset-connection bit
            // that SqlClient sets on a reused pooled connection is ignored, whereas SQL Server
            // resets the session's state.
            if ((header[1] & 0x01) != 0) return (header[0], payload.ToArray());
        }
    }

    bool ReadExactly(byte[] buffer, int count)
    {
        int read = 0;
        while (read < count)
        {
            int n = stream.Read(buffer, read, count - read);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }

    public void WriteMessage(byte type, byte[] payload)
    {
        int max = PacketSize - 8, offset = 0;
        byte packetId = 1;
        do
        {
            int n = Math.Min(max, payload.Length - offset);
            bool last = offset + n >= payload.Length;
            // The SPID field is always 0 here; SQL Server puts the session's process id in every
            // packet header.
            var header = new byte[] { type, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, packetId++, 0 };
            stream.Write(header);
            stream.Write(payload, offset, n);
            offset += n;
        } while (offset < payload.Length);
        stream.Flush();
    }
}

/// <summary>A little-endian cursor over a received message.</summary>
class TdsReader
{
    public readonly byte[] Data;
    public int Pos;
    public TdsReader(byte[] data, int pos = 0) { Data = data; Pos = pos; }
    public bool End => Pos >= Data.Length;
    public byte Byte() => Data[Pos++];
    public ushort UShort() { var v = BitConverter.ToUInt16(Data, Pos); Pos += 2; return v; }
    public int Int() { var v = BitConverter.ToInt32(Data, Pos); Pos += 4; return v; }
    public uint UInt() { var v = BitConverter.ToUInt32(Data, Pos); Pos += 4; return v; }
    public ulong ULong() { var v = BitConverter.ToUInt64(Data, Pos); Pos += 8; return v; }
    public byte[] Bytes(int n) { var b = Data.AsSpan(Pos, n).ToArray(); Pos += n; return b; }
    public string Unicode(int chars) { var s = Encoding.Unicode.GetString(Data, Pos, chars * 2); Pos += chars * 2; return s; }
    public string BVarChar() => Unicode(Byte());
}

/// <summary>
/// A column's TDS type: the types ForPostgres sends in COLMETADATA, which SqlBulkCopy sends back
/// for its rows (decimal as NUMERICN), and those of the service's RPC parameters (NTEXT for a
/// long sp_executesql text).
/// </summary>
class TdsType
{
    public byte Code;
    public int MaxLength;
    public byte Precision, Scale;

    public const byte IntN = 0x26, BitN = 0x68, FloatN = 0x6D, DateTimeN = 0x6F, DecimalN = 0x6A, NumericN = 0x6C, DateN = 0x28, NVarChar = 0xE7, NText = 0x63;

    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    /// <summary>Reads a TYPE_INFO.</summary>
    public static TdsType Read(TdsReader r)
    {
        var t = new TdsType { Code = r.Byte() };
        switch (t.Code)
        {
            case IntN: case BitN: case FloatN: case DateTimeN:
                t.MaxLength = r.Byte(); break;
            case DecimalN: case NumericN:
                t.MaxLength = r.Byte(); t.Precision = r.Byte(); t.Scale = r.Byte(); break;
            case DateN: break;
            case NVarChar:
                t.MaxLength = r.UShort(); r.Bytes(5); break;
            case NText:
                t.MaxLength = r.Int(); r.Bytes(5); break;
            // Any other TYPE_INFO, such as varbinary, uniqueidentifier or datetime2, throws and
            // ends the session, whereas SQL Server accepts every TDS type.
            default: throw new NotSupportedException($"TDS type 0x{t.Code:X2}");
        }
        return t;
    }

    /// <summary>Reads one value of this type (RPC parameter or bulk row); DBNull for NULL.</summary>
    public object ReadValue(TdsReader r)
    {
        byte[] raw;
        if (Code == NVarChar && MaxLength == 0xFFFF) raw = ReadPlp(r);
        else if (Code == NText)
        {
            int length = r.Int();
            raw = length == -1 ? null : r.Bytes(length);
        }
        else if (Code == NVarChar)
        {
            int length = r.UShort();
            raw = length == 0xFFFF ? null : r.Bytes(length);
        }
        else
        {
            int length = r.Byte();
            raw = length == 0 ? null : r.Bytes(length);
        }
        return raw == null ? DBNull.Value : Decode(raw);
    }

    static byte[] ReadPlp(TdsReader r)
    {
        ulong total = r.ULong();
        if (total == ulong.MaxValue) return null;
        var data = new MemoryStream();
        for (int chunk = r.Int(); chunk != 0; chunk = r.Int()) data.Write(r.Bytes(chunk));
        return data.ToArray();
    }

    object Decode(byte[] b)
    {
        switch (Code)
        {
            case IntN: return b.Length switch { 1 => (object)b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) };
            case BitN: return b[0] != 0;
            case FloatN: return b.Length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
            case DateTimeN: return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0));
            case DecimalN: case NumericN:
                var magnitude = new BigInteger(b.AsSpan(1), isUnsigned: true);
                var value = (decimal)magnitude / (decimal)BigInteger.Pow(10, Scale);
                return b[0] == 1 ? value : -value;
            case DateN: return new DateTime(1, 1, 1).AddDays(b[0] | (b[1] << 8) | (b[2] << 16));
            default: return Encoding.Unicode.GetString(b);
        }
    }

    /// <summary>The TDS type that a PostgreSQL result column is sent as.</summary>
    public static TdsType ForPostgres(string pgType, int? size, int? precision, int? scale) => pgType switch
    {
        "smallint" => new TdsType { Code = IntN, MaxLength = 2 },
        "integer" => new TdsType { Code = IntN, MaxLength = 4 },
        "bigint" => new TdsType { Code = IntN, MaxLength = 8 },
        "boolean" => new TdsType { Code = BitN, MaxLength = 1 },
        "real" => new TdsType { Code = FloatN, MaxLength = 4 },
        "double precision" => new TdsType { Code = FloatN, MaxLength = 8 },
        "numeric" => new TdsType { Code = DecimalN, MaxLength = 17, Precision = (byte)(precision is > 0 and <= 38 ? precision : 38), Scale = (byte)(precision is > 0 and <= 38 ? scale ?? 0 : 6) },
        "timestamp without time zone" or "timestamp with time zone" => new TdsType { Code = DateTimeN, MaxLength = 8 },
        "date" => new TdsType { Code = DateN },
        "character varying" or "character" when size is > 0 and <= 4000 => new TdsType { Code = NVarChar, MaxLength = size.Value * 2 },
        _ => new TdsType { Code = NVarChar, MaxLength = 0xFFFF },
    };

    public void WriteTypeInfo(BinaryWriter w)
    {
        w.Write(Code);
        switch (Code)
        {
            case IntN: case BitN: case FloatN: case DateTimeN: w.Write((byte)MaxLength); break;
            case DecimalN: w.Write((byte)MaxLength); w.Write(Precision); w.Write(Scale); break;
            case DateN: break;
            case NVarChar: w.Write((ushort)MaxLength); w.Write(Collation); break;
        }
    }

    /// <summary>Writes one value of a type made by ForPostgres.</summary>
    public void WriteValue(BinaryWriter w, object value)
    {
        bool isNull = value == null || value is DBNull;
        switch (Code)
        {
            case IntN:
                if (isNull) { w.Write((byte)0); break; }
                w.Write((byte)MaxLength);
                if (MaxLength == 2) w.Write(Convert.ToInt16(value)); else if (MaxLength == 4) w.Write(Convert.ToInt32(value)); else w.Write(Convert.ToInt64(value));
                break;
            case BitN:
                if (isNull) { w.Write((byte)0); break; }
                w.Write((byte)1); w.Write((byte)(Convert.ToBoolean(value) ? 1 : 0));
                break;
            case FloatN:
                if (isNull) { w.Write((byte)0); break; }
                w.Write((byte)MaxLength);
                if (MaxLength == 4) w.Write(Convert.ToSingle(value)); else w.Write(Convert.ToDouble(value));
                break;
            case DecimalN:
                if (isNull) { w.Write((byte)0); break; }
                decimal dec = Math.Round(Convert.ToDecimal(value), Scale);
                var unscaled = BigInteger.Abs(new BigInteger(dec * (decimal)BigInteger.Pow(10, Scale)));
                var bytes = new byte[16];
                unscaled.TryWriteBytes(bytes, out _, isUnsigned: true);
                w.Write((byte)17); w.Write((byte)(dec < 0 ? 0 : 1)); w.Write(bytes);
                break;
            case DateTimeN:
                if (isNull) { w.Write((byte)0); break; }
                var dt = value is DateTimeOffset dto ? dto.DateTime : Convert.ToDateTime(value);
                var since = dt - new DateTime(1900, 1, 1);
                w.Write((byte)8); w.Write((int)Math.Floor(since.TotalDays));
                w.Write((uint)Math.Round((dt.TimeOfDay.Ticks / (double)TimeSpan.TicksPerMillisecond) * 0.3));
                break;
            case DateN:
                if (isNull) { w.Write((byte)0); break; }
                int days = (int)((value is DateOnly d ? d.ToDateTime(TimeOnly.MinValue) : Convert.ToDateTime(value)) - DateTime.MinValue).TotalDays;
                w.Write((byte)3); w.Write((byte)days); w.Write((byte)(days >> 8)); w.Write((byte)(days >> 16));
                break;
            case NVarChar:
                string text = isNull ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                if (MaxLength != 0xFFFF)
                {
                    if (text == null) { w.Write((ushort)0xFFFF); break; }
                    var data = Encoding.Unicode.GetBytes(text);
                    w.Write((ushort)data.Length); w.Write(data);
                }
                else
                {
                    if (text == null) { w.Write(ulong.MaxValue); break; }
                    var data = Encoding.Unicode.GetBytes(text);
                    w.Write((ulong)data.Length);
                    if (data.Length > 0) { w.Write(data.Length); w.Write(data); }
                    w.Write(0);
                }
                break;
        }
    }
}

/// <summary>Builds a tabular-result message token by token.</summary>
class TokenWriter
{
    readonly MemoryStream buffer = new();
    public readonly BinaryWriter W;
    public TokenWriter() { W = new BinaryWriter(buffer, Encoding.Unicode); }
    public byte[] ToArray() => buffer.ToArray();

    public const ushort DoneFinal = 0, DoneMore = 1, DoneError = 2, DoneCount = 0x10, DoneAttention = 0x20;
    public const ushort CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5;

    void BVarChar(string s) { W.Write((byte)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        var body = new MemoryStream();
        var bw = new BinaryWriter(body);
        bw.Write(type);
        bw.Write((byte)newValue.Length); bw.Write(Encoding.Unicode.GetBytes(newValue));
        bw.Write((byte)oldValue.Length); bw.Write(Encoding.Unicode.GetBytes(oldValue));
        W.Write((byte)0xE3); W.Write((ushort)body.Length); W.Write(body.ToArray());
    }

    public void CollationChange()
    {
        W.Write((byte)0xE3); W.Write((ushort)(3 + TdsType.Collation.Length));
        W.Write((byte)7); W.Write((byte)TdsType.Collation.Length); W.Write(TdsType.Collation); W.Write((byte)0);
    }

    public void LoginAck()
    {
        const string program = "Microsoft SQL Server";
        W.Write((byte)0xAD); W.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
        // TDS 7.4 is acknowledged whatever version the client asked for, whereas SQL Server
        // answers with the version both sides support.
        W.Write((byte)1); W.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        BVarChar(program);
        W.Write(new byte[] { 15, 0, 0x07, 0xD0 });
    }

    public void ColMetadata(IList<(string Name, TdsType Type)> columns)
    {
        W.Write((byte)0x81); W.Write((ushort)columns.Count);
        foreach (var (name, type) in columns)
        {
            W.Write(0u); W.Write((ushort)0x0005);
            type.WriteTypeInfo(W);
            BVarChar(name);
        }
    }

    public void Row(IList<(string Name, TdsType Type)> columns, object[] values)
    {
        W.Write((byte)0xD1);
        for (int i = 0; i < columns.Count; i++) columns[i].Type.WriteValue(W, values[i]);
    }

    public void Error(int number, string message, string server)
    {
        var body = new MemoryStream();
        var bw = new BinaryWriter(body);
        // Severity is always 16 and state 1, the line number is always 1 and no procedure name is
        // given. SQL Server reports the error's own values.
        bw.Write(number); bw.Write((byte)1); bw.Write((byte)16);
        bw.Write((ushort)message.Length); bw.Write(Encoding.Unicode.GetBytes(message));
        bw.Write((byte)server.Length); bw.Write(Encoding.Unicode.GetBytes(server));
        bw.Write((byte)0); bw.Write(1);
        W.Write((byte)0xAA); W.Write((ushort)body.Length); W.Write(body.ToArray());
    }

    public void ReturnStatus(int value) { W.Write((byte)0x79); W.Write(value); }

    public void Done(byte token, ushort status, ushort curCmd, long count)
    {
        W.Write(token); W.Write(status); W.Write(curCmd); W.Write(count);
    }
}
