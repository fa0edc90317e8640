// Stand-in for SQL Server: TDS tokens written and parameter values read (see Program.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    public enum ColType { TinyInt, SmallInt, Int, BigInt, Bit, Float, Decimal, DateTime, Guid, NVarChar, VarBinary }

    public class Column
    {
        public string Name;
        public ColType Type;
        /// <summary>Characters for nvarchar, bytes for varbinary; -1 is (max).</summary>
        public int Length = -1;
        public byte Precision = 18, Scale;
    }

    /// <summary>A whole result set, values already of the .NET type that the column's type gives.</summary>
    public class ResultSet
    {
        public List<Column> Columns = new List<Column>();
        public List<object[]> Rows = new List<object[]>();
    }

    public class StatementResult
    {
        public ResultSet Set;
        public bool HasCount;
        public long RowCount;
    }

    /// <summary>An error as SQL Server numbers it; it goes to the client as an ERROR token.</summary>
    public class SqlError : Exception
    {
        public int Number;
        public byte Class;

        public SqlError(int number, string message, byte errorClass = 16) : base(message)
        {
            Number = number;
            Class = errorClass;
        }
    }

    public class TokenWriter
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
        static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

        readonly MemoryStream buffer = new MemoryStream();

        public byte[] ToArray() { return buffer.ToArray(); }
        public void Byte(byte b) { buffer.WriteByte(b); }
        public void Bytes(byte[] b) { buffer.Write(b, 0, b.Length); }
        public void UInt16(ushort v) { Bytes(BitConverter.GetBytes(v)); }
        public void Int32(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void Int64(long v) { Bytes(BitConverter.GetBytes(v)); }

        public void BVarChar(string s)
        {
            s = s ?? "";
            Byte((byte)s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        public void UsVarChar(string s)
        {
            s = s ?? "";
            UInt16((ushort)s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            TokenWriter body = new TokenWriter();
            body.Byte(type);
            body.BVarChar(newValue);
            body.BVarChar(oldValue);
            Token(0xE3, body);
        }

        public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
        {
            TokenWriter body = new TokenWriter();
            body.Byte(type);
            body.Byte((byte)newValue.Length);
            body.Bytes(newValue);
            body.Byte((byte)oldValue.Length);
            body.Bytes(oldValue);
            Token(0xE3, body);
        }

        public void EnvChangeCollation()
        {
            EnvChangeBytes(7, Collation, new byte[0]);
        }

        void Token(byte token, TokenWriter body)
        {
            byte[] b = body.ToArray();
            Byte(token);
            UInt16((ushort)b.Length);
            Bytes(b);
        }

        public void Error(int number, byte errorClass, string message)
        {
            TokenWriter body = new TokenWriter();
            body.Int32(number);
            // State, server name, procedure name and line number are fixed values here; SQL Server
            // fills them from where the error was raised.
            body.Byte(1);
            body.Byte(errorClass);
            body.UsVarChar(message);
            body.BVarChar("127.0.0.1");
            body.BVarChar("");
            body.Int32(1);
            Token(0xAA, body);
        }

        public void Done(byte token, ushort status, ushort command, long rowCount)
        {
            Byte(token);
            UInt16(status);
            UInt16(command);
            Int64(rowCount);
        }

        public void Result(ResultSet set)
        {
            Byte(0x81);
            UInt16((ushort)set.Columns.Count);
            foreach (Column c in set.Columns)
            {
                // User type is always 0 and every column is flagged nullable; SQL Server reports
                // each column's own user type and nullability.
                Int32(0);       // user type
                UInt16(0x0009); // nullable, updatable unknown
                TypeInfo(c);
                BVarChar(c.Name);
            }
            foreach (object[] row in set.Rows)
            {
                Byte(0xD1);
                for (int i = 0; i < row.Length; i++)
                    Value(set.Columns[i], row[i]);
            }
        }

        void TypeInfo(Column c)
        {
            switch (c.Type)
            {
                case ColType.TinyInt: Byte(0x26); Byte(1); break;
                case ColType.SmallInt: Byte(0x26); Byte(2); break;
                case ColType.Int: Byte(0x26); Byte(4); break;
                case ColType.BigInt: Byte(0x26); Byte(8); break;
                case ColType.Bit: Byte(0x68); Byte(1); break;
                case ColType.Float: Byte(0x6D); Byte(8); break;
                // Decimals always go out with a length of 17 bytes, whatever their precision; SQL
                // Server sizes them by precision as 5, 9, 13 or 17 bytes.
                case ColType.Decimal: Byte(0x6A); Byte(17); Byte(c.Precision); Byte(c.Scale); break;
                case ColType.DateTime: Byte(0x6F); Byte(8); break;
                case ColType.Guid: Byte(0x24); Byte(16); break;
                case ColType.NVarChar:
                    Byte(0xE7);
                    UInt16(c.Length < 0 || c.Length > 4000 ? (ushort)0xFFFF : (ushort)(c.Length * 2));
                    // Every nvarchar column is announced with this one collation, where SQL Server
                    // sends each column's own collation.
                    Bytes(Collation);
                    break;
                case ColType.VarBinary:
                    Byte(0xA5);
                    UInt16(c.Length < 0 || c.Length > 8000 ? (ushort)0xFFFF : (ushort)c.Length);
                    break;
            }
        }

        void Value(Column c, object v)
        {
            bool isNull = v == null || v is DBNull;
            switch (c.Type)
            {
                case ColType.TinyInt:
                case ColType.SmallInt:
                case ColType.Int:
                case ColType.BigInt:
                    if (isNull) { Byte(0); break; }
                    long n = Convert.ToInt64(v);
                    if (c.Type == ColType.TinyInt) { Byte(1); Byte((byte)n); }
                    else if (c.Type == ColType.SmallInt) { Byte(2); UInt16((ushort)(short)n); }
                    else if (c.Type == ColType.Int) { Byte(4); Int32((int)n); }
                    else { Byte(8); Int64(n); }
                    break;
                case ColType.Bit:
                    if (isNull) { Byte(0); break; }
                    Byte(1);
                    Byte((byte)(Convert.ToBoolean(v) ? 1 : 0));
                    break;
                case ColType.Float:
                    if (isNull) { Byte(0); break; }
                    Byte(8);
                    Bytes(BitConverter.GetBytes(Convert.ToDouble(v)));
                    break;
                case ColType.Decimal:
                    if (isNull) { Byte(0); break; }
                    Byte(17);
                    WriteDecimal((decimal)v, c.Scale);
                    break;
                case ColType.DateTime:
                    if (isNull) { Byte(0); break; }
                    DateTime d = (DateTime)v;
                    Byte(8);
                    Int32((d.Date - SqlEpoch).Days);
                    Int32((int)Math.Round((d - d.Date).TotalMilliseconds * 0.3));
                    break;
                case ColType.Guid:
                    if (isNull) { Byte(0); break; }
                    Byte(16);
                    Bytes(((Guid)v).ToByteArray());
                    break;
                case ColType.NVarChar:
                    WriteVariable(c.Length < 0 || c.Length > 4000, isNull ? null : Encoding.Unicode.GetBytes((string)v));
                    break;
                case ColType.VarBinary:
                    WriteVariable(c.Length < 0 || c.Length > 8000, isNull ? null : (byte[])v);
                    break;
            }
        }

        void WriteDecimal(decimal value, byte scale)
        {
            value = Math.Round(value, scale, MidpointRounding.AwayFromZero);
            Byte((byte)(value < 0 ? 0 : 1));
            decimal magnitude = Math.Abs(value);
            for (int i = 0; i < scale; i++)
                magnitude *= 10;
            int[] bits = decimal.GetBits(decimal.Truncate(magnitude));
            Int32(bits[0]);
            Int32(bits[1]);
            Int32(bits[2]);
            Int32(0);
        }

        void WriteVariable(bool plp, byte[] data)
        {
            if (!plp)
            {
                if (data == null) { UInt16(0xFFFF); return; }
                UInt16((ushort)data.Length);
                Bytes(data);
                return;
            }
            // Partially length-prefixed: total length, chunks, a zero chunk to close.
            if (data == null) { Int64(-1); return; }
            Int64(data.Length);
            if (data.Length > 0)
            {
                Int32(data.Length);
                Bytes(data);
            }
            Int32(0);
        }
    }

    /// <summary>Reads an RPC request's parameters.</summary>
    public class TdsReader
    {
        static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);
        readonly byte[] data;
        int pos;

        public TdsReader(byte[] data, int start)
        {
            this.data = data;
            pos = start;
        }

        public bool End { get { return pos >= data.Length; } }
        public byte Peek() { return data[pos]; }
        public byte Byte() { return data[pos++]; }
        public ushort UInt16() { ushort v = BitConverter.ToUInt16(data, pos); pos += 2; return v; }
        public int Int32() { int v = BitConverter.ToInt32(data, pos); pos += 4; return v; }
        public long Int64() { long v = BitConverter.ToInt64(data, pos); pos += 8; return v; }

        public byte[] Take(int n)
        {
            byte[] b = new byte[n];
            Buffer.BlockCopy(data, pos, b, 0, n);
            pos += n;
            return b;
        }

        public string Unicode(int chars)
        {
            string s = Encoding.Unicode.GetString(data, pos, chars * 2);
            pos += chars * 2;
            return s;
        }

        /// <summary>Reads a TYPE_INFO and the value after it.</summary>
        public object TypedValue()
        {
            byte type = Byte();
            switch (type)
            {
                case 0x1F: return null;
                case 0x30: return (int)Byte();
                case 0x32: return Byte() != 0;
                case 0x34: return (int)BitConverter.ToInt16(Take(2), 0);
                case 0x38: return Int32();
                case 0x7F: return Int64();
                case 0x3B: return (double)BitConverter.ToSingle(Take(4), 0);
                case 0x3E: return BitConverter.ToDouble(Take(8), 0);
                case 0x3D: return DateTimeValue(8);
                case 0x3A: return DateTimeValue(4);
                case 0x3C: return MoneyValue(8);
                case 0x7A: return MoneyValue(4);
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x6D: // FLTN
                case 0x6E: // MONEYN
                case 0x6F: // DATETIMN
                case 0x24: // GUID
                    {
                        Byte();
                        int len = Byte();
                        if (len == 0)
                            return null;
                        switch (type)
                        {
                            case 0x26:
                                return len == 1 ? (object)(int)Byte() : len == 2 ? (object)(int)BitConverter.ToInt16(Take(2), 0)
                                    : len == 4 ? (object)Int32() : (object)Int64();
                            case 0x68: return Byte() != 0;
                            case 0x6D: return len == 4 ? (double)BitConverter.ToSingle(Take(4), 0) : BitConverter.ToDouble(Take(8), 0);
                            case 0x6E: return MoneyValue(len);
                            case 0x6F: return DateTimeValue(len);
                            default: return new Guid(Take(16));
                        }
                    }
                case 0x6A: // DECIMALN
                case 0x6C: // NUMERICN
                    {
                        Byte();
                        Byte();
                        byte scale = Byte();
                        int len = Byte();
                        if (len == 0)
                            return null;
                        bool positive = Byte() == 1;
                        byte[] m = Take(len - 1);
                        byte[] m16 = new byte[16];
                        Buffer.BlockCopy(m, 0, m16, 0, Math.Min(16, m.Length));
                        return new decimal(BitConverter.ToInt32(m16, 0), BitConverter.ToInt32(m16, 4), BitConverter.ToInt32(m16, 8), !positive, scale);
                    }
                case 0x28: // DATEN
                    {
                        int len = Byte();
                        if (len == 0)
                            return null;
                        return new DateTime(1, 1, 1).AddDays(ThreeBytes());
                    }
                case 0x29: // TIMEN
                case 0x2A: // DATETIME2N
                case 0x2B: // DATETIMEOFFSETN
                    {
                        byte scale = Byte();
                        int len = Byte();
                        if (len == 0)
                            return null;
                        int timeLen = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                        byte[] t = new byte[8];
                        Buffer.BlockCopy(Take(timeLen), 0, t, 0, timeLen);
                        long ticks = BitConverter.ToInt64(t, 0);
                        for (int i = scale; i < 7; i++)
                            ticks *= 10;
                        if (type == 0x29)
                            return new DateTime(1900, 1, 1).AddTicks(ticks);
                        DateTime value = new DateTime(1, 1, 1).AddDays(ThreeBytes()).AddTicks(ticks);
                        if (type == 0x2B)
                            value = value.AddMinutes(BitConverter.ToInt16(Take(2), 0)); // kept as local time of the offset
                        return value;
                    }
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                case 0xA7: // VARCHAR
                case 0xAF: // CHAR
                    {
                        ushort max = UInt16();
                        // The five collation bytes are skipped, so char and varchar values are
                        // read as code page 1252 whatever collation they carry; SQL Server decodes
                        // them by their collation.
                        Take(5);
                        byte[] b = max == 0xFFFF ? Plp() : ShortBytes();
                        if (b == null)
                            return null;
                        return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(b) : Encoding.GetEncoding(1252).GetString(b);
                    }
                case 0xA5: // VARBINARY
                case 0xAD: // BINARY
                    {
                        ushort max = UInt16();
                        return max == 0xFFFF ? Plp() : ShortBytes();
                    }
                case 0x63: // NTEXT
                case 0x23: // TEXT
                case 0x22: // IMAGE
                    {
                        Int32();
                        if (type != 0x22)
                            Take(5);
                        int len = Int32();
                        if (len == -1)
                            return null;
                        byte[] b = Take(len);
                        if (type == 0x22)
                            return b;
                        return type == 0x63 ? Encoding.Unicode.GetString(b) : Encoding.GetEncoding(1252).GetString(b);
                    }
                case 0xF1: // XML
                    {
                        // Typed XML parameters are refused here with error 8016; SQL Server
                        // accepts them and checks them against their schema collection.
                        if (Byte() != 0)
                            throw new SqlError(8016, "Typed XML parameters are not supported by this server.");
                        byte[] b = Plp();
                        return b == null ? null : Encoding.Unicode.GetString(b);
                    }
                default:
                    // Types not listed, such as table-valued, sql_variant and CLR user-defined
                    // type parameters, end the call with error 8016 here, while SQL Server reads
                    // them.
                    throw new SqlError(8016, string.Format("The incoming RPC request has a parameter of type 0x{0:X2} that this server does not read.", type));
            }
        }

        int ThreeBytes()
        {
            byte[] b = Take(3);
            return b[0] | (b[1] << 8) | (b[2] << 16);
        }

        byte[] ShortBytes()
        {
            ushort len = UInt16();
            return len == 0xFFFF ? null : Take(len);
        }

        byte[] Plp()
        {
            long total = Int64();
            if (total == -1)
                return null;
            MemoryStream m = new MemoryStream();
            while (true)
            {
                int chunk = Int32();
                if (chunk == 0)
                    break;
                m.Write(Take(chunk), 0, chunk);
            }
            return m.ToArray();
        }

        DateTime DateTimeValue(int len)
        {
            if (len == 4)
                return SqlEpoch.AddDays(UInt16()).AddMinutes(UInt16());
            int days = Int32();
            uint ticks = (uint)Int32();
            return SqlEpoch.AddDays(days).AddMilliseconds(Math.Round(ticks / 0.3));
        }

        decimal MoneyValue(int len)
        {
            long v = len == 4 ? Int32() : ((long)Int32() << 32) | (uint)Int32();
            return v / 10000m;
        }
    }
}
