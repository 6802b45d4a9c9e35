// A stand-in for SQL Server, for running and testing CodeBuilder where SQL Server can't be had:
// a small server that speaks SQL Server's TDS protocol on 127.0.0.1 and hands the real work to SQLite.
// Usage: SqlServer <databases folder> <user> <password> [port, 1433 by default]
// Each <name>.sql script in the folder becomes one database; master always exists.
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

static class Program
{
    static void Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: SqlServer <databases folder> <user> <password> [port]");
            Environment.Exit(2);
        }
        var catalog = new Catalog(args[0]);
        int port = args.Length > 3 ? int.Parse(args[3]) : 1433;
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + port + "; databases: " + string.Join(", ", catalog.Names));
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new TdsSession(client.GetStream(), catalog, args[1], args[2]).Run()) { IsBackground = true }.Start();
        }
    }
}

/// <summary>
/// The databases, each an in-memory SQLite database, with SQL Server's system tables computed
/// from its real schema on every connection.
/// </summary>
class Catalog
{
    public readonly List<string> Names = new() { "master" };
    // One batch at a time runs, across all connections.
    public readonly object Lock = new();
    // Keeps each shared in-memory database alive.
    readonly List<SqliteConnection> keepers = new();

    // syscolumns.xtype for the first word of a declared type.
    static readonly Dictionary<string, long> TypeCodes = new()
    {
        ["image"] = 34, ["text"] = 35, ["uniqueidentifier"] = 36, ["date"] = 40, ["time"] = 41,
        ["datetime2"] = 42, ["tinyint"] = 48, ["smallint"] = 52, ["int"] = 56, ["integer"] = 56,
        ["smalldatetime"] = 58, ["real"] = 59, ["money"] = 60, ["datetime"] = 61, ["float"] = 62,
        ["ntext"] = 99, ["bit"] = 104, ["decimal"] = 106, ["numeric"] = 108, ["smallmoney"] = 122,
        ["bigint"] = 127, ["varbinary"] = 165, ["varchar"] = 167, ["binary"] = 173, ["char"] = 175,
        ["nvarchar"] = 231, ["nchar"] = 239, ["xml"] = 241,
    };

    const string Views = @"
create temp view sysobjects as
    select rowid as id, name, 'U' as xtype from main.sqlite_master where type = 'table' and name not like 'sqlite%';
create temp view syscolumns as
    select o.id as id, c.name as name, xtype(c.type) as xtype, c.cid + 1 as colid
    from sysobjects o join pragma_table_info(o.name) c;
create temp view sysforeignkeys as
    select o.id as fkeyid,
        (select cid + 1 from pragma_table_info(o.name) where name = f.""from"" collate nocase) as fkey,
        r.id as rkeyid,
        (select cid + 1 from pragma_table_info(r.name) where name = f.""to"" collate nocase or (f.""to"" is null and pk = 1)) as rkey
    from sysobjects o join pragma_foreign_key_list(o.name) f join sysobjects r on r.name = f.""table"" collate nocase;
create temp table sysdatabases(name nvarchar(128), dbid int);";

    public Catalog(string folder)
    {
        keepers.Add(Open("master"));
        foreach (string script in Directory.GetFiles(folder, "*.sql").OrderBy(f => f))
        {
            string name = Path.GetFileNameWithoutExtension(script);
            SqliteConnection keeper = Open(name);
            Execute(keeper, File.ReadAllText(script));
            keepers.Add(keeper);
            Names.Add(name);
        }
    }

    static SqliteConnection Open(string name)
    {
        var conn = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = name, Mode = SqliteOpenMode.Memory, Cache = SqliteCacheMode.Shared,
        }.ToString());
        conn.Open();
        return conn;
    }

    static void Execute(SqliteConnection conn, string sql, params (string, object)[] values)
    {
        using SqliteCommand cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        foreach ((string name, object value) in values)
        {
            cmd.Parameters.AddWithValue(name, value);
        }
        cmd.ExecuteNonQuery();
    }

    /// <summary>A connection to the named database (any case), or null where there is none.</summary>
    public SqliteConnection Connect(string database)
    {
        string name = Names.FirstOrDefault(n => string.Equals(n, database, StringComparison.OrdinalIgnoreCase));
        if (name == null)
        {
            return null;
        }
        SqliteConnection conn = Open(name);
        conn.CreateFunction("xtype", (string declared) =>
            TypeCodes.GetValueOrDefault(Regex.Match(declared ?? "", @"^\s*(\w*)").Groups[1].Value.ToLowerInvariant(), 231L));
        Execute(conn, Views);
        for (int i = 0; i < Names.Count; i++)
        {
            Execute(conn, "insert into sysdatabases(name, dbid) values ($name, $dbid)", ("$name", Names[i]), ("$dbid", i + 1));
        }
        return conn;
    }
}
