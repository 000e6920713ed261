// Test harness: builds and starts the site on a fresh database with run.sh, keeps cookies,
// and posts forms back as a browser would (all fields, hidden ones included, plus the button pressed).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Xunit;

/// <summary>
/// Every test class marked with the "site" collection shares one Site instance, created before the
/// first of them runs and disposed after the last. xUnit doesn't run classes of one collection in
/// parallel.
/// </summary>
[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<Site> { }

/// <summary>
/// The constructor starts the site with run.sh and Dispose stops it and deletes its data folder.
/// The database helpers are static and each opens its own connection to the fixed local server.
/// </summary>
public class Site : IDisposable
{
    public const string Root = "http://127.0.0.1:8080/app/";
    public static readonly string Repo = FindRepo();
    /// <summary>
    /// A folder unique to this run, passed to run.sh as DATA; Mailbox lives under it.
    /// </summary>
    public readonly string Data = Path.Combine(Path.GetTempPath(), "selraria-test-" + Guid.NewGuid().ToString("N"));

    public Site() { Run(""); }
    /// <summary>
    /// If stopping fails, Run throws before Delete, and the folder is kept.
    /// </summary>
    public void Dispose() { Run("stop"); Directory.Delete(Data, true); }

    static string FindRepo()
    {
        // Climbs from the test binaries' folder until one holds run.sh. Past the file system root
        // GetDirectoryName returns null, and Path.Combine then throws.
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "run.sh"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }

    void Run(string arg)
    {
        // Only stdout is redirected, so a failure message carries what run.sh printed there, not
        // its stderr.
        var psi = new ProcessStartInfo("bash", "run.sh " + arg) { WorkingDirectory = Repo, RedirectStandardOutput = true };
        psi.Environment["DATA"] = Data;
        using var p = Process.Start(psi);
        // Output is read to the end before WaitForExit, so a full pipe can't stall run.sh.
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        // A nonzero exit makes the constructor throw, failing every test in the collection.
        if (p.ExitCode != 0) throw new Exception("run.sh " + arg + " failed: " + output);
    }

    public string Mailbox => Path.Combine(Data, "mailbox");

    public static SqlConnection Db()
    {
        // Pooling=false gives each call its own physical connection, closed when the caller
        // disposes it.
        var con = new SqlConnection("Data Source=127.0.0.1,14330;Initial Catalog=selraria;User ID=sa;Password=sa;Encrypt=false;Pooling=false");
        con.Open();
        return con;
    }

    /// <summary>
    /// Each tuple is a parameter name with its @ and a value, and a null value is sent as
    /// DBNull.Value. The result is the first column of the first row: null when there is no row,
    /// DBNull.Value when the value is NULL.
    /// </summary>
    public static object Scalar(string sql, params (string, object)[] pars)
    {
        using var con = Db();
        using var cmd = new SqlCommand(sql, con);
        foreach (var (n, v) in pars) cmd.Parameters.AddWithValue(n, v ?? DBNull.Value);
        return cmd.ExecuteScalar();
    }

    /// <summary>8 random hex digits, to keep names unique.</summary>
    public static string Uid() => Guid.NewGuid().ToString("N").Substring(0, 8);

    /// <summary>The query's first value as text.</summary>
    public static string Id(string sql, params (string, object)[] pars) => Scalar(sql, pars).ToString();

    /// <summary>Adds a department under the parent and returns its id.</summary>
    public static int NewDept(string name, int parent = 0)
    {
        // A parent of 0 adds a top-level department; sort_id is always 1.
        Exec("insert into t_system_department(parent_id,dept_name,sort_id) values(@p,@n,1)", ("@p", parent), ("@n", name));
        // The new id is read back by name, so the tests keep names unique; with duplicates,
        // whichever row the server returns first wins.
        return Convert.ToInt32(Scalar("select id from t_system_department where dept_name=@n", ("@n", name)));
    }

    /// <summary>Adds a person (named by their id unless a name is given) with the role of the given id
    /// (1 system, 2 manager, 3 common; 0 none).</summary>
    public static void AddPerson(string perid, int dept = 1, int role = 3, string pwd = "pw", string name = null, string managerDept = "", string managerPer = "", string workTime = null)
    {
        // Sex is always 男 and manager fields default to empty text; a null workTime is stored as
        // NULL.
        Exec("insert into t_system_person(per_id,per_name,sex,dept_id,pwd,manager_dept_id,manager_per_id,work_time) values(@p,@n,'男',@d,@w,@md,@mp,@t)",
            ("@p", perid), ("@n", name ?? perid), ("@d", dept), ("@w", pwd), ("@md", managerDept), ("@mp", managerPer), ("@t", workTime));
        // A role of 0 or below adds no role row at all.
        if (role > 0) Exec("insert into t_system_role_user(role_id,per_id) values(@r,@p)", ("@r", role), ("@p", perid));
    }

    /// <summary>A workbook with one sheet of text cells, the first row being the header.</summary>
    public static string Xlsx(string sheet, params string[][] rows)
    {
        string path = Path.Combine(Path.GetTempPath(), Uid() + ".xlsx");
        using var z = ZipFile.Open(path, ZipArchiveMode.Create);
        // Each entry's writer is disposed before the next entry is created, since a zip opened for
        // creating allows only one open entry stream.
        void Put(string n, string s) { using var w = new StreamWriter(z.CreateEntry(n).Open()); w.Write(s); }
        const string R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships", M = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        // Only three parts are written: the workbook naming the sheet, its relationship to the
        // worksheet, and the worksheet itself.
        Put("xl/workbook.xml", $"<workbook xmlns=\"{M}\" xmlns:r=\"{R}\"><sheets><sheet name=\"{sheet}\" sheetId=\"1\" r:id=\"s\"/></sheets></workbook>");
        Put("xl/_rels/workbook.xml.rels", $"<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"s\" Type=\"{R}/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
        // Cells are inline strings without cell references, so each row's values fill columns in
        // order from A. Values are inserted as they are, so they must hold no XML special
        // characters.
        Put("xl/worksheets/sheet1.xml", $"<worksheet xmlns=\"{M}\"><sheetData>" + string.Concat(rows.Select(r => "<row>" + string.Concat(r.Select(v => $"<c t=\"inlineStr\"><is><t>{v}</t></is></c>")) + "</row>")) + "</sheetData></worksheet>");
        return path;
    }

    /// <summary>
    /// Same parameter handling as Scalar; the affected row count is ignored.
    /// </summary>
    public static void Exec(string sql, params (string, object)[] pars)
    {
        using var con = Db();
        using var cmd = new SqlCommand(sql, con);
        foreach (var (n, v) in pars) cmd.Parameters.AddWithValue(n, v ?? DBNull.Value);
        cmd.ExecuteNonQuery();
    }
}

/// <summary>A browser: cookies, the last page, and its form posted back.</summary>
public class Browser
{
    /// <summary>
    /// Each Browser has its own client and cookie container, so each instance is a separate
    /// session.
    /// </summary>
    readonly HttpClient http;
    /// <summary>
    /// Html, Url and Response always describe the last response, which Fields, Post, Captcha and
    /// Alert read.
    /// </summary>
    public string Html = "";
    public Uri Url;
    public HttpResponseMessage Response;

    public Browser()
    {
        // Redirects are followed, so Url ends at the final page, which Login checks.
        http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true });
        http.Timeout = TimeSpan.FromMinutes(3);
    }

    /// <summary>
    /// Logs in through the form as a user would, answering the captcha the page prints.
    /// </summary>
    public static Browser Login(string user = "admin", string password = "admin")
    {
        var b = new Browser();
        b.Get("default.aspx");
        b.Post("btn_ok", new() { ["tb_user"] = user, ["tb_password"] = password, ["AuthCode1"] = b.Captcha() });
        // Success is recognised only by landing on frame/main.html; a refused login stays on
        // default.aspx and fails here.
        Assert.EndsWith("frame/main.html", b.Url.AbsolutePath);
        return b;
    }

    /// <summary>
    /// Reads the digits shown in the AuthCode1_code element of the current page, or "" when none is
    /// shown.
    /// </summary>
    public string Captcha() => Regex.Match(Html, "id=\"AuthCode1_code\">(\\d+)<").Groups[1].Value;

    public string Get(string url)
    {
        // Relative paths resolve against Root; its trailing slash keeps the app folder in the
        // result.
        Url = new Uri(new Uri(Site.Root), url);
        return Read(http.GetAsync(Url).Result);
    }

    string Read(HttpResponseMessage r)
    {
        Response = r;
        // Url becomes the address of the final request after redirects, not the one asked for.
        Url = r.RequestMessage.RequestUri;
        // The body is read before the status check so a failing status reports the page text.
        Html = r.Content.ReadAsStringAsync().Result;
        Assert.True(r.IsSuccessStatusCode, Url + ": " + (int)r.StatusCode + "\n" + Html);
        return Html;
    }

    /// <summary>The form's fields as a browser would post them.</summary>
    public Dictionary<string, string> Fields()
    {
        // Follows what a browser submits: unnamed, button and file inputs and unchecked boxes and
        // radios are left out. A checked box without a value is sent as "on". A later field with
        // the same name overwrites an earlier one.
        var f = new Dictionary<string, string>();
        foreach (Match m in Regex.Matches(Html, "<input\\b[^>]*>", RegexOptions.IgnoreCase))
        {
            // An input without a type counts as text.
            string tag = m.Value, name = Attr(tag, "name"), type = (Attr(tag, "type") ?? "text").ToLower();
            if (name == null || type is "submit" or "button" or "image" or "file" or "reset") continue;
            if ((type is "checkbox" or "radio") && !Regex.IsMatch(tag, "\\schecked", RegexOptions.IgnoreCase)) continue;
            f[name] = WebUtility.HtmlDecode(Attr(tag, "value") ?? (type == "checkbox" ? "on" : ""));
        }
        foreach (Match m in Regex.Matches(Html, "<select\\b([^>]*)>(.*?)</select>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
        {
            string name = Attr(m.Groups[1].Value, "name");
            if (name == null) continue;
            var options = Regex.Matches(m.Groups[2].Value, "<option\\b([^>]*)>", RegexOptions.IgnoreCase).Select(o => o.Groups[1].Value).ToList();
            // A select posts its selected option, else its first; with no options it posts
            // nothing.
            var chosen = options.FirstOrDefault(o => Regex.IsMatch(o, "selected", RegexOptions.IgnoreCase)) ?? options.FirstOrDefault();
            if (chosen != null) f[name] = WebUtility.HtmlDecode(Attr(chosen, "value") ?? "");
        }
        foreach (Match m in Regex.Matches(Html, "<textarea\\b([^>]*)>(.*?)</textarea>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
        {
            string name = Attr(m.Groups[1].Value, "name");
            // Leading CR and LF after the opening tag are dropped from the value.
            if (name != null) f[name] = WebUtility.HtmlDecode(m.Groups[2].Value.TrimStart('\r', '\n'));
        }
        return f;
    }

    static string Attr(string tag, string name)
    {
        // Matches a double- or single-quoted value, and returns null when the attribute is
        // unquoted or absent. The leading \s keeps "name" from matching inside "data-name".
        var m = Regex.Match(tag, "\\s" + name + "\\s*=\\s*(\"([^\"]*)\"|'([^']*)')", RegexOptions.IgnoreCase);
        return m.Success ? WebUtility.HtmlDecode(m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value) : null;
    }

    /// <summary>Posts the form back: its fields, the changes given, and the button pressed
    /// (a name, posted with its value; or "__EVENTTARGET=x" for a link or auto-postback control).</summary>
    public string Post(string button, Dictionary<string, string> changes = null, Dictionary<string, string> files = null)
    {
        // Starts from every field on the current page, hidden ones such as __VIEWSTATE included,
        // then applies the changes on top.
        var f = Fields();
        if (changes != null) foreach (var kv in changes) f[kv.Key] = kv.Value;
        // Mimics __doPostBack: "__EVENTTARGET=" is 14 characters, so Substring(14) leaves the
        // control name. No button is added; any __EVENTARGUMENT comes from changes.
        if (button != null && button.StartsWith("__EVENTTARGET="))
        {
            f["__EVENTTARGET"] = button.Substring(14);
        }
        else if (button != null)
        {
            // Regex.Escape keeps the $ in names like Pager1$btn_add literal; the pressed button is
            // posted with its own value, or "" when it isn't found.
            var b = Regex.Match(Html, "<input\\b[^>]*name=\"" + Regex.Escape(button) + "\"[^>]*>");
            f[button] = b.Success ? Attr(b.Value, "value") ?? "" : "";
        }
        // Posts to the form's action resolved against the current address, or back to the current
        // page when there is no action.
        string action = Attr(Regex.Match(Html, "<form\\b[^>]*>", RegexOptions.IgnoreCase).Value, "action");
        var target = new Uri(Url, action ?? Url.PathAndQuery);
        HttpContent content;
        // Uploads switch to multipart: each field becomes a text part, and each file is read whole
        // from its local path and sent under its field name with its file name.
        if (files == null) content = new FormUrlEncodedContent(f);
        else
        {
            var mp = new MultipartFormDataContent();
            foreach (var kv in f) mp.Add(new StringContent(kv.Value), kv.Key);
            foreach (var kv in files) mp.Add(new ByteArrayContent(File.ReadAllBytes(kv.Value)), kv.Key, Path.GetFileName(kv.Value));
            content = mp;
        }
        // The response replaces Html, so the next Fields or Post works on the page the server
        // returned.
        return Read(http.PostAsync(target, content).Result);
    }

    /// <summary>The text of an alert('...') the page writes out, or "".</summary>
    public string Alert() => Regex.Match(Html, "alert\\('([^']*)'\\)").Groups[1].Value;
}
