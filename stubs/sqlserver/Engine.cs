// Stand-in for SQL Server: the SQLite side. One SQLite connection shared by all clients,
// each batch or RPC run under one lock; T-SQL conversion rules, functions and collations
// (case-insensitive text, datetime compared as dates) registered as SQLite functions.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlStandIn;

class Var(string type, object val) { public string Type = type; public object Val = val; }

class Engine
{
    readonly SqliteConnection C;
    readonly object G = new();
    public int Tran;
    readonly Dictionary<string, List<(string N, string T, bool Id)>> schema = new(StringComparer.OrdinalIgnoreCase);
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly DateTime D1900 = new(1900, 1, 1);

    public Engine(string path)
    {
        C = new SqliteConnection("Data Source=" + path + ";Pooling=False");
        C.Open();
        C.CreateCollation("CI", (a, b) => string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase));
        C.CreateCollation("DT", (a, b) =>
        {
            if (a.Length == 23 && b.Length == 23) return string.CompareOrdinal(a, b);
            var x = ParseDt(a); var y = ParseDt(b);
            return x != null && y != null ? x.Value.CompareTo(y.Value) : string.CompareOrdinal(a, b);
        });
        Fn("tsc", a => Conv(a[0], (string)a[1], a.Length > 2 ? Convert.ToInt32(a[2]) : -1, false));
        Fn("tsw", a => Conv(a[0], (string)a[1], -1, true));
        Fn("charindex", a => a[0] == null || a[1] == null ? null :
            (long)Str(a[1]).IndexOf(Str(a[0]), Math.Max(0, Math.Min(Str(a[1]).Length, a.Length > 2 ? Convert.ToInt32(a[2]) - 1 : 0)), StringComparison.OrdinalIgnoreCase) + 1);
        Fn("len", a => a[0] == null ? null : (long)Str(a[0]).TrimEnd(' ').Length);
        Fn("getdate", a => Canon(DateTime.Now), false);
        Query("create table if not exists __procs(name text primary key collate nocase, params text, body text)");
    }

    void Fn(string name, Func<object[], object> f, bool det = true) =>
        C.CreateFunction<object>(name, a =>
        {
            try { return f(a.Select(x => x is DBNull ? null : x).ToArray()); }
            catch (SqlErr e) { throw new Exception(e.Num + "|" + e.Message); }
        }, det);

    static string Str(object o) => Convert.ToString(o, Inv);
    static Exception Fail(int n, string m) => new SqlErr(n, m);

    public void Close() => C.Close();

    // Runs a batch (client SQL, sp_executesql or an init file) under the global lock.
    public void Run(string sql, Dictionary<string, Var> vars, Resp r) => Locked(r, sql, () => new Batch(this, sql, vars ?? new(), r).Go());

    public int CallProc(string name, List<(string, Var)> args, Resp r)
    {
        int ret = 0;
        Locked(r, "exec " + name, () => ret = new Batch(this, "", new(), r).Call(name, args));
        return ret;
    }

    // Errors go to the client (and to stderr, with the SQL); a transaction left open is rolled back.
    void Locked(Resp r, string what, Action a)
    {
        lock (G)
        {
            try { a(); }
            catch (Exception e)
            {
                var x = e as SqlErr ?? new SqlErr(50000, "not supported: " + e.Message);
                r.Error(x.Num, x.Message);
                Console.Error.WriteLine($"error {x.Num}: {x.Message}\n  in: {what.Trim()}");
            }
            finally
            {
                if (Tran > 0) { Tran = 0; Query("rollback"); }
            }
        }
    }

    public void Begin() { if (Tran++ == 0) Query("begin"); }
    public void Commit()
    {
        if (Tran == 0) throw Fail(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (--Tran == 0) Query("commit");
    }
    public void Rollback()
    {
        if (Tran == 0) throw Fail(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        Tran = 0; Query("rollback");
    }

    // Runs one SQLite statement; @names are bound through bind. Returns columns (typed for TDS), rows and changes.
    public (Col[] cols, List<object[]> rows, int n) Query(string sql, Func<string, object> bind = null, Func<string, string> hint = null)
    {
        var db = C.Handle;
        if (raw.sqlite3_prepare_v2(db, sql, out sqlite3_stmt st) != 0) throw Err(db);
        using (st)
        {
            for (int i = 1, pc = raw.sqlite3_bind_parameter_count(st); i <= pc; i++)
            {
                var v = bind(raw.sqlite3_bind_parameter_name(st, i).utf8_to_string());
                _ = v switch
                {
                    null => raw.sqlite3_bind_null(st, i),
                    long l => raw.sqlite3_bind_int64(st, i, l),
                    int n => raw.sqlite3_bind_int64(st, i, n),
                    double d => raw.sqlite3_bind_double(st, i, d),
                    byte[] b => raw.sqlite3_bind_blob(st, i, b),
                    _ => raw.sqlite3_bind_text(st, i, Str(v)),
                };
            }
            int nc = raw.sqlite3_column_count(st), rc;
            var cols = new Col[nc];
            var decl = new string[nc];
            for (int i = 0; i < nc; i++)
            {
                cols[i] = new Col { Name = raw.sqlite3_column_name(st, i).utf8_to_string() };
                decl[i] = raw.sqlite3_column_decltype(st, i).utf8_to_string() ?? hint?.Invoke(cols[i].Name);
            }
            var rows = new List<object[]>();
            while ((rc = raw.sqlite3_step(st)) == raw.SQLITE_ROW)
            {
                var r = new object[nc];
                for (int i = 0; i < nc; i++)
                    r[i] = raw.sqlite3_column_type(st, i) switch
                    {
                        raw.SQLITE_INTEGER => raw.sqlite3_column_int64(st, i),
                        raw.SQLITE_FLOAT => raw.sqlite3_column_double(st, i),
                        raw.SQLITE_TEXT => raw.sqlite3_column_text(st, i).utf8_to_string(),
                        raw.SQLITE_BLOB => raw.sqlite3_column_blob(st, i).ToArray(),
                        _ => null,
                    };
                rows.Add(r);
            }
            if (rc != raw.SQLITE_DONE) throw Err(db);
            for (int i = 0; i < nc; i++) Type(cols[i], decl[i], rows, i);
            return (cols, rows, raw.sqlite3_changes(db));
        }
    }

    static SqlErr Err(sqlite3 db)
    {
        var m = raw.sqlite3_errmsg(db).utf8_to_string();
        Match x;
        if ((x = Regex.Match(m, @"^(\d+)\|(.*)$", RegexOptions.Singleline)).Success) return new SqlErr(int.Parse(x.Groups[1].Value), x.Groups[2].Value);
        if ((x = Regex.Match(m, "^no such table: (.*)")).Success) return new SqlErr(208, $"Invalid object name '{x.Groups[1].Value}'.");
        if ((x = Regex.Match(m, "^no such column: (.*)")).Success) return new SqlErr(207, $"Invalid column name '{x.Groups[1].Value}'.");
        return new SqlErr(m.Contains("syntax error") ? 102 : 50000, m);
    }

    // The TDS type of a result column: from the declared type where SQLite knows it, else from the values.
    static void Type(Col c, string decl, List<object[]> rows, int i)
    {
        var m = Regex.Match((decl ?? "").ToLowerInvariant(), @"^(\w+)\s*(?:\(\s*(\d+)\s*(?:,\s*(\d+))?)?");
        string b = m.Groups[1].Value;
        c.K = b switch
        {
            "int" or "integer" or "smallint" or "tinyint" => 'i',
            "bigint" => 'l',
            "bit" => 'b',
            "float" or "real" or "double" => 'f',
            "decimal" or "numeric" or "money" or "smallmoney" => 'd',
            "datetime" or "smalldatetime" or "date" or "datetime2" => 't',
            "" => '?',
            _ => 's',
        };
        if (b.EndsWith("money")) { c.P = 19; c.S = 4; }
        else if (c.K == 'd' && m.Groups[2].Success) { c.P = byte.Parse(m.Groups[2].Value); c.S = m.Groups[3].Success ? byte.Parse(m.Groups[3].Value) : (byte)0; }
        bool str = false, num = false, dbl = false, big = false, canon = true, dates = true;
        foreach (var r in rows)
        {
            var v = r[i];
            if (v is long l) { num = true; big |= l < int.MinValue || l > int.MaxValue; }
            else if (v is double) num = dbl = true;
            else if (v is string s) { str = true; canon &= IsCanon(s); dates &= c.K == 't' && ParseDt(s) != null; }
            else if (v != null) { str = true; canon = false; }
        }
        bool ok = c.K switch { 's' => true, 'i' or 'l' or 'b' => !str && !dbl, 'f' or 'd' => !str, 't' => !num && dates, _ => false };
        if (!ok) c.K = str ? (num || !canon ? 's' : 't') : dbl ? 'f' : num ? 'i' : 's';
        if (c.K == 'i' && big) c.K = 'l';
    }

    static bool IsCanon(string s) => s.Length == 23 && Regex.IsMatch(s, @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d\d\d$");

    // Columns of a table: name, declared type, identity.
    public List<(string N, string T, bool Id)> Cols(string table)
    {
        if (schema.TryGetValue(table, out var l)) return l;
        var r = Query("select name, type, pk from pragma_table_info(@t)", _ => table).rows;
        if (r.Count == 0) throw Fail(208, $"Invalid object name '{table}'.");
        return schema[table] = r.Select(x => ((string)x[0], (string)x[1], (long)x[2] == 1 && ((string)x[1]).Equals("integer", StringComparison.OrdinalIgnoreCase))).ToList();
    }
    public void SchemaChanged() { schema.Clear(); decls = null; }

    // The declared type of a column name in any table (numeric ones first), to type computed columns.
    Dictionary<string, string> decls;
    public string Decl(string col)
    {
        if (decls == null)
        {
            decls = new(StringComparer.OrdinalIgnoreCase);
            foreach (var r in Query("select p.name, p.type from sqlite_master m, pragma_table_info(m.name) p where m.type = 'table' order by p.type like '%numeric%'").rows)
                decls[(string)r[0]] = (string)r[1];
        }
        return decls.GetValueOrDefault(col);
    }

    public void Backup(string path)
    {
        if (Tran > 0) throw Fail(3021, "Cannot perform a backup or restore operation within a transaction.");
        File.Delete(path);
        Query("vacuum into @p", _ => path);
    }

    public void Restore(string path)
    {
        if (Tran > 0) throw Fail(3021, "Cannot perform a backup or restore operation within a transaction.");
        if (!File.Exists(path)) throw Fail(3201, $"Cannot open backup device '{path}'. Operating system error 2(The system cannot find the file specified.).");
        raw.sqlite3_open_v2(path, out sqlite3 src, raw.SQLITE_OPEN_READONLY, null);
        using (src)
        {
            var bk = raw.sqlite3_backup_init(C.Handle, "main", src, "main");
            int rc = raw.sqlite3_backup_step(bk, -1);
            raw.sqlite3_backup_finish(bk);
            if (rc != raw.SQLITE_DONE) throw Fail(3241, $"The media family on device '{path}' is incorrectly formed. SQL Server cannot process this media family.");
        }
        SchemaChanged();
    }

    // SQL Server's conversion of v to type (convert/cast, assignment; write = storing into a column).
    public static object Conv(object v, string type, int style, bool write)
    {
        if (v == null || v is DBNull) return null;
        var m = Regex.Match(type.ToLowerInvariant(), @"^(\w+)\s*(?:\(\s*(\w+)\s*(?:,\s*(\d+))?\s*\))?");
        string b = m.Groups[1].Value, s = v as string;
        switch (b)
        {
            case "datetime" or "smalldatetime" or "date" or "datetime2":
                var d = s == null ? D1900.AddDays(Convert.ToDouble(v)) : ParseDt(s) ?? throw Fail(241, "Conversion failed when converting date and/or time from character string.");
                return Canon(b == "date" ? d.Date : b == "smalldatetime" ? d.Date.AddMinutes(Math.Round(d.TimeOfDay.TotalMinutes)) : d);
            case "int" or "integer" or "bigint" or "smallint" or "tinyint" or "bit":
                long l;
                if (v is long x) l = x;
                else if (v is double f) l = (long)Math.Truncate(f);
                else if (s.Trim() == "") l = 0;
                else if (!long.TryParse(s.Trim(), NumberStyles.AllowLeadingSign, Inv, out l))
                    throw Fail(245, $"Conversion failed when converting the varchar value '{s}' to data type {b}.");
                return b == "bit" ? (l != 0 ? 1L : 0L) : l;
            case "decimal" or "numeric" or "money" or "smallmoney" or "float" or "real":
                double n;
                if (v is long y) n = y;
                else if (v is double z) n = z;
                else if (s.Trim() == "" && b is "float" or "real") n = 0;
                else if (!double.TryParse(s.Trim(), NumberStyles.Float, Inv, out n))
                    throw Fail(8114, $"Error converting data type varchar to {b}.");
                if (b is "decimal" or "numeric") n = Math.Round(n, m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0, MidpointRounding.AwayFromZero);
                return n == Math.Floor(n) && Math.Abs(n) < 1e15 ? (long)n : n;
            case "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" or "sysname":
                string r = s != null ? (IsCanon(s) && !write ? DateStyle(s, style) : s) : v is double dd ? dd.ToString("0.0###############", Inv) : Str(v);
                int len = !m.Groups[2].Success ? (write ? int.MaxValue : 30) : m.Groups[2].Value == "max" ? int.MaxValue : int.Parse(m.Groups[2].Value);
                if (r.Length <= len) return r;
                if (write) throw Fail(8152, "String or binary data would be truncated.");
                return r[..len];
        }
        if (write) return v;
        throw Fail(243, $"Type {b} is not a defined system type.");
    }

    static string DateStyle(string s, int style)
    {
        var d = ParseDt(s).Value;
        return style switch
        {
            -1 or 0 or 100 => $"{d.ToString("MMM", Inv)} {d.Day,2} {d.Year} {(d.Hour + 11) % 12 + 1,2}:{d:mm}{(d.Hour < 12 ? "AM" : "PM")}",
            101 => d.ToString("MM/dd/yyyy", Inv),
            111 => d.ToString("yyyy/MM/dd", Inv),
            112 => d.ToString("yyyyMMdd", Inv),
            108 => d.ToString("HH:mm:ss", Inv),
            20 or 120 => d.ToString("yyyy-MM-dd HH:mm:ss", Inv),
            21 or 121 => s,
            23 => d.ToString("yyyy-MM-dd", Inv),
            _ => throw Fail(281, $"{style} is not a valid style number when converting from datetime to a character string."),
        };
    }

    static readonly string[] Fmts = {
        "yyyy-M-d", "yyyy-M-d H:m", "yyyy-M-d H:m:s", "yyyy-M-d H:m:s.FFFFFFF", "yyyy-M-dTH:m:s", "yyyy-M-dTH:m:s.FFFFFFF",
        "yyyy/M/d", "yyyy/M/d H:m", "yyyy/M/d H:m:s", "yyyy/M/d H:m:s.FFFFFFF", "yyyy.M.d", "yyyyMMdd", "yyyyMMdd H:m:s",
        "M/d/yyyy", "M/d/yyyy H:m", "M/d/yyyy H:m:s", "M/d/yyyy h:m:s tt", "M/d/yyyy h:m tt", "yyyy-M-d h:m:s tt", "yyyy/M/d h:m:s tt",
        "MMM d yyyy", "MMM d yyyy h:mmtt", "H:m", "H:m:s", "H:m:s.FFFFFFF" };

    // A date string in any form SQL Server takes from the pages; rounded to datetime's 1/300 s.
    public static DateTime? ParseDt(string s)
    {
        s = s.Trim();
        if (s == "") return D1900;
        if (!DateTime.TryParseExact(s, Fmts, Inv, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault, out var d)) return null;
        if (d.Year == 1 && d.DayOfYear == 1) d = D1900 + d.TimeOfDay;
        if (d.Year < 1753) return null;
        return d.Date.AddMilliseconds(Math.Round(Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3) / 0.3));
    }

    public static string Canon(DateTime d) =>
        d.Date.AddMilliseconds(Math.Round(Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3) / 0.3)).ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);
}
