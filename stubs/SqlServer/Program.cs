// Stand-in for Microsoft SQL Server, which can't be had here. It speaks just enough TDS 7.4 on
// 127.0.0.1 to the real System.Data.SqlClient (Mono's managed one) for what TelvaRio sends:
// PRELOGIN (no encryption), LOGIN7, SQL batches, sp_executesql RPCs, result sets, errors and
// SqlBulkCopy, and hands every statement, translated from T-SQL, to PostgreSQL through Npgsql:
// one PostgreSQL database per login catalog. Stored procedures are kept in the catalog's
// tds_procedure table and run statement by statement on EXEC.
//   SqlServer serve [port]                     listen (default 1433)
//   SqlServer load <catalog> <script.sql>...   create the catalog afresh and run the scripts
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn;

static class Program
{
    public static bool Verbose = Environment.GetEnvironmentVariable("TDS_VERBOSE") == "1";

    static int Main(string[] args)
    {
        if (args.Length >= 1 && args[0] == "serve")
        {
            // Accepts connections on the loopback address only, so only clients on the same
            // machine can connect; SQL Server can listen on any configured address.
            var listener = new TcpListener(IPAddress.Loopback, args.Length > 1 ? int.Parse(args[1]) : 1433);
            listener.Start();
            Console.WriteLine($"listening on {listener.LocalEndpoint}");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
            }
        }
        if (args.Length >= 3 && args[0] == "load")
        {
            Catalog.Create(args[1]);
            var executor = new Executor(args[1]);
            foreach (var file in args.Skip(2))
            {
                // sqlcmd-style $(Name) variables come from the environment.
                string script = Regex.Replace(File.ReadAllText(file), @"\$\((\w+)\)", m => Environment.GetEnvironmentVariable(m.Groups[1].Value) ?? m.Value);
                foreach (var batch in Translator.SplitBatches(script))
                {
                    var tokens = new TokenWriter();
                    if (!executor.RunBatch(batch, null, tokens, false))
                    {
                        Console.Error.WriteLine($"{file}: {executor.LastError}");
                        return 1;
                    }
                }
            }
            Console.WriteLine($"loaded {args[1]}: {string.Join(", ", args.Skip(2))}");
            return 0;
        }
        Console.Error.WriteLine("usage: SqlServer serve [port] | SqlServer load <catalog> <script.sql>...");
        return 2;
    }
}

/// <summary>The PostgreSQL database behind a catalog.</summary>
static class Catalog
{
    static readonly Dictionary<string, NpgsqlDataSource> sources = new();

    static string ConnectionString(string database) =>
        $"Host={Environment.GetEnvironmentVariable("PGHOST") ?? "/var/run/postgresql"};Username={Environment.GetEnvironmentVariable("PGUSER") ?? "root"};Database={database};Maximum Pool Size=40;Timeout=60";

    public static NpgsqlDataSource Source(string catalog)
    {
        lock (sources)
        {
            string database = catalog.ToLowerInvariant();
            if (!sources.TryGetValue(database, out var source))
                sources[database] = source = NpgsqlDataSource.Create(ConnectionString(database));
            return source;
        }
    }

    public static void Create(string catalog)
    {
        string database = catalog.ToLowerInvariant();
        using (var admin = new NpgsqlConnection(ConnectionString("postgres")))
        {
            admin.Open();
            new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{database}\" WITH (FORCE)", admin).ExecuteNonQuery();
            new NpgsqlCommand($"CREATE DATABASE \"{database}\"", admin).ExecuteNonQuery();
        }
        using var connection = Source(catalog).OpenConnection();
        new NpgsqlCommand("CREATE TABLE tds_procedure (name text PRIMARY KEY, params text NOT NULL, body text NOT NULL)", connection).ExecuteNonQuery();
    }
}

/// <summary>One client connection: its messages and answers.</summary>
class Session
{
    readonly TcpClient client;
    readonly TdsStream tds;
    Executor executor;
    BulkTarget pendingBulk;

