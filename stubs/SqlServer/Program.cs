// Stand-in for SQL Server, which can't be had here: SqlClient connects to it over TDS on 127.0.0.1
// as if it were SQL Server, and it runs each batch and procedure call on PostgreSQL through Npgsql.
// It is not a T-SQL engine: it rewrites the few T-SQL idioms the project's SQL uses.
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

static class Program
{
    public static string Pg;

    static void Main()
    {
        int port = int.Parse(Environment.GetEnvironmentVariable("TDS_PORT") ?? "1433");
        Pg = Environment.GetEnvironmentVariable("PG_CONNECTION") ?? "Host=127.0.0.1;Database=erp;Username=erp;Password=erp";
        using (var c = new NpgsqlConnection(Pg))
        {
            c.Open();
            new NpgsqlCommand(@"
create or replace function isnull(anycompatible, anycompatible) returns anycompatible language sql immutable as 'select coalesce($1, $2)';
create or replace function tsql_concat(text, text) returns text language sql immutable as 'select $1 || $2';
do $$ begin
  if not exists (select 1 from pg_operator where oprname = '+' and oprleft = 'text'::regtype and oprright = 'text'::regtype) then
    create operator + (leftarg = text, rightarg = text, function = tsql_concat);
  end if;
end $$;", c).ExecuteNonQuery();
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
        }
    }
}

class Session
{
    readonly TcpClient client;
    NpgsqlConnection pg;

    public Session(TcpClient c) { client = c; }

    public void Run()
    {
        try
        {
            using (client)
            using (pg = new NpgsqlConnection(Program.Pg))
            {
                var s = client.GetStream();
                while (true)
                {
                    var msg = Tds.ReadMessage(s, out byte type);
                    if (msg == null) return;
                    var w = new TdsWriter();
                    switch (type)
                    {
                        case Tds.PreLogin: PreLoginReply(w); break;
                        // Any login is accepted without reading its user, password or database,
                        // and the reply names the PostgreSQL database; SQL Server checks the
                        // credentials.
                        case Tds.Login7: pg.Open(); w.LoginAck(pg.Database); break;
                        case Tds.Batch: RunBatch(msg, w); break;
                        case Tds.Rpc: RunRpc(msg, w); break;
                        // Only acknowledges the attention: requests here run one at a time and to
                        // the end, so nothing is cancelled, whereas SQL Server stops the running
                        // request.
                        case Tds.Attention: w.Done(0xFD, 0x20, 0, 0); break;
                        // Other request types, such as bulk load or transaction-manager requests,
                        // get an error here; SQL Server serves them.
                        default: w.Error("request type " + type + " is not supported"); w.Done(0xFD, 2, 0, 0); break;
                    }
                    Tds.Send(s, Tds.Reply, w.Out.ToArray());
                }
            }
        }
        catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
    }

