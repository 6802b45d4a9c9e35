// Part of the stand-in for SQL Server (see Program.cs): one client connection in SQL Server's TDS
// protocol: PRELOGIN without encryption, LOGIN7, then SQL batches run in SQLite.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

class TdsSession
{
    const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, TabularResult = 0x04;
    const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
    // Latin1_General_CI_AS
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    readonly Stream stream;
    readonly Catalog catalog;
    readonly string user, password;
    SqliteConnection db;
    int packetSize = 4096;
    byte packetId;

    public TdsSession(Stream stream, Catalog catalog, string user, string password)
    {
        this.stream = stream;
        this.catalog = catalog;
        this.user = user;
        this.password = password;
    }

    public void Run()
    {
        try
        {
            bool open = true;
            while (open && ReadMessage(out byte type, out byte[] message))
            {
                switch (type)
                {
                    case PreLogin: SendPreLogin(); break;
                    case Login7: open = Login(message); break;
                    case SqlBatch: Batch(message); break;
                    // Any other message type ends the connection, including RPC requests. SQL
                    // Server runs RPC requests, which SqlClient sends for a SqlCommand with
                    // parameters, but in this stub only plain SQL batches work.
                    default: open = false; break;
                }
            }
        }
        catch (IOException)
        {
        }
        finally
        {
            db?.Dispose();
            stream.Dispose();
        }
    }