    public Session(TcpClient client)
    {
        this.client = client;
        tds = new TdsStream(client.GetStream());
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                var message = tds.ReadMessage();
                if (message == null) break;
                var (type, payload) = message.Value;
                switch (type)
                {
                    case 0x12: tds.WriteMessage(0x04, PreLogin()); break;
                    case 0x10: tds.WriteMessage(0x04, Login(payload)); break;
                    case 0x01: tds.WriteMessage(0x04, Batch(payload)); break;
                    case 0x03: tds.WriteMessage(0x04, Rpc(payload)); break;
                    case 0x07: tds.WriteMessage(0x04, BulkLoad(payload)); break;
                    case 0x06:
                        var done = new TokenWriter();
                        done.Done(0xFD, TokenWriter.DoneAttention, 0, 0);
                        tds.WriteMessage(0x04, done.ToArray());
                        break;
                    // Any other message type ends the session here, while SQL Server handles it.
                    // This includes the transaction manager request that SqlClient sends for
                    // BeginTransaction.
                    default: throw new NotSupportedException($"TDS message type 0x{type:X2}");
                }
            }
        }
        catch (Exception ex) when (ex is IOException or SocketException)
        {
        }
        catch (Exception ex)
        {
            Console.WriteLine("session ended: " + ex);
        }
        finally
        {
            client.Close();
        }
    }

    /// <summary>
    /// The client's PRELOGIN options are never read, and the reply is always the same. SQL Server
    /// answers according to what the client asked for, including its encryption request.
    /// </summary>
    static byte[] PreLogin()
    {
        // VERSION, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT, THREADID, MARS off.
        var options = new (byte Token, byte[] Data)[]
        {
            (0, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[4]), (4, new byte[] { 0 }),
        };
        var message = new MemoryStream();
        int offset = options.Length * 5 + 1;
        foreach (var (token, data) in options)
        {
            message.Write(new[] { token, (byte)(offset >> 8), (byte)offset, (byte)(data.Length >> 8), (byte)data.Length });
            offset += data.Length;
        }
        message.WriteByte(0xFF);
        foreach (var (_, data) in options) message.Write(data);
        return message.ToArray();
    }

    /// <summary>
    /// No user name or password is checked, and the catalog is not looked up at login, so every
    /// login succeeds and an unknown catalog fails only at its first statement. SQL Server rejects
    /// either at login. The packet size the client asks for is also ignored.
    /// </summary>
    byte[] Login(byte[] payload)
    {
        var r = new TdsReader(payload, 68);
        int databaseOffset = r.UShort(), databaseLength = r.UShort();
        string catalog = Encoding.Unicode.GetString(payload, databaseOffset, databaseLength * 2);
        if (catalog == "") catalog = "master";
        executor = new Executor(catalog);
        var tokens = new TokenWriter();
        tokens.EnvChange(1, catalog, "master");
        tokens.CollationChange();
        tokens.EnvChange(4, tds.PacketSize.ToString(), tds.PacketSize.ToString());
        tokens.LoginAck();
        tokens.Done(0xFD, TokenWriter.DoneFinal, 0, 0);
        return tokens.ToArray();
    }

    static TdsReader SkipAllHeaders(byte[] payload)
    {
        var r = new TdsReader(payload);
        r.Pos = r.Int();
        return r;
    }

    byte[] Batch(byte[] payload)
    {
        var r = SkipAllHeaders(payload);
        string sql = r.Unicode((payload.Length - r.Pos) / 2);
        var tokens = new TokenWriter();
        var bulk = Regex.Match(sql, @"^\s*insert\s+bulk\s+([^\s(]+)\s*\(", RegexOptions.IgnoreCase);
        if (bulk.Success)
        {
            if (Program.Verbose) Console.WriteLine($"[{executor.Catalog}] {sql}");
            pendingBulk = new BulkTarget(Regex.Replace(bulk.Groups[1].Value, @"[\[\]]|\bdbo\.", ""));
            tokens.Done(0xFD, TokenWriter.DoneFinal, 0, 0);
            return tokens.ToArray();
        }
        executor.RunBatch(sql, null, tokens, false);
        return tokens.ToArray();
    }

    byte[] Rpc(byte[] payload)
    {
        var r = SkipAllHeaders(payload);
        int nameLength = r.UShort();
        string procedure = nameLength == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "?") : r.Unicode(nameLength);
        r.UShort();
        var values = new List<(string Name, object Value)>();
        while (!r.End && r.Data[r.Pos] != 0xFF && r.Data[r.Pos] != 0x80)
        {
            string name = r.BVarChar();
            // The parameter's status flags are skipped, so OUTPUT parameters never get a value
            // back, unlike SQL Server, which returns them after the call.
            r.Byte();
            var type = TdsType.Read(r);
            values.Add((name, type.ReadValue(r)));
        }
        var tokens = new TokenWriter();
        // Only sp_executesql is run. A stored procedure called by RPC, as with
        // CommandType.StoredProcedure, throws and ends the session, where SQL Server would run it.
        if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            throw new NotSupportedException("RPC " + procedure);
        var parameters = values.Skip(2).ToDictionary(v => v.Name.TrimStart('@'), v => v.Value, StringComparer.OrdinalIgnoreCase);
        executor.RunBatch((string)values[0].Value, parameters, tokens, true);
        return tokens.ToArray();
    }

    byte[] BulkLoad(byte[] payload)
    {
        var tokens = new TokenWriter();
        var target = pendingBulk;
        pendingBulk = null;
        var r = new TdsReader(payload);
        var columns = new List<(string Name, TdsType Type)>();
        var rows = new List<object[]>();
        while (!r.End)
        {
            byte token = r.Byte();
            if (token == 0x81)
            {
                int count = r.UShort();
                for (int i = 0; i < count; i++)
                {
                    r.UInt(); r.UShort();
                    var type = TdsType.Read(r);
                    columns.Add((r.BVarChar(), type));
                }
            }
            else if (token == 0xD1)
            {
                var row = new object[columns.Count];
                for (int i = 0; i < columns.Count; i++) row[i] = columns[i].Type.ReadValue(r);
                rows.Add(row);
            }
            else break;
        }
        if (target == null)
        {
            tokens.Error(4861, "Bulk load data was sent without an insert bulk statement.", "TelvaRio");
            tokens.Done(0xFD, TokenWriter.DoneError, 0, 0);
            return tokens.ToArray();
        }
        executor.BulkInsert(target.Table, columns.Select(c => c.Name).ToList(), rows, tokens);
        return tokens.ToArray();
    }

    record BulkTarget(string Table);
}

