// Stand-in for SQL Server: the T-SQL side. Splits a batch into statements (T-SQL needs no
// separators between them), runs the control flow itself (begin/end, if/else, return,
// transactions, variables, stored procedures, backup/restore) and translates each statement
// the project's SQL uses into SQLite SQL for Engine. Anything else is a SQL error.
using System.Text;
using System.Text.RegularExpressions;

namespace SqlStandIn;

// K: i identifier/keyword, q [quoted] identifier, s string, n number, v @variable, o operator
record Tok(char K, string S, int P, int E);
class SqlErr(int num, string msg) : Exception(msg) { public int Num = num; }
class Stmt { public char K; public int A, B; public List<Stmt> Body; public Stmt Then, Else; }

class Batch
{
    readonly Engine E;
    readonly string Src;
    readonly List<Tok> T;
    readonly Dictionary<string, Var> V;
    readonly Resp R;
    public int Ret;
    object Ident; // SCOPE_IDENTITY(): the identity of this batch's last insert
    readonly Dictionary<string, string> Hints = new(StringComparer.OrdinalIgnoreCase);

    public Batch(Engine e, string src, Dictionary<string, Var> v, Resp r) { E = e; Src = src; T = Lex(src); V = v; R = r; }

    public void Go() { int i = 0; Run(List(ref i, false)); }

    static Exception Syntax(string near) => new SqlErr(102, $"Incorrect syntax near '{near}'.");
    static Exception NotSupported(string what) => new SqlErr(50000, "not supported: " + what);

    // ---- lexing and statement structure ----