    /// <summary>Reads packets up to the one with the end-of-message bit; false at end of stream.</summary>
    bool ReadMessage(out byte type, out byte[] message)
    {
        var payload = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        message = null;
        do
        {
            if (!ReadExactly(header))
            {
                return false;
            }
            type = header[0];
            byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadExactly(body))
            {
                return false;
            }
            payload.Write(body);
        } while ((header[1] & 0x01) == 0);
        message = payload.ToArray();
        return true;
    }

    bool ReadExactly(byte[] buffer)
    {
        for (int read = 0, n; read < buffer.Length; read += n)
        {
            if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
            {
                return false;
            }
        }
        return true;
    }

    void Send(Tokens tokens)
    {
        byte[] data = tokens.ToArray();
        int offset = 0;
        do
        {
            int length = Math.Min(packetSize - 8, data.Length - offset);
            bool last = offset + length == data.Length;
            stream.Write(new byte[] { TabularResult, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 52, ++packetId, 0 });
            stream.Write(data, offset, length);
            offset += length;
        } while (offset < data.Length);
        stream.Flush();
    }

    void SendPreLogin()
    {
        var t = new Tokens();
        // Option headers (token, big-endian offset and length), then their data from offset 26:
        // VERSION, ENCRYPTION 0x02 (not supported, so no TLS), INSTOPT, THREADID (empty), MARS off.
        byte[][] options = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            t.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
            offset += options[i].Length;
        }
        t.Write((byte)0xFF);
        foreach (byte[] option in options)
        {
            t.Write(option);
        }
        Send(t);
    }

    /// <summary>Checks the login and opens its database; false when the login failed.</summary>
    bool Login(byte[] m)
    {
        string Field(int at) => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
        string login = Field(40);
        // Each password byte was nibble-swapped, then XORed with 0xA5.
        byte[] pw = Encoding.Unicode.GetBytes(Field(44));
        for (int i = 0; i < pw.Length; i++)
        {
            int b = pw[i] ^ 0xA5;
            pw[i] = (byte)(b << 4 | b >> 4);
        }
        string database = Field(68);
        if (database == "")
        {
            database = "master";
        }
        int requested = BitConverter.ToInt32(m, 8);

        // Only the one login and password from the command line are accepted, and integrated
        // (Windows) authentication always fails. SQL Server itself accepts its configured logins
        // and Windows accounts.
        bool known = login == user && Encoding.Unicode.GetString(pw) == password;
        db = known ? catalog.Connect(database) : null;
        var t = new Tokens();
        if (db == null)
        {
            if (known)
            {
                Error(t, 4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
                Done(t, DoneError | DoneMore, 0);
            }
            Error(t, 18456, 14, "Login failed for user '" + login + "'.");
            Done(t, DoneError, 0);
            Send(t);
            return false;
        }
        t.Token(0xAD, b =>
        {
            b.Write((byte)1);
            b.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            b.BVarChar("SQL Server stand-in");
            b.Write(new byte[] { 16, 0, 0, 0 });
        });
        EnvChange(t, 1, database, "master");
        // A requested size outside 512 to 32767 falls back to 4096 here, and the value sent back
        // in the ENVCHANGE is the one used to split every later reply.
        packetSize = requested >= 512 && requested <= 32767 ? requested : 4096;
        EnvChange(t, 4, packetSize.ToString(CultureInfo.InvariantCulture), "4096");
        Done(t, 0, 0);
        Send(t);
        return true;
    }

    /// <summary>Runs one batch in SQLite and sends its result sets, or its error.</summary>
    void Batch(byte[] m)
    {
        // The ALL_HEADERS block starts with its own total length.
        int headers = BitConverter.ToInt32(m, 0);
        string sql = Encoding.Unicode.GetString(m, headers, m.Length - headers);
        var t = new Tokens();
        try
        {
            var results = new List<(string[] Names, List<object[]> Rows)>();
            int affected;
            lock (catalog.Lock)
            {
                using SqliteCommand cmd = db.CreateCommand();
                cmd.CommandText = sql;
                using SqliteDataReader reader = cmd.ExecuteReader();
                do
                {
                    if (reader.FieldCount == 0)
                    {
                        continue;
                    }
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    results.Add((Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray(), rows));
                } while (reader.NextResult());
                affected = reader.RecordsAffected;
            }
            for (int i = 0; i < results.Count; i++)
            {
                WriteResult(t, results[i].Names, results[i].Rows);
                Done(t, (ushort)(DoneCount | (i < results.Count - 1 ? DoneMore : 0)), results[i].Rows.Count);
            }
            if (results.Count == 0)
            {
                Done(t, affected >= 0 ? DoneCount : (ushort)0, Math.Max(affected, 0));
            }
        }
        catch (SqliteException e)
        {
            t = new Tokens();
            // The error carries SQLite's error code and message with severity 16, unlike SQL
            // Server, which reports its own error numbers.
            Error(t, e.SqliteErrorCode, 16, e.Message);
            Done(t, DoneError, 0);
        }
        Send(t);
    }

    /// <summary>COLMETADATA and ROW tokens: whole-number columns as INTN, other numbers as FLTN, the rest as NVARCHAR.</summary>
    static void WriteResult(Tokens t, string[] names, List<object[]> rows)
    {
        var kinds = new byte[names.Length];
        t.Write((byte)0x81);
        t.Write((ushort)names.Length);
        for (int c = 0; c < names.Length; c++)
        {
            var values = rows.Select(r => r[c]).Where(v => v is not DBNull).ToList();
            // Column types are inferred from the returned values rather than declared types,
            // unlike SQL Server. A column that is all null or has no rows is sent as INTN, because
            // All is true on an empty list.
            kinds[c] = values.All(v => v is long) ? (byte)0x26 : values.All(v => v is long or double) ? (byte)0x6D : (byte)0xE7;
            t.Write(0u);
            t.Write((ushort)0x0001);
            t.Write(kinds[c]);
            if (kinds[c] == 0xE7)
            {
                t.Write((ushort)8000);
                t.Write(Collation);
            }
            else
            {
                t.Write((byte)8);
            }
            t.BVarChar(names[c]);
        }
        foreach (object[] row in rows)
        {
            t.Write((byte)0xD1);
            for (int c = 0; c < names.Length; c++)
            {
                object v = row[c];
                if (kinds[c] == 0xE7)
                {
                    string s = v is byte[] bytes ? Convert.ToHexString(bytes) : Convert.ToString(v, CultureInfo.InvariantCulture);
                    t.Write(v is DBNull ? (ushort)0xFFFF : (ushort)(s.Length * 2));
                    t.Write(Encoding.Unicode.GetBytes(s));
                }
                else if (v is DBNull)
                {
                    t.Write((byte)0);
                }
                else
                {
                    t.Write((byte)8);
                    if (kinds[c] == 0x26)
                    {
                        t.Write((long)v);
                    }
                    else
                    {
                        t.Write(Convert.ToDouble(v, CultureInfo.InvariantCulture));
                    }
                }
            }
        }
    }

    static void Error(Tokens t, int number, byte severity, string message)
    {
        t.Token(0xAA, b =>
        {
            b.Write(number);
            b.Write((byte)1);
            b.Write(severity);
            b.UsVarChar(message);
            b.BVarChar("");
            b.BVarChar("");
            b.Write(1);
        });
    }

    static void EnvChange(Tokens t, byte type, string value, string old)
    {
        t.Token(0xE3, b =>
        {
            b.Write(type);
            b.BVarChar(value);
            b.BVarChar(old);
        });
    }

    static void Done(Tokens t, ushort status, long count)
    {
        t.Write((byte)0xFD);
        t.Write(status);
        t.Write((ushort)0);
        t.Write(count);
    }

    /// <summary>A little-endian token buffer.</summary>
    class Tokens : BinaryWriter
    {
        public Tokens() : base(new MemoryStream(), Encoding.Unicode)
        {
        }

        public byte[] ToArray() => ((MemoryStream)OutStream).ToArray();

        public void BVarChar(string s)
        {
            Write((byte)s.Length);
            Write(Encoding.Unicode.GetBytes(s));
        }

        public void UsVarChar(string s)
        {
            Write((ushort)s.Length);
            Write(Encoding.Unicode.GetBytes(s));
        }

        /// <summary>A token with a two-byte length before its body.</summary>
        public void Token(byte token, Action<Tokens> body)
        {
            var b = new Tokens();
            body(b);
            byte[] bytes = b.ToArray();
            Write(token);
            Write((ushort)bytes.Length);
            Write(bytes);
        }
    }
}