/// <summary>Runs T-SQL batches of one catalog on PostgreSQL and writes their results as tokens.</summary>
class Executor
{
    public readonly string Catalog;
    public string LastError;

    public Executor(string catalog) { Catalog = catalog; }

    /// <summary>Runs every statement of a batch; false after the first error, which is sent as an ERROR token.</summary>
    public bool RunBatch(string sql, Dictionary<string, object> parameters, TokenWriter tokens, bool rpc)
    {
        if (Program.Verbose) Console.WriteLine($"[{Catalog}] {sql}" + (parameters == null ? "" : " -- " + string.Join(", ", parameters.Select(p => $"@{p.Key}={p.Value}"))));
        bool ok;
        try
        {
            using var connection = global::SqlServerStandIn.Catalog.Source(Catalog).OpenConnection();
            ok = RunStatements(connection, sql, parameters, tokens, rpc ? (byte)0xFF : (byte)0xFD);
        }
        catch (Exception ex) when (ex is NpgsqlException or InvalidOperationException or FormatException)
        {
            Fail(tokens, ex.Message);
            ok = false;
        }
        if (ok)
        {
            if (rpc) tokens.ReturnStatus(0);
            tokens.Done(rpc ? (byte)0xFE : (byte)0xFD, TokenWriter.DoneFinal, 0, 0);
        }
        return ok;
    }

    void Fail(TokenWriter tokens, string message)
    {
        LastError = message;
        Console.WriteLine($"[{Catalog}] error: {message}");
        // Every error goes out as number 50000 with PostgreSQL's message text, not with the SQL
        // Server error number for the same fault.
        tokens.Error(50000, message, "TelvaRio");
        tokens.Done(0xFD, TokenWriter.DoneError, 0, 0);
    }

