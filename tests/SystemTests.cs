/*
 * Checks the system settings and backup pages by opening them through the menu as admin, then
 * reading t_system_info and other tables directly to confirm what each button stored or removed.
 * Open finds the page's menuId in the menu data, so each request carries the same URL the menu
 * would. The Site fixture shared by the "site" collection supplies the mail folder that the
 * mailbox test inspects.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

[Collection("site")]
public class SystemTests
{
    /// <summary>
    /// Collection fixture passed in by xUnit; only its Mailbox path is read.
    /// </summary>
    readonly Site site;
    public SystemTests(Site site) { this.site = site; }

    // Opens a page the way its menu entry does: frame/ + url?menuId=N.
    static Browser Open(string page)
    {
        var b = Browser.Login();
        // The regex captures the quoted URL ending in page?menuId=N. An empty capture fails the
        // test before any page is loaded.
        var url = Regex.Match(b.Get("html/menu_data.aspx?method=getmenu"), "'([^']*/" + page + "\\?menuId=\\d+)'").Groups[1].Value;
        Assert.NotEqual("", url);
        b.Get("frame/" + url);
        return b;
    }

    /// <summary>
    /// column is spliced into the SQL text rather than bound, so callers pass plain column names.
    /// </summary>
    static object Info(string column) => Site.Scalar("select " + column + " from t_system_info");
    /// <summary>
    /// sql is the rest of the query after "from", a table plus an optional where clause, with pars
    /// bound to its @ names.
    /// </summary>
    static int Count(string sql, params (string, object)[] pars) => Convert.ToInt32(Site.Scalar("select count(*) from " + sql, pars));

    [Fact]
    public void LoginNoticeShowsOnTheLoginPage()
    {
        var b = Open("system_set.aspx");
        b.Post("Button1", new() { ["content"] = "系统公告sysset" });
        Assert.Equal("保存成功!", b.Alert());
        // A fresh Browser that has not logged in must see the notice.
        Assert.Contains("系统公告sysset", new Browser().Get("default.aspx"));
    }

    [Fact]
    public void RegistrationRefusesAMadeUpSerialAndShowsTheActivationCode()
    {
        var b = Open("system_set.aspx");
        // btn_jq fills tb_jq with the activation code.
        b.Post("btn_jq");
        // Mono has no WMI, so the code's own fallback: this site's folder in base64.
        Assert.EndsWith("/src/", Encoding.UTF8.GetString(Convert.FromBase64String(b.Fields()["tb_jq"])));
        object custom = Info("custom"), sn = Info("sn");
        b.Post("btn_register", new() { ["tb_custom"] = "某公司", ["tb_sn"] = "0123456789ABCDEF" });
        Assert.Equal("注册号不正确!", b.Alert());
        // A refused serial clears the field and leaves the stored customer and serial unchanged.
        Assert.Equal("", b.Fields()["tb_sn"]);
        Assert.Equal(custom, Info("custom"));
        Assert.Equal(sn, Info("sn"));
    }

    [Fact]
    public void MailboxIsSavedTestedAndValidated()
    {
        var b = Open("system_set.aspx");
        b.Post("btn_save_eamil", new() { ["tb_email"] = "sysset@example.com", ["tb_user"] = "sysset", ["tb_pwd"] = "pw", ["tb_smtp"] = "127.0.0.1", ["tb_port"] = "25", ["ck"] = "on" });
        Assert.Equal("系统邮箱保存成功!", b.Alert());
        Assert.Equal("sysset@example.com", Info("email"));
        Assert.Equal("127.0.0.1", Info("email_smtp"));
        // The test mail goes to the local SMTP server saved above and must appear in the mailbox's
        // new folder.
        b.Post("btn_test");
        Assert.Equal("成功!", b.Alert());
        Assert.Contains(Directory.GetFiles(Path.Combine(site.Mailbox, "new")), f => File.ReadAllText(f).Contains("sysset@example.com"));

        // An invalid address fails page validation: there is no alert, an inline message appears,
        // and the stored address stays as it was.
        b.Post("btn_save_eamil", new() { ["tb_email"] = "not-an-address" });
        Assert.Equal("", b.Alert());
        Assert.Contains("邮箱地址格式不正确", b.Html);
        Assert.Equal("sysset@example.com", Info("email"));
    }

    [Fact]
    public void PurgeRemovesApplicationsUpToTheDate()
    {
        Site.Exec("insert into t_holiday_apply(per_id,apply_date) values('sysset_p','2001-01-01') insert into t_holiday_apply(per_id,apply_date) values('sysset_p','2001-03-01')");
        var b = Open("system_set.aspx");
        // tb_list$3 ticks the application table and rb2 selects purge by date. An empty date is
        // refused, and both rows remain.
        b.Post("btn_ok", new() { ["tb_list$3"] = "t_holiday_apply", ["rb"] = "rb2", ["txt_e_date"] = "" });
        Assert.Equal("日期不能为空!", b.Alert());
        Assert.Equal(2, Count("t_holiday_apply where per_id='sysset_p'"));
        b.Post("btn_ok", new() { ["tb_list$3"] = "t_holiday_apply", ["rb"] = "rb2", ["txt_e_date"] = "2001-02-01" });
        Assert.Equal("完成!", b.Alert());
        // Only the row after the cut-off date remains.
        Assert.Equal("2001-03-01", Site.Scalar("select convert(varchar(10),apply_date,121) from t_holiday_apply where per_id='sysset_p'"));
    }

    // Initialise runs between a backup and its restore, so the data it wipes comes back for the other tests.
    [Fact]
    public void BackupInitialiseRestoreAndDelete()
    {
        string name = "sysset" + Site.Uid();
        var b = Open("backup.aspx");
        b.Post("backupButton", new() { ["pathTextBox"] = name });
        Assert.Contains("备份成功", b.Html);
        Assert.Contains(">" + name + ".bak<", b.Html);
        // Counted after the backup so the restore can be compared. The department added next is
        // missing from the backup and must disappear on restore.
        int persons = Count("t_system_person");
        Site.Exec("insert into t_system_department(parent_id,dept_name) values(0,@n)", ("@n", name));

        var s = Open("system_set.aspx");
        s.Post("btn_cs");
        Assert.Equal("初始化完成!", s.Alert());
        // Initialise leaves only admin, no departments, rights for role 1 only, base info up to id
        // 10, and an empty start value until the next login sets it.
        Assert.Equal("admin", Site.Scalar("select per_id from t_system_person"));
        Assert.Equal(0, Count("t_system_department"));
        Assert.Equal(0, Count("t_system_role_right where role_id<>1"));
        Assert.NotEqual(0, Count("t_system_role_right where role_id=1"));
        Assert.NotEqual(0, Count("t_system_baseinfo where id<=10"));
        Assert.Equal("", Info("start"));
        Browser.Login();
        Assert.NotEqual("", Info("start"));

        // The restore is posted from b, the backup page opened earlier.
        b.Post("restoreButton", new() { ["pathTextBox"] = name });
        Assert.Contains("恢复成功", b.Html);
        Assert.Equal(persons, Count("t_system_person"));
        Assert.Equal(0, Count("t_system_department where dept_name=@n", ("@n", name)));

        b.Post("Pager1$btn_del", new() { ["pathTextBox"] = name });
        Assert.DoesNotContain(">" + name + ".bak<", b.Html);
        // Delete must remove both the listing entry and the .bak file under src/BAK.
        Assert.False(File.Exists(Path.Combine(Site.Repo, "src/BAK", name + ".bak")));
    }
}