    static List<Tok> Lex(string s)
    {
        var t = new List<Tok>();
        for (int i = 0, n = s.Length; i < n;)
        {
            char c = s[i];
            int st = i;
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? n : e + 2; continue; }
            if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
            if (c == '\'')
            {
                var sb = new StringBuilder();
                for (i++; ; i++)
                {
                    if (i >= n) throw new SqlErr(105, $"Unclosed quotation mark after the character string '{sb}'.");
                    if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') i++; else break; }
                    sb.Append(s[i]);
                }
                t.Add(new Tok('s', sb.ToString(), st, ++i));
            }
            else if (c == '[' || c == '"')
            {
                int e = s.IndexOf(c == '[' ? ']' : '"', i + 1);
                if (e < 0) throw Syntax(s[i..]);
                t.Add(new Tok('q', s[(i + 1)..e], st, i = e + 1));
            }
            else if (char.IsLetter(c) || c is '_' or '#' or '@')
            {
                i++;
                if (c == '@' && i < n && s[i] == '@') i++;
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '#' or '$')) i++;
                t.Add(new Tok(c == '@' ? 'v' : 'i', s[st..i], st, i));
            }
            else if (char.IsDigit(c) || c == '.' && i + 1 < n && char.IsDigit(s[i + 1]))
            {
                while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                t.Add(new Tok('n', s[st..i], st, i));
            }
            else
            {
                var two = i + 1 < n ? s.Substring(i, 2) : "";
                i += two is "<>" or "!=" or ">=" or "<=" or "!<" or "!>" ? 2 : 1;
                t.Add(new Tok('o', s[st..i], st, i));
            }
        }
        return t;
    }

    string W(int i) => i >= 0 && i < T.Count && T[i].K == 'i' ? T[i].S.ToLowerInvariant() : "";
    bool Is(int i, string s) => i >= 0 && i < T.Count && T[i].K == 'o' && T[i].S == s;

    static readonly HashSet<string> Starters = new() {
        "select", "insert", "update", "delete", "declare", "set", "if", "begin", "commit", "rollback", "truncate", "create",
        "exec", "execute", "use", "backup", "restore", "alter", "return", "kill", "drop", "while" };

    List<Stmt> List(ref int i, bool block)
    {
        var l = new List<Stmt>();
        while (i < T.Count)
            if (Is(i, ";")) i++;
            else if (W(i) != "end") l.Add(Parse(ref i));
            else if (block) { i++; return l; }
            else throw Syntax("end");
        return block ? throw Syntax("begin") : l;
    }

    Stmt Parse(ref int i)
    {
        string w = W(i);
        if (w == "begin" && W(i + 1) is not ("tran" or "transaction")) { i++; return new Stmt { K = 'b', Body = List(ref i, true) }; }
        if (w == "else") throw new SqlErr(156, "Incorrect syntax near the keyword 'else'.");
        int e = End(i);
        if (w != "if") { var s = new Stmt { K = 's', A = i, B = e }; i = e; return s; }
        var f = new Stmt { K = 'f', A = i + 1, B = e };
        i = e;
        if (i >= T.Count) throw Syntax(T[^1].S);
        f.Then = Parse(ref i);
        int j = i;
        while (Is(j, ";")) j++;
        if (W(j) == "else") { i = j + 1; f.Else = Parse(ref i); }
        return f;
    }

    // End (exclusive) of the simple statement starting at i: the next statement keyword outside
    // parentheses, ';', or the 'end'/'else' of an enclosing block or if.
    int End(int i)
    {
        string f = W(i);
        if (f == "create" && W(i + 1) is "proc" or "procedure") return T.Count;
        int d = 0, cs = 0;
        bool open = f is "update" or "alter" or "insert";
        for (int j = i + 1; j < T.Count; j++)
        {
            var t = T[j];
            if (t.K == 'o') { d += t.S == "(" ? 1 : t.S == ")" ? -1 : 0; if (t.S == ";" && d == 0) return j; continue; }
            if (d > 0 || t.K != 'i') continue;
            string w = t.S.ToLowerInvariant(), p = W(j - 1);
            if (w == "case") cs++;
            else if (w == "end") { if (cs == 0) return j; cs--; }
            else if (w == "else") { if (cs == 0) return j; }
            else if (open && (f == "insert" ? w is "select" or "values" : w == "set")) open = false;
            else if (w == "select" && p is "union" or "all" or "except" or "intersect") { }
            else if (w == "rollback" && p == "with") { }
            else if (Starters.Contains(w)) return j;
        }
        return T.Count;
    }

    // The parenthesis matching the one at i (dir -1: a closing one, searching back).
    int Match(int i, int dir = 1)
    {
        string o = dir > 0 ? "(" : ")", c = dir > 0 ? ")" : "(";
        for (int d = 0, j = i; j >= 0 && j < T.Count; j += dir)
            if (Is(j, o)) d++;
            else if (Is(j, c) && --d == 0) return j;
        throw Syntax(o);
    }

    // Comma-separated parts of [a, b) outside parentheses.
    List<(int a, int b)> Split(int a, int b)
    {
        var r = new List<(int, int)>();
        if (a >= b) return r;
        int s = a;
        for (int j = a; j < b; j++)
            if (Is(j, "(")) j = Match(j);
            else if (Is(j, ",")) { r.Add((s, j)); s = j + 1; }
        r.Add((s, b));
        return r;
    }

    int Find(int a, int b, string w)
    {
        for (int j = a; j < b; j++)
            if (Is(j, "(")) j = Match(j);
            else if (W(j) == w) return j;
        return b;
    }

    string Text(int a, int b) => a >= b ? "" : Src[T[a].P..T[b - 1].E];
    string Name(ref int i)
    {
        if (i >= T.Count || T[i].K is not ('i' or 'q')) throw Syntax(i < T.Count ? T[i].S : "");
        while (Is(i + 1, ".") && i + 2 < T.Count) i += 2;
        return T[i].S;
    }

    // ---- execution ----

    bool Run(List<Stmt> l) => l.All(Exec);

    bool Exec(Stmt s)
    {
        if (s.K == 'b') return Run(s.Body);
        if (s.K == 's') return Simple(s.A, s.B);
        var n = Scalar($"select case when {X(s.A, s.B)} then 1 else 0 end") is long c && c == 1 ? s.Then : s.Else;
        return n == null || Exec(n);
    }

    object Bind(string name) =>
        V.TryGetValue(name.ToLowerInvariant(), out var v) ? v.Val : throw new SqlErr(137, $"Must declare the scalar variable \"{name}\".");

    object Scalar(string sql)
    {
        var r = E.Query(sql, Bind).rows;
        return r.Count > 0 ? r[0][0] : null;
    }

    bool Simple(int a, int b)
    {
        string w = W(a), w1 = W(a + 1);
        switch (w)
        {
            case "select":
                // Any select that mentions sysprocesses returns one spid column with no rows,
                // whereas SQL Server lists its sessions.
                if (T.Skip(a).Take(b - a).Any(t => t.S.Equals("sysprocesses", StringComparison.OrdinalIgnoreCase)))
                    R.Rows([new Col { Name = "spid", K = 'i' }], new());
                else
                {
                    var q = E.Query(Sel(a, b), Bind, n => Hints.GetValueOrDefault(n));
                    R.Rows(q.cols, q.rows);
                }
                break;
            case "insert" or "update" or "delete":
                int n = E.Query(w == "insert" ? Ins(a, b) : w == "update" ? Upd(a, b) : Del(a, b), Bind).n;
                if (w == "insert" && n > 0) Ident = Scalar("select last_insert_rowid()");
                R.Done(0x11, w == "insert" ? 0xC3 : w == "update" ? 0xC5 : 0xC4, n);
                break;
            case "declare": Declare(a + 1, b); break;
            // Apart from @variable assignment, only the listed options are accepted, and they have
            // no effect here. In SQL Server, nocount stops row-count messages and xact_abort makes
            // an error roll back the open transaction.
            case "set":
                if (T[a + 1].K == 'v')
                {
                    if (!Is(a + 2, "=")) throw Syntax(T[a + 1].S);
                    var name = T[a + 1].S.ToLowerInvariant();
                    if (!V.TryGetValue(name, out var v)) throw new SqlErr(137, $"Must declare the scalar variable \"{T[a + 1].S}\".");
                    v.Val = Engine.Conv(Scalar("select " + X(a + 3, b)), v.Type, -1, false);
                }
                else if (w1 is not ("xact_abort" or "nocount" or "ansi_nulls" or "quoted_identifier" or "ansi_padding" or "ansi_warnings"
                         or "arithabort" or "concat_null_yields_null" or "identity_insert"))
                    throw NotSupported(Text(a, b));
                break;
            case "begin": E.Begin(); break;
            case "commit": E.Commit(); break;
            case "rollback": E.Rollback(); break;
            case "return":
                if (a + 1 < b) Ret = Convert.ToInt32(Scalar("select " + X(a + 1, b)));
                return false;
            case "truncate":
                {
                    int i = a + 2;
                    var t = Name(ref i);
                    if (w1 != "table") throw Syntax(T[a + 1].S);
                    E.Query($"delete from \"{t}\"");
                    E.Query("delete from sqlite_sequence where name = @t collate nocase", _ => t);
                    break;
                }
            case "use":
                // use only reports the new name and records it in R.Db. Every later statement
                // still runs against the same Engine, whereas SQL Server switches to that
                // database.
                R.Env(1, T[a + 1].S, R.Db ?? "");
                R.Db = T[a + 1].S;
                break;
            case "backup" or "restore":
                {
                    int d = Find(a, b, "disk");
                    if (w1 != "database" || !Is(d + 1, "=")) throw NotSupported(Text(a, b));
                    // Only the disk path is passed to the Engine, and options after with are
                    // ignored, whereas SQL Server applies them (for example init or replace).
                    var path = Convert.ToString(Scalar("select " + X(d + 2, Find(d, b, "with"))))?.TrimEnd() ?? "";
                    if (w == "backup") E.Backup(path); else E.Restore(path);
                    break;
                }
            // alter database is accepted and does nothing here, whereas SQL Server changes the
            // database's settings.
            case "alter" when w1 == "database": break;
            case "alter" when w1 == "table": // alter table t add c type (tj/leave_month's tally)
                E.Query("alter table " + Text(a + 2, b));
                E.SchemaChanged();
                break;
            // kill is accepted and does nothing here, whereas SQL Server ends the named session.
            case "kill": break;
            case "create":
                if (w1 == "table") CreateTable(a, b);
                else if (w1 is "proc" or "procedure")
                {
                    int i = a + 2;
                    var name = Name(ref i);
                    int k = Find(++i, b, "as");
                    if (k == b) throw Syntax(name);
                    // The parameter text and the body are kept as plain text in __procs and parsed
                    // only when Call runs them. A syntax error in the body therefore shows at the
                    // call, while SQL Server reports it at create procedure.
                    E.Query("insert into __procs values (@n, @p, @b)", p => p == "@n" ? name : p == "@p" ? Text(i, k) : Src[T[k].E..]);
                }
                else throw NotSupported(Text(a, b));
                break;
            // Starter keywords with no case above, such as while, drop and exec inside a batch,
            // give a not supported error 50000 here, though SQL Server runs them.
            default: throw Starters.Contains(w) ? NotSupported(Text(a, b)) : Syntax(T[a].S);
        }
        return true;
    }

    void Declare(int a, int b)
    {
        foreach (var (s, e) in Split(a, b))
        {
            if (T[s].K != 'v') throw Syntax(T[s].S);
            int eq = s + 1;
            while (eq < e && !Is(eq, "=")) eq++;
            var type = Text(s + 1, eq);
            // Table variables give a not supported error, though SQL Server accepts declare @t
            // table (...).
            if (W(s + 1) == "table") throw NotSupported("table variables");
            if (W(s + 1) is "char" or "varchar" or "nchar" or "nvarchar" && !Is(s + 2, "(")) type += "(1)";
            V[T[s].S.ToLowerInvariant()] = new Var(type, eq < e ? Engine.Conv(Scalar("select " + X(eq + 1, e)), type, -1, false) : null);
        }
    }

    // Runs a procedure stored by create procedure (an RPC call), with its parameters bound by name.
    public int Call(string name, List<(string n, Var v)> args)
    {
        var row = E.Query("select params, body from __procs where name = @n", _ => name).rows;
        if (row.Count == 0) throw new SqlErr(2812, $"Could not find stored procedure '{name}'.");
        var pb = new Batch(E, (string)row[0][0], new(), R);
        var body = new Batch(E, (string)row[0][1], new(), R);
        int a = 0, b = pb.T.Count, used = 0;
        if (pb.Is(0, "(")) { a = 1; b--; }
        foreach (var (s, e) in pb.Split(a, b))
        {
            string pn = pb.T[s].S;
            int eq = s + 1;
            while (eq < e && !pb.Is(eq, "=") && pb.W(eq) is not ("output" or "out" or "readonly")) eq++;
            string type = pb.Text(s + 1, eq);
            int ai = args.FindIndex(x => x.n.Equals(pn, StringComparison.OrdinalIgnoreCase));
            object val;
            if (ai >= 0) { val = args[ai].v.Val; used++; }
            else if (pb.Is(eq, "=")) { int d = eq + 1; while (d < e && pb.W(d) is not ("output" or "out")) d++; val = pb.Scalar("select " + pb.X(eq + 1, d)); }
            else throw new SqlErr(201, $"Procedure or function '{name}' expects parameter '{pn}', which was not supplied.");
            body.V[pn.ToLowerInvariant()] = new Var(type, Engine.Conv(val, type, -1, false));
        }
        if (used < args.Count) throw new SqlErr(8144, $"Procedure or function {name} has too many arguments specified.");
        body.Go();
        return body.Ret;
    }

    // ---- translation into SQLite ----

    static readonly HashSet<string> Fns = new() {
        "count", "sum", "max", "min", "avg", "abs", "upper", "lower", "ltrim", "rtrim", "replace", "round", "coalesce", "nullif",
        "charindex", "len", "getdate" };
    static readonly HashSet<string> Kws = new() {
        "in", "exists", "values", "as", "and", "or", "not", "on", "from", "join", "where", "when", "then", "else", "select", "by",
        "if", "is", "like", "between", "union", "all", "case", "any", "some", "into", "set", "return", "distinct", "with", "end",
        "having", "outer", "inner", "cross", "key", "unique", "check", "default", "primary", "table", "null" };

    static bool IsChar(string type) => type.ToLowerInvariant().TrimStart('n') is var t && (t.StartsWith("char") || t.StartsWith("varchar") || t.StartsWith("text"));

    // An expression (or any token run) in SQLite syntax.
    string X(int a, int b)
    {
        var sb = new StringBuilder();
        var cat = Concat(a, b);
        for (int i = a; i < b; i++)
        {
            var t = T[i];
            if (t.K is 'i' or 'q' && t.S.Equals("dbo", StringComparison.OrdinalIgnoreCase) && Is(i + 1, ".")) { i++; continue; }
            if (sb.Length > 0) sb.Append(' ');
            switch (t.K)
            {
                case 's': sb.Append('\'').Append(t.S.Replace("'", "''")).Append('\''); break;
                case 'q': sb.Append('"').Append(t.S.Replace("\"", "\"\"")).Append('"'); break;
                case 'n': sb.Append(t.S); break;
                // @@error always reads as 0 and any other @@ name is not supported. SQL Server
                // gives the previous statement's error number and offers many such functions.
                case 'v':
                    var v = t.S.ToLowerInvariant();
                    sb.Append(v switch
                    {
                        "@@error" => "0",
                        _ when v.StartsWith("@@") => throw NotSupported(t.S),
                        _ => v,
                    });
                    break;
                case 'o':
                    if (t.S == "(") { int e = Match(i); sb.Append('(').Append(W(i + 1) == "select" ? Sel(i + 1, e) : X(i + 1, e)).Append(')'); i = e; }
                    else sb.Append(cat.Contains(i) ? "||" : t.S == "!<" ? ">=" : t.S == "!>" ? "<=" : t.S);
                    break;
                default:
                    string w = t.S.ToLowerInvariant();
                    if (Is(i + 1, "(") && !Kws.Contains(w) && !Is(i - 1, "."))
                    {
                        int e = Match(i + 1);
                        sb.Append(Func(w, i + 2, e));
                        i = e;
                    }
                    else sb.Append(t.S);
                    break;
            }
        }
        return sb.ToString();
    }

    string Func(string f, int a, int b)
    {
        var args = Split(a, b);
        switch (f)
        {
            case "convert" or "cast":
                string type, expr, style = "";
                if (f == "cast")
                {
                    int k = a;
                    for (int j = a; j < b; j++) { if (Is(j, "(")) j = Match(j); else if (W(j) == "as") k = j; }
                    if (k == a) throw Syntax("cast");
                    type = Text(k + 1, b); expr = X(a, k);
                }
                else
                {
                    if (args.Count < 2) throw Syntax("convert");
                    type = Text(args[0].a, args[0].b); expr = X(args[1].a, args[1].b);
                    if (args.Count > 2) style = ", " + X(args[2].a, args[2].b);
                }
                var call = $"tsc({expr}, '{type.Replace("'", "")}'{style})";
                return type.ToLowerInvariant().Contains("date") ? $"({call} collate DT)" : call;
            case "isnull": return $"ifnull({X(a, b)})";
            case "substring": return $"substr({X(a, b)})";
            case "scope_identity" when a == b: return Ident == null ? "null" : Convert.ToString(Ident);
        }
        // left, right, year, dateadd and the other listed names are SQL Server built-ins but give
        // a not supported error here. Only names in Fns and the cases above reach SQLite.
        if (!Fns.Contains(f))
            throw f is "left" or "right" or "year" or "month" or "day" or "datediff" or "dateadd" or "datepart" or "datename" or "isnumeric"
                or "str" or "stuff" or "patindex" or "replicate" or "space" or "floor" or "ceiling" or "newid" or "object_id" or "db_id"
                ? NotSupported(f + "()") : new SqlErr(195, $"'{f}' is not a recognized built-in function name.");
        return $"{f}({X(a, b)})";
    }

    // The '+' operators in [a, b) that join strings: every '+' of a chain with a string operand.
    HashSet<int> Concat(int a, int b)
    {
        var res = new HashSet<int>();
        var chain = new List<int>();
        bool str = false;
        int end = -1;
        for (int i = a; i <= b; i++)
        {
            if (i < b && Is(i, "(")) { i = Match(i); continue; }
            if (i < b && !Is(i, "+")) continue;
            if (i == b || end != i)
            {
                if (str) res.UnionWith(chain);
                chain.Clear();
                if (i == b) break;
                str = Stringy(OpStart(i - 1, a), i);
            }
            chain.Add(i);
            end = OpEnd(i + 1, b);
            str |= Stringy(i + 1, end);
        }
        return res;
    }

    int OpStart(int i, int a)
    {
        if (i < a) return a;
        if (Is(i, ")")) { int j = Match(i, -1); return j - 1 >= a && T[j - 1].K == 'i' && !Kws.Contains(W(j - 1)) ? j - 1 : j; }
        while (i - 2 >= a && Is(i - 1, ".")) i -= 2;
        return i;
    }

    int OpEnd(int i, int b)
    {
        if (i >= b) return b;
        if (T[i].K == 'i' && Is(i + 1, "(")) return Match(i + 1) + 1;
        if (Is(i, "(")) return Match(i) + 1;
        for (i++; i + 1 < b && Is(i, "."); i += 2) { }
        return i;
    }

    bool Stringy(int s, int e)
    {
        if (s >= e) return false;
        var t = T[s];
        if (t.K is 'i' or 'q' && !Is(s + 1, "(")) return IsChar(E.Decl(T[e - 1].S) ?? "");
        if (e - s == 1)
            return t.K == 's' || t.K == 'v' && V.TryGetValue(t.S.ToLowerInvariant(), out var v) && (v.Val is string && !v.Type.Contains("date") || IsChar(v.Type));
        if (Is(s, "(")) { for (int j = s + 1; j < e - 1; j++) { if (Is(j, "(")) j = Match(j); else if (T[j].K == 's') return true; } return false; }
        if (t.K != 'i' || !Is(s + 1, "(")) return false;
        int b = e - 1;
        switch (W(s))
        {
            case "substring" or "ltrim" or "rtrim" or "replace" or "upper" or "lower": return true;
            case "convert": return IsChar(Text(s + 2, Split(s + 2, b)[0].b));
            case "cast": return IsChar(Text(Find(s + 2, b, "as") + 1, b));
            case "isnull" or "coalesce": return Split(s + 2, b).Any(r => Stringy(r.a, OpEnd(r.a, r.b)));
        }
        return false;
    }

    // A select: the first select list gets names as SQL Server gives them (as written; none for expressions).
    string Sel(int a, int b)
    {
        var sb = new StringBuilder("select ");
        int i = a + 1;
        string lim = null;
        if (W(i) is "distinct" or "all") sb.Append(T[i++].S).Append(' ');
        if (W(i) == "top")
        {
            int s = ++i;
            i = Is(i, "(") ? Match(i) + 1 : i + 1;
            lim = X(s, i);
        }
        int e = i;
        for (int d = 0; e < b; e++)
        {
            if (Is(e, "(")) d++;
            else if (Is(e, ")")) d--;
            else if (d == 0 && W(e) is "from" or "into" or "where" or "group" or "order" or "union" or "having" or "except" or "intersect") break;
        }
        // select ... into gives a not supported error, whereas SQL Server creates a new table from
        // the result.
        if (W(e) == "into") throw NotSupported("select ... into");
        sb.AppendJoin(", ", Split(i, e).Select(r => Item(r.a, r.b)));
        sb.Append(' ').Append(X(e, b));
        if (lim != null) sb.Append(" limit ").Append(lim);
        return sb.ToString();
    }

    string Item(int s, int e)
    {
        int l = e - 1, x = e;
        string name = "";
        if (e - s >= 2 && (T[l].K is 'q' or 's' || T[l].K == 'i' && W(l) is not ("end" or "null")) && (T[l - 1].K != 'o' || Is(l - 1, ")")))
        { name = T[l].S; x = W(l - 1) == "as" ? l - 1 : l; }
        else if (T[l].K is 'i' or 'q' && W(l) != "null" && (e - s == 1 || Is(l - 1, "."))) name = T[l].S;
        else if (Is(l, "*")) return X(s, e);
        if (Hint(s, x) is string h) Hints[name] = h;
        return $"{X(s, x)} as \"{name.Replace("\"", "\"\"")}\"";
    }

    // numeric(38,s) for an expression over numeric(p,s) columns (no division), as SQL Server types it.
    string Hint(int s, int e)
    {
        int sc = -1;
        for (int j = s; j < e; j++)
        {
            if (Is(j, "/")) return null;
            if (T[j].K is not ('i' or 'q') || Is(j + 1, "(")) continue;
            var d = Hints.GetValueOrDefault(T[j].S) ?? E.Decl(T[j].S);
            var m = Regex.Match(d ?? "", @"^(?:numeric|decimal)\((\d+), *(\d+)\)", RegexOptions.IgnoreCase);
            if (m.Success) sc = Math.Max(sc, int.Parse(m.Groups[2].Value));
        }
        return sc < 0 ? null : $"numeric(38,{sc})";
    }

    // The write conversion of value expression x into column col of table.
    string Wrap(string table, string col, string x)
    {
        var c = E.Cols(table).FirstOrDefault(c => c.N.Equals(col, StringComparison.OrdinalIgnoreCase));
        return c.N == null ? x : $"tsw({x}, '{c.T}')";
    }

    string Ins(int a, int b)
    {
        int i = a + 1;
        if (W(i) == "into") i++;
        var tbl = Name(ref i);
        var cols = E.Cols(tbl);
        i++;
        List<string> names;
        if (Is(i, "(") && W(i + 1) != "select")
        {
            int e = Match(i);
            names = Split(i + 1, e).Select(r => T[r.a].S).ToList();
            i = e + 1;
        }
        else names = cols.Where(c => !c.Id).Select(c => c.N).ToList();
        var sb = new StringBuilder($"insert into \"{tbl}\" ({string.Join(", ", names.Select(n => $"\"{n}\""))}) ");
        if (W(i) == "select") return sb.Append(Sel(i, b)).ToString();
        if (W(i) != "values") throw Syntax(i < b ? T[i].S : tbl);
        sb.Append("values ");
        for (i++; i < b; i++)
        {
            if (!Is(i, "(")) throw Syntax(T[i].S);
            int e = Match(i);
            var vals = Split(i + 1, e);
            if (vals.Count != names.Count)
                throw new SqlErr(109, "There are more columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.");
            sb.Append('(').AppendJoin(", ", vals.Select((r, k) => Wrap(tbl, names[k], X(r.a, r.b)))).Append(')');
            i = e + 1;
            if (i < b && !Is(i, ",")) throw Syntax(T[i].S);
            if (i < b) sb.Append(", ");
        }
        return sb.ToString();
    }

    string Upd(int a, int b)
    {
        int i = a + 1;
        var tbl = Name(ref i);
        if (W(++i) != "set") throw Syntax(T[i].S);
        int e = Find(++i, b, "where");
        // update ... from gives a not supported error, though SQL Server allows updates that join
        // other tables.
        if (Find(i, e, "from") < e) throw NotSupported("update ... from");
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var sets = Split(i, e).Select(r =>
        {
            int eq = r.a;
            while (eq < r.b && !Is(eq, "=")) eq++;
            if (eq == r.b || T[eq - 1].K == 'v') throw NotSupported(Text(r.a, r.b));
            if (!seen.Add(T[eq - 1].S))
                throw new SqlErr(264, $"The column name '{T[eq - 1].S}' is specified more than once in the SET clause or column list of an INSERT. A column cannot be assigned more than one value in the same clause.");
            return $"\"{T[eq - 1].S}\" = {Wrap(tbl, T[eq - 1].S, X(eq + 1, r.b))}";
        });
        return $"update \"{tbl}\" set {string.Join(", ", sets)} {X(e, b)}";
    }

    string Del(int a, int b)
    {
        int i = a + 1;
        if (W(i) == "from") i++;
        var tbl = Name(ref i);
        // A delete followed by a second from, as in a joined delete, gives a not supported error
        // here, though SQL Server accepts it.
        if (W(i + 1) == "from") throw NotSupported("delete ... from ... join");
        return $"delete from \"{tbl}\" {X(i + 1, b)}";
    }

    // create table: identity → integer primary key autoincrement; declared types kept for the result types;
    // text columns compare case-insensitively (CI), datetime columns as dates (DT).
    void CreateTable(int a, int b)
    {
        int i = a + 2;
        var tbl = Name(ref i);
        if (!Is(++i, "(")) throw Syntax(tbl);
        int end = Match(i);
        var defs = new List<string>();
        string ident = null;
        foreach (var (s, e) in Split(i + 1, end))
        {
            int j = s;
            if (W(j) == "constraint") j += 2;
            if (W(j) is "primary" or "unique")
            {
                int p = j;
                while (p < e && !Is(p, "(")) p++;
                if (p == e) throw Syntax(T[j].S);
                var keys = Split(p + 1, Match(p)).Select(r => '"' + T[r.a].S + '"').ToList();
                if (!(keys.Count == 1 && keys[0] == $"\"{ident}\"")) defs.Add($"{W(j)} {(W(j) == "primary" ? "key " : "")}({string.Join(", ", keys)})");
                continue;
            }
            if (j != s) throw NotSupported(Text(s, e));
            string name = T[s].S, type = T[s + 1].S, rest = "";
            j = s + 2;
            if (Is(j, "(")) { int m = Match(j); type += "(" + Text(j + 1, m).Replace(" ", "") + ")"; j = m + 1; }
            bool id = false;
            while (j < e)
            {
                string w = W(j);
                // The identity seed and increment, and any collate clause, are skipped. The column
                // counts from SQLite autoincrement (1 on an empty table), whereas SQL Server uses
                // the given seed, increment and collation.
                if (w == "identity") { id = true; j++; if (Is(j, "(")) j = Match(j) + 1; }
                else if (w is "constraint" or "collate") j += 2;
                else if (w == "primary") { rest += " primary key"; j += 2; if (W(j) is "clustered" or "nonclustered") j++; }
                else if (w == "not" && W(j + 1) == "null") { rest += " not null"; j += 2; }
                else if (w == "null") j++;
                else if (w == "unique") { rest += " unique"; j++; }
                else if (w == "default")
                {
                    int d = ++j;
                    j = Is(j, "(") ? Match(j) + 1 : Is(j, "-") ? j + 2 : Is(j + 1, "(") ? Match(j + 1) + 1 : j + 1;
                    int x = j;
                    while (Is(d, "(") && Match(d) == x - 1) { d++; x--; }
                    if (W(d) == "getdate") rest += " default (strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime'))";
                    else
                    {
                        var v = Engine.Conv(Scalar("select " + X(d, x)), type, -1, true);
                        rest += " default " + (v == null ? "null" : v is string str ? $"'{str.Replace("'", "''")}'" : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
                else throw NotSupported($"{T[j].S} in create table");
            }
            if (id) { ident = name; defs.Add($"\"{name}\" integer primary key autoincrement"); continue; }
            var lt = type.ToLowerInvariant();
            defs.Add($"\"{name}\" {type}{(lt.Contains("date") ? " collate DT" : IsChar(lt) ? " collate CI" : "")}{rest}");
        }
        E.Query($"create table \"{tbl}\" ({string.Join(", ", defs)})");
        E.SchemaChanged();
    }
}