    bool RunStatements(NpgsqlConnection connection, string batch, Dictionary<string, object> parameters, TokenWriter tokens, byte doneToken)
    {
        batch = Translator.StripComments(batch);
        var create = Regex.Match(batch, @"^\s*CREATE\s+PROC(?:EDURE)?\s+([\w.\[\]]+)\s*(.*?)\s+AS\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (create.Success)
        {
            var body = Regex.Replace(create.Groups[3].Value.Trim(), @"^BEGIN\b(.*)\bEND\s*;?$", "$1", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var store = new NpgsqlCommand("INSERT INTO tds_procedure (name, params, body) VALUES (@n, @p, @b) ON CONFLICT (name) DO UPDATE SET params = excluded.params, body = excluded.body", connection);
            store.Parameters.AddWithValue("n", ProcedureName(create.Groups[1].Value));
            store.Parameters.AddWithValue("p", Regex.Replace(create.Groups[2].Value.Trim(), @"^\((.*)\)$", "$1", RegexOptions.Singleline));
            store.Parameters.AddWithValue("b", body);
            store.ExecuteNonQuery();
            tokens.Done(doneToken, TokenWriter.DoneMore, 0, 0);
            return true;
        }

        // SqlBulkCopy's first batch: "select @@trancount; SET FMTONLY ON select * from T SET FMTONLY OFF exec ..sp_tablecollations_100 N'T'"
        var fmtOnly = Regex.Match(batch, @"SET\s+FMTONLY\s+ON\s+(.*?)\s+SET\s+FMTONLY\s+OFF\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        var statements = new List<string>();
        if (fmtOnly.Success)
        {
            statements.AddRange(Translator.SplitStatements(batch.Substring(0, fmtOnly.Index)));
            statements.Add(fmtOnly.Groups[1].Value + " LIMIT 0");
            statements.AddRange(Translator.SplitStatements(fmtOnly.Groups[2].Value));
        }
        else statements.AddRange(Translator.SplitStatements(batch));

        foreach (var statement in statements)
        {
            // SET options such as NOCOUNT are dropped, so row counts are still sent after SET
            // NOCOUNT ON, which SQL Server would suppress.
            if (Regex.IsMatch(statement, @"^SET\s+\w+\s+(ON|OFF)\b", RegexOptions.IgnoreCase)) continue;
            var exec = Regex.Match(statement, @"^EXEC(?:UTE)?\s+([\w.\[\]]+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            try
            {
                if (exec.Success)
                {
                    if (!Exec(connection, ProcedureName(exec.Groups[1].Value), Translator.SplitArgs(exec.Groups[2].Value), tokens)) return false;
                }
                else Run(connection, Translator.Translate(statement), parameters, tokens, doneToken, statement);
            }
            catch (PostgresException ex)
            {
                Fail(tokens, ex.MessageText);
                // The rest of the batch is skipped after any failing statement. SQL Server carries
                // on after statement-level errors such as a key violation unless XACT_ABORT is on.
                return false;
            }
        }
        return true;
    }

    /// <summary>The object's own name: no brackets, database or schema.</summary>
    static string ProcedureName(string name) => Regex.Replace(name, @"^.*\.", "").Trim('[', ']').ToLowerInvariant();

    bool Exec(NpgsqlConnection connection, string name, List<string> args, TokenWriter tokens)
    {
        if (name.StartsWith("sp_tablecollations"))
        {
            string table = ProcedureName(args[0].Trim().TrimStart('N').Trim('\''));
            // Every column is reported with a NULL collation, where SQL Server returns each
            // column's actual collation.
            Run(connection, "SELECT ordinal_position::int AS colid, column_name::text AS name, NULL::text AS tds_collation_100, NULL::text AS collation_name " +
                "FROM information_schema.columns WHERE table_schema = 'public' AND table_name = lower(@table) ORDER BY ordinal_position",
                new Dictionary<string, object> { ["table"] = table }, tokens, 0xFF, "");
            return true;
        }
        var lookup = new NpgsqlCommand("SELECT params, body FROM tds_procedure WHERE name = @n", connection);
        lookup.Parameters.AddWithValue("n", name);
        string declared, body;
        using (var reader = lookup.ExecuteReader())
        {
            if (!reader.Read())
            {
                Fail(tokens, $"Could not find stored procedure '{name}'.");
                return false;
            }
            declared = reader.GetString(0);
            body = reader.GetString(1);
        }
        var declarations = Translator.SplitArgs(declared);
        for (int i = 0; i < declarations.Count; i++)
        {
            var declaration = Regex.Match(declarations[i].Trim(), @"^(@\w+)\s+(.*)$", RegexOptions.Singleline);
            // Arguments match parameters by position only, and one not passed is put in as NULL.
            // SQL Server also accepts named arguments, and for a missing one it uses the
            // parameter's default or raises an error.
            string value = i < args.Count ? args[i].Trim() : "NULL";
            string replacement = $"CAST({value} AS {declaration.Groups[2].Value.Trim()})";
            // Each argument goes into the body as text inside a CAST, rather than being bound as a
            // variable as in SQL Server.
            body = Regex.Replace(body, Regex.Escape(declaration.Groups[1].Value) + @"\b", _ => replacement, RegexOptions.IgnoreCase);
        }
        return RunStatements(connection, body, null, tokens, 0xFF);
    }

    void Run(NpgsqlConnection connection, string sql, Dictionary<string, object> parameters, TokenWriter tokens, byte doneToken, string original)
    {
        using var command = new NpgsqlCommand(sql, connection);
        if (parameters != null)
            foreach (var (name, value) in parameters)
                if (Regex.IsMatch(sql, "@" + Regex.Escape(name) + @"\b", RegexOptions.IgnoreCase))
                    command.Parameters.Add(Parameter(name, value));
        using var reader = command.ExecuteReader();
        if (reader.FieldCount > 0)
        {
            var schema = reader.GetColumnSchema();
            var columns = schema.Select(c => (c.ColumnName, TdsType.ForPostgres(c.DataTypeName, c.ColumnSize, c.NumericPrecision, c.NumericScale))).ToList();
            tokens.ColMetadata(columns);
            long count = 0;
            var values = new object[columns.Count];
            while (reader.Read())
            {
                for (int i = 0; i < values.Length; i++) values[i] = reader.IsDBNull(i) ? DBNull.Value : ReadValue(reader, i);
                tokens.Row(columns, values);
                count++;
            }
            tokens.Done(doneToken, TokenWriter.DoneMore | TokenWriter.DoneCount, TokenWriter.CmdSelect, count);
            return;
        }
        string verb = Regex.Match(original, @"^\W*(\w+)").Groups[1].Value.ToUpperInvariant();
        ushort curCmd = verb switch { "INSERT" => TokenWriter.CmdInsert, "UPDATE" => TokenWriter.CmdUpdate, "DELETE" => TokenWriter.CmdDelete, _ => (ushort)0 };
        if (curCmd == 0) tokens.Done(doneToken, TokenWriter.DoneMore, 0, 0);
        else tokens.Done(doneToken, TokenWriter.DoneMore | TokenWriter.DoneCount, curCmd, reader.RecordsAffected);
    }

    static object ReadValue(NpgsqlDataReader reader, int i)
    {
        try { return reader.GetValue(i); }
        catch (InvalidCastException) { return reader.GetString(i); }
    }

    static NpgsqlParameter Parameter(string name, object value)
    {
        var parameter = new NpgsqlParameter(name, value ?? DBNull.Value);
        if (value is string) parameter.NpgsqlDbType = NpgsqlDbType.Varchar;
        if (value is DateTime) parameter.NpgsqlDbType = NpgsqlDbType.Timestamp;
        return parameter;
    }

    /// <summary>Inserts the rows of a BULK LOAD message into the table, column by column as the client named them.</summary>
    public void BulkInsert(string table, List<string> columns, List<object[]> rows, TokenWriter tokens)
    {
        if (Program.Verbose) Console.WriteLine($"[{Catalog}] bulk load {table}: {rows.Count} row(s)");
        try
        {
            using var connection = global::SqlServerStandIn.Catalog.Source(Catalog).OpenConnection();
            using var transaction = connection.BeginTransaction();
            string sql = $"INSERT INTO {table} ({string.Join(", ", columns)}) VALUES ({string.Join(", ", columns.Select((_, i) => "@p" + i))})";
            foreach (var row in rows)
            {
                using var command = new NpgsqlCommand(sql, connection, transaction);
                for (int i = 0; i < columns.Count; i++) command.Parameters.Add(Parameter("p" + i, row[i]));
                command.ExecuteNonQuery();
            }
            transaction.Commit();
            tokens.Done(0xFD, TokenWriter.DoneCount, TokenWriter.CmdInsert, rows.Count);
        }
        catch (NpgsqlException ex)
        {
            Fail(tokens, ex is PostgresException pg ? pg.MessageText : ex.Message);
        }
    }
}