    static void PreLoginReply(TdsWriter w)
    {
        // VERSION, ENCRYPTION (2: not supported), INSTOPT, THREADID, MARS, terminator
        byte[][] data = { new byte[] { 11, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
        int offset = data.Length * 5 + 1;
        for (int i = 0; i < data.Length; i++)
        {
            w.U8(i); w.U8(offset >> 8); w.U8(offset); w.U8(0); w.U8(data[i].Length);
            offset += data[i].Length;
        }
        w.U8(0xFF);
        foreach (var d in data) w.Raw(d);
    }

    void RunBatch(byte[] msg, TdsWriter w)
    {
        var r = new TdsReader(msg);
        r.SkipAllHeaders();
        string sql = r.Rest();
        try
        {
            using var cmd = new NpgsqlCommand(Rewrite.Sql(sql), pg);
            long affected = SendResults(cmd, sql, w, 0xFD);
            w.Done(0xFD, 0x10, 0xC3, affected);
        }
        catch (Exception e) when (e is NpgsqlException || e is InvalidOperationException || e is InvalidCastException)
        {
            w.Error(e is PostgresException pe ? pe.MessageText : e.Message);
            w.Done(0xFD, 2, 0, 0);
        }
    }

    /// <summary>Sends each result set of the command; returns the rows that statements without results touched.</summary>
    static long SendResults(NpgsqlCommand cmd, string sourceSql, TdsWriter w, int doneToken)
    {
        cmd.CommandTimeout = 0;
        using var rd = cmd.ExecuteReader();
        do
        {
            if (rd.FieldCount == 0) continue;
            var rs = ReadResult(rd, sourceSql);
            w.Result(rs);
            w.Done(doneToken, 0x11, 0xC1, rs.Rows.Count);
        } while (rd.NextResult());
        return Math.Max(rd.RecordsAffected, 0);
    }

    static ResultSet ReadResult(NpgsqlDataReader rd, string sourceSql)
    {
        var rs = new ResultSet();
        for (int i = 0; i < rd.FieldCount; i++)
            rs.Columns.Add(new Column { Name = Rewrite.NameAsWritten(rd.GetName(i), sourceSql), Kind = Column.KindOf(rd.GetFieldType(i)) });
        while (rd.Read())
        {
            var row = new object[rd.FieldCount];
            for (int i = 0; i < row.Length; i++)
            {
                row[i] = rd.IsDBNull(i) ? DBNull.Value : rs.Columns[i].Kind == ColKind.Text && rd.GetFieldType(i) != typeof(string) ? rd.GetProviderSpecificValue(i).ToString() : rd.GetValue(i);
                if (row[i] is decimal d) rs.Columns[i].Scale = Math.Min(20, Math.Max(rs.Columns[i].Scale, (decimal.GetBits(d)[3] >> 16) & 0xFF));
            }
            rs.Rows.Add(row);
        }
        return rs;
    }

    class RpcParam { public string Name; public bool Output; public object Value; }

    void RunRpc(byte[] msg, TdsWriter w)
    {
        var r = new TdsReader(msg);
        r.SkipAllHeaders();
        int nameLen = r.U16();
        // Of the procedure ids, only 10 (sp_executesql) is understood; any other becomes "?" and
        // fails the procedure lookup.
        string proc = nameLen == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Chars(nameLen);
        r.U16();
        var ps = new List<RpcParam>();
        while (r.More && r.Pos < msg.Length)
        {
            var p = new RpcParam { Name = r.Chars(r.U8()) };
            p.Output = (r.U8() & 1) != 0;
            p.Value = r.TypedValue();
            ps.Add(p);
        }
        NpgsqlTransaction tx = null;
        try
        {
            if (proc == "sp_executesql")
            {
                string sql = (string)ps[0].Value;
                using var cmd = new NpgsqlCommand(Rewrite.Sql(sql), pg);
                foreach (var p in ps.Skip(2)) cmd.Parameters.Add(Param(p.Name.TrimStart('@'), p.Value));
                long affected = SendResults(cmd, sql, w, 0xFF);
                w.Done(0xFF, 0x11, 0xC3, affected);
            }
            else
            {
                // Each procedure call runs in one transaction, which the refcursor fetches below
                // need; an error undoes all its work, whereas in SQL Server's autocommit mode the
                // statements a failed procedure already finished stay done.
                tx = pg.BeginTransaction();
                var outputs = CallFunction(proc, ps, w);
                tx.Commit();
                // The return status is always 0, not the procedure's RETURN value.
                w.ReturnStatus(0);
                foreach (var o in outputs) w.ReturnValue(ps.IndexOf(o.P), o.P.Name, o.V);
                w.Done(0xFE, 0, 0, 0);
                return;
            }
            w.ReturnStatus(0);
            w.Done(0xFE, 0, 0, 0);
        }
        catch (Exception e) when (e is NpgsqlException || e is InvalidOperationException || e is InvalidCastException || e is FormatException)
        {
            try { tx?.Rollback(); } catch (Exception) { }
            w.Error(e is PostgresException pe ? pe.MessageText : e.Message);
            w.Done(0xFE, 2, 0, 0);
        }
    }

    static NpgsqlParameter Param(string name, object value)
    {
        object text = value switch
        {
            DBNull => DBNull.Value,
            DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF"),
            bool b => b ? "1" : "0",
            IFormattable f => f.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
            _ => value.ToString()
        };
        // Values go as untyped text, which PostgreSQL types from context; unlike SQL Server, this
        // stub does not use the types the client declares.
        return new NpgsqlParameter(name, NpgsqlDbType.Unknown) { Value = text };
    }

    /// <summary>Calls the PostgreSQL function of the procedure's name with the arguments it declares.</summary>
    List<(RpcParam P, object V)> CallFunction(string proc, List<RpcParam> ps, TdsWriter w)
    {
        string name = proc.Replace("[", "").Replace("]", "");
        if (name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) name = name.Substring(4);
        name = name.ToLowerInvariant();
        string[] argNames;
        using (var look = new NpgsqlCommand("select coalesce(proargnames, '{}'), coalesce(proargmodes::text[], '{}') from pg_proc where proname = @n", pg))
        {
            look.Parameters.AddWithValue("n", name);
            using var rd = look.ExecuteReader();
            if (!rd.Read()) throw new InvalidOperationException("Could not find stored procedure '" + proc + "'.");
            var all = (string[])rd.GetValue(0); var modes = (string[])rd.GetValue(1);
            argNames = all.Where((a, i) => modes.Length == 0 || modes[i] == "i" || modes[i] == "b").ToArray();
        }
        using var cmd = new NpgsqlCommand { Connection = pg, CommandTimeout = 0 };
        var args = new List<string>();
        foreach (var p in ps)
        {
            string n = argNames.FirstOrDefault(a => string.Equals(a, p.Name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
            // A parameter the function does not declare is dropped without error; SQL Server
            // rejects a parameter the procedure lacks.
            if (n == null) continue;
            args.Add("\"" + n + "\" => @p" + args.Count);
            cmd.Parameters.Add(Param("p" + (args.Count - 1), p.Value));
        }
        cmd.CommandText = "select * from \"" + name + "\"(" + string.Join(", ", args) + ")";
        var rows = new List<object[]>(); var cols = new List<(string Name, string Type)>();
        ResultSet plain;
        using (var rd = cmd.ExecuteReader())
        {
            for (int i = 0; i < rd.FieldCount; i++) cols.Add((rd.GetName(i), rd.GetDataTypeName(i)));
            bool special = cols.All(c => c.Type == "refcursor" || c.Type == "void" || c.Name == "rows_affected"
                || ps.Any(p => p.Output && string.Equals(p.Name.TrimStart('@'), c.Name, StringComparison.OrdinalIgnoreCase)));
            if (!special) plain = ReadResult(rd, "");
            else
            {
                plain = null;
                while (rd.Read()) { var row = new object[rd.FieldCount]; rd.GetValues(row); rows.Add(row); }
            }
        }
        if (plain != null)
        {
            w.Result(plain);
            w.Done(0xFF, 0x11, 0xC1, plain.Rows.Count);
            return new List<(RpcParam P, object V)>();
        }
        long affected = -1;
        var outputs = new List<(RpcParam P, object V)>();
        foreach (var row in rows)
            for (int i = 0; i < cols.Count; i++)
            {
                if (cols[i].Type == "refcursor")
                {
                    if (row[i] is DBNull) continue;
                    using var fetch = new NpgsqlCommand("fetch all from \"" + row[i] + "\"", pg) { CommandTimeout = 0 };
                    using var rd = fetch.ExecuteReader();
                    var rs = ReadResult(rd, "");
                    w.Result(rs);
                    w.Done(0xFF, 0x11, 0xC1, rs.Rows.Count);
                }
                else if (cols[i].Name == "rows_affected") affected = Convert.ToInt64(row[i] is DBNull ? 0 : row[i]);
                else if (cols[i].Type != "void")
                    outputs.Add((ps.First(p => p.Output && string.Equals(p.Name.TrimStart('@'), cols[i].Name, StringComparison.OrdinalIgnoreCase)), row[i]));
            }
        if (affected >= 0) w.Done(0xFF, 0x11, 0xC3, affected);
        return outputs;
    }
}

/// <summary>The T-SQL idioms of the project's SQL, as PostgreSQL writes them.</summary>
static class Rewrite
{
    public static string Sql(string sql)
    {
        var parts = SplitLiterals(sql);
        for (int i = 0; i < parts.Count; i += 2)
        {
            string p = parts[i];
            p = Regex.Replace(p, @"\[([^\]]*)\]", m => Regex.IsMatch(m.Groups[1].Value, @"^[A-Za-z_][A-Za-z0-9_]*$") ? m.Groups[1].Value : "\"" + m.Groups[1].Value + "\"");
            p = Regex.Replace(p, @"\bdbo\.", "", RegexOptions.IgnoreCase);
            p = Regex.Replace(p, @"\bgetdate\s*\(\s*\)", "localtimestamp", RegexOptions.IgnoreCase);
            parts[i] = p;
        }
        sql = string.Concat(parts);
        // Only convert to varchar with style 121 is rewritten. Its length is ignored, so
        // convert(varchar(10), d, 121) returns the full timestamp where SQL Server cuts it to the
        // date.
        sql = Convert121(sql);
        return Top(sql);
    }

    /// <summary>Splits the text into code and string literals: even indexes code, odd indexes literals.</summary>
    static List<string> SplitLiterals(string sql)
    {
        var parts = new List<string>();
        int start = 0, i = 0;
        while (i < sql.Length)
        {
            if (sql[i] == '\'')
            {
                parts.Add(sql.Substring(start, i - start));
                int j = i + 1;
                while (j < sql.Length && !(sql[j] == '\'' && (j + 1 >= sql.Length || sql[j + 1] != '\''))) j += sql[j] == '\'' ? 2 : 1;
                parts.Add(sql.Substring(i, Math.Min(j + 1, sql.Length) - i));
                start = i = j + 1;
            }
            else i++;
        }
        parts.Add(start < sql.Length ? sql.Substring(start) : "");
        return parts;
    }

    /// <summary>The index just past the parenthesis that closes the one open at from, skipping literals.</summary>
    static int Close(string sql, int from)
    {
        int depth = 0;
        for (int i = from; i < sql.Length; i++)
        {
            char c = sql[i];
            if (c == '\'') { i++; while (i < sql.Length && !(sql[i] == '\'' && (i + 1 >= sql.Length || sql[i + 1] != '\''))) i += sql[i] == '\'' ? 2 : 1; }
            else if (c == '(') depth++;
            else if (c == ')' && --depth < 0) return i;
            else if (c == ';' && depth == 0) return i;
        }
        return sql.Length;
    }

    static string Convert121(string sql)
    {
        var rx = new Regex(@"\bconvert\s*\(\s*n?varchar\s*(\(\s*\d+\s*\))?\s*,", RegexOptions.IgnoreCase);
        for (var m = rx.Match(sql); m.Success; m = rx.Match(sql, m.Index + 1))
        {
            int end = Close(sql, m.Index + m.Length);
            string inner = sql.Substring(m.Index + m.Length, end - m.Index - m.Length);
            var style = Regex.Match(inner, @",\s*121\s*$");
            if (style.Success)
                sql = sql.Substring(0, m.Index) + "to_char(" + inner.Substring(0, style.Index) + ", 'YYYY-MM-DD HH24:MI:SS.MS')" + sql.Substring(end + 1);
        }
        return sql;
    }

    static string Top(string sql)
    {
        // Only a select with a literal TOP count is handled, as a LIMIT at the end of that select;
        // TOP with a variable, PERCENT or WITH TIES, and TOP in UPDATE or DELETE, are not handled
        // here.
        var rx = new Regex(@"\bselect(\s+distinct)?\s+top\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);
        var m = rx.Match(sql);
        while (m.Success)
        {
            string head = "select" + m.Groups[1].Value + " ";
            int end = Close(sql, m.Index + m.Length);
            sql = sql.Substring(0, m.Index) + head + sql.Substring(m.Index + m.Length, end - m.Index - m.Length) + " limit " + m.Groups[2].Value + " " + sql.Substring(end);
            m = rx.Match(sql);
        }
        return sql;
    }

    /// <summary>A result column's name with the case it is written with in the SQL text.</summary>
    public static string NameAsWritten(string name, string sql)
    {
        if (sql == "" || name != name.ToLowerInvariant()) return name;
        // PostgreSQL folds unquoted names to lower case, so the case is taken from the first
        // case-insensitive match in the text. That match may be a different occurrence from the
        // select-list name SQL Server would report.
        var m = Regex.Match(sql, @"(?<![A-Za-z0-9_])" + Regex.Escape(name) + @"(?![A-Za-z0-9_])", RegexOptions.IgnoreCase);
        return m.Success ? m.Value : name;
    }
}
