/*
 * Drives the leave, overtime and shift-swap application pages as real users and checks two things:
 * the alert each post returns, and the rows left in t_holiday_apply, t_file, t_person_holiday and
 * t_kq_arrange_class. Each test starts with People, which makes a fresh department holding an
 * employee and their manager, so the tests never share applicants. The employee fills and sends a
 * form through SaveAndSubmit, and the manager passes it on through Approve; for the default flow,
 * admin also passes it on. Overlaps and NoScript run last on a fresh form, because they need an
 * already stored application to collide with.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Putting the classes in one xUnit collection keeps them from running in parallel against the
/// shared site and database.
/// </summary>
[Collection("site")]
public class ApplicationTests
{
    /// <summary>
    /// The tests append ?menuId=21 to open a new form and ?id= to open a stored application.
    /// </summary>
    const string Leave = "aspx/jq/holiday_apply_edit.aspx";

    /// <summary>An employee ("e"+tag) in a new department and their manager ("m"+tag), who manages it; password 1.</summary>
    static (string, string) People(string tag)
    {
        int d = Site.NewDept("部门" + tag, 1);
        Site.AddPerson("e" + tag, d, pwd: "1", name: "员工" + tag);
        // The manager gets the same department as managerDept, which LeaveByFlow relies on when
        // the manager's home page lists the application as waiting for the department manager.
        Site.AddPerson("m" + tag, d, 2, "1", "经理" + tag, managerDept: d.ToString());
        return ("e" + tag, "m" + tag);
    }

    static Browser Open(string user, string url)
    {
        // The admin account logs in with admin; every person People makes has password 1.
        var b = Browser.Login(user, user == "admin" ? "admin" : "1");
        b.Get(url);
        return b;
    }

    /// <summary>
    /// The application with the highest id for the person is taken as the one just saved.
    /// </summary>
    static string Last(string per) => Site.Id("select max(id) from t_holiday_apply where per_id=@p", ("@p", per));
    /// <summary>
    /// The column name is pasted into the SQL, so callers pass only fixed column names; the id is
    /// parameterised. ToString makes numbers compare as text, such as "2".
    /// </summary>
    static string Col(string col, string id) => Site.Scalar("select " + col + " from t_holiday_apply where id=@i", ("@i", id)).ToString();

    static string Temp(string name)
    {
        string p = Path.Combine(Path.GetTempPath(), name);
        // The file holds a prefix plus its own name, which Download compares against the served
        // body.
        File.WriteAllText(p, "内容 " + name);
        return p;
    }

    /// <summary>Saves the form, then submits it: to a named approver when one is given.</summary>
    static string SaveAndSubmit(Browser b, string per, Dictionary<string, string> f, string approver = null)
    {
        if (approver != null)
        {
            // Choosing flow 1 is posted as the dropdown's change event before the save, so the
            // page is in the mode where a named approver in the hidden field is used.
            b.Post("__EVENTTARGET=ddl_flow", new() { ["ddl_flow"] = "1" });
            f["hd_next_approve_id"] = approver;
        }
        // The form is saved first, and the submit is a separate post with no fields, so it acts on
        // the application the save just stored.
        b.Post("btn_save", f);
        Assert.Equal("保存成功!", b.Alert());
        b.Post("btn_submit");
        Assert.Equal("提交成功!", b.Alert());
        return Last(per);
    }

    const string Taken = "起止日期有误，该时间段内已请其它假!";

    /// <summary>On a new form: a period enclosing an existing application's is refused; one saved beside it
    /// and then moved onto it is refused too, while a change within its own period is kept.</summary>
    static void Overlaps(Browser b, Dictionary<string, string> f, string from, string to, string beside, string onto)
    {
        // Each call writes both dates into the caller's dictionary, so only the period changes
        // between posts while the other fields stay as given.
        string Save(string s, string e) { f["txt_stime"] = s; f["txt_etime"] = e; b.Post("btn_save", f); return b.Alert(); }
        // The first period encloses the stored application's period, so the save is refused.
        Assert.Equal(Taken, Save(from, to));
        Assert.Equal("保存成功!", Save(beside, beside));
        Assert.Equal(Taken, Save(onto, onto));
        // The refused move left the form holding the saved record, so saving its own period again
        // is an edit and gets the edit message.
        Assert.Equal("修改成功!", Save(beside, beside));
    }

    /// <summary>A file the server would run (.aspx) is not taken as an attachment.</summary>
    static void NoScript(Browser b)
    {
        // The attachment is sent as the fileup part of a multipart post, with no ordinary fields.
        b.Post("btn_upload", null, new() { ["fileup"] = Temp("x.aspx") });
        Assert.Equal("不允许上传该类型的文件!", b.Alert());
        Assert.DoesNotContain(">x.aspx<", b.Html);
    }

    /// <summary>The approver opens the application and passes it on; an empty next approver ends it.</summary>
    static Browser Approve(string user, string url, Dictionary<string, string> f = null)
    {
        var b = Open(user, url);
        // A caller's dictionary replaces the default body completely, so passing one drops the
        // empty next approver.
        b.Post("btn_submit", f ?? new() { ["hd_next_approve_id"] = "" });
        Assert.Equal("提交成功!", b.Alert());
        return b;
    }

    [Fact]
    public void LeaveByFlow()
    {
        var (e, m) = People("flow");
        // Gives the employee a 10-day entitlement of type 2 for the year the application falls in,
        // so use_days can be checked after approval.
        Site.Exec("insert into t_person_holiday(per_id,nian,hd_id,hd_days,s_date,e_date) values(@p,'2031',2,10,'2031-01-01','2031-12-31')", ("@p", e));
        var b = Open(e, Leave + "?menuId=21");
        // The upload happens before the first save, and the count check below shows it is tied to
        // the application once the application is stored.
        b.Post("btn_upload", null, new() { ["fileup"] = Temp("flow.txt") });
        string id = SaveAndSubmit(b, e, new() { ["ddl_hd"] = "2", ["txt_stime"] = "2031-03-03 09:00:00", ["txt_etime"] = "2031-03-04 18:00:00", ["tb_apply_days"] = "2", ["tb_reason"] = "家中有事" });
        Assert.Equal("1", Site.Scalar("select count(*) from t_file where apply_id=@i", ("@i", id)).ToString());
        // After the submit, state 2 with current role 2 means the application waits for the
        // department manager. After the manager's step the role becomes 1, and admin's step brings
        // the state to 3.
        Assert.Equal("2", Col("approve_state", id));
        Assert.Equal("2", Col("cur_approve_role", id));
        var mb = Open(m, "frame/content.aspx");
        Assert.Contains("员工flow", mb.Html);
        Assert.Contains("(部门经理) 待审批", mb.Html);
        // The manager approves 2 days, and after final approval the entitlement's use_days reads
        // 2.
        Approve(m, Leave + "?id=" + id, new() { ["tb_approve_days"] = "2" });
        Assert.Equal("1", Col("cur_approve_role", id));
        var a = Approve("admin", Leave + "?id=" + id, new());
        Assert.Equal("3", Col("approve_state", id));
        Assert.Equal(2m, Convert.ToDecimal(Site.Scalar("select use_days from t_person_holiday where per_id=@p", ("@p", e))));
        // Three submits were made on this application, by the employee, the manager and admin, and
        // the label is expected exactly three times on admin's page.
        Assert.Equal(3, Regex.Matches(a.Html, ">提交<").Count);
    }

    [Fact]
    public void LeaveToANamedApprover()
    {
        var (e, m) = People("named");
        var b = Open(e, Leave + "?menuId=21");
        // Naming the manager sends the application straight to them, so a single approval with an
        // empty next approver already reaches state 3.
        string id = SaveAndSubmit(b, e, new() { ["ddl_hd"] = "2", ["txt_stime"] = "2031-04-07 09:00:00", ["txt_etime"] = "2031-04-07 18:00:00", ["tb_apply_days"] = "1" }, m);
        Assert.Equal(m, Col("next_approve_man", id));
        Approve(m, Leave + "?id=" + id);
        Assert.Equal("3", Col("approve_state", id));
    }

    [Fact]
    public void Overtime()
    {
        var (e, m) = People("jb");
        var b = Open(e, "aspx/jq/jb_apply_edit.aspx?menuId=22");
        string id = SaveAndSubmit(b, e, new() { ["txt_stime"] = "2031-05-02 09:00:00", ["txt_etime"] = "2031-05-02 18:00:00", ["tb_apply_days"] = "1" }, m);
        // No leave type is posted from the overtime page, yet the stored row has hd_id 3.
        Assert.Equal("3", Col("hd_id", id));
        Approve(m, "aspx/jq/jb_apply_edit.aspx?id=" + id);
        Assert.Equal("3", Col("approve_state", id));
        // A fresh form is opened so the refusal checks below start from an unsaved application.
        b = Open(e, "aspx/jq/jb_apply_edit.aspx?menuId=22");
        NoScript(b);
        // The first period spans the approved day. The beside time is a free later day that gets
        // saved. The onto time falls inside the approved day.
        Overlaps(b, new() { ["tb_apply_days"] = "1" }, "2031-05-01 09:00:00", "2031-05-03 18:00:00", "2031-05-05 09:00:00", "2031-05-02 12:00:00");
        // The application saved beside the others was never submitted, so the manager's view of it
        // shows no save or submit button.
        Assert.DoesNotMatch("btn_save|btn_submit", Open(m, "aspx/jq/jb_apply_edit.aspx?id=" + Last(e)).Html);
    }

    [Fact]
    public void ShiftSwap()
    {
        var (e, m) = People("tb");
        string normal = Site.Id("select id from t_kq_class where class_name='正常班'"), rest = Site.Id("select id from t_kq_class where class_name='休息'");
        // The normal shift is placed on three consecutive days, and the swap covers only the first
        // two of them.
        foreach (var day in new[] { "2031-06-02", "2031-06-03", "2031-06-04" })
            Site.Exec("insert into t_kq_arrange_class(per_id,ac_date,class_id) values(@p,@d,@c)", ("@p", e), ("@d", day), ("@c", normal));
        var b = Open(e, "aspx/jq/tb_apply_edit.aspx?menuId=23");
        string id = SaveAndSubmit(b, e, new() { ["txt_stime"] = "2031-06-02", ["txt_etime"] = "2031-06-03", ["ddl_old_class"] = normal, ["ddl_new_class"] = rest }, m);
        Approve(m, "aspx/jq/tb_apply_edit.aspx?id=" + id);
        Assert.Equal("3", Col("approve_state", id));
        // Reads "class id,if_move" for one day so that each check below compares a single string.
        string moved(string day) => Site.Scalar("select cast(class_id as varchar)+','+cast(if_move as varchar) from t_kq_arrange_class where per_id=@p and ac_date=@d", ("@p", e), ("@d", day)).ToString();
        // Each day the approved swap covers now has the rest shift and if_move 1. The uncovered
        // third day keeps the normal shift with if_move 0.
        Assert.Equal(rest + ",1", moved("2031-06-02"));
        Assert.Equal(rest + ",1", moved("2031-06-03"));
        Assert.Equal(normal + ",0", moved("2031-06-04"));
        b = Open(e, "aspx/jq/tb_apply_edit.aspx?menuId=23");
        NoScript(b);
        // The onto date is a day inside the approved swap, so moving the new swap there is
        // refused.
        Overlaps(b, new() { ["ddl_old_class"] = normal, ["ddl_new_class"] = rest }, "2031-06-01", "2031-06-04", "2031-06-06", "2031-06-03");
        Assert.DoesNotMatch("btn_save|btn_submit", Open(m, "aspx/jq/tb_apply_edit.aspx?id=" + Last(e)).Html);
    }

    static void Delete(Browser b, string file)
    {
        // Finds the name of the grid's delete image button in the same table row as the file name.
        // Singleline lets the dot cross line breaks, and the lookahead stops at </tr> so the match
        // cannot reach another row.
        string n = Regex.Match(b.Html, "name=\"(fgv\\$[^\"]+)\"((?!</tr>).)*>" + file + "<", RegexOptions.Singleline).Groups[1].Value;
        // An image button posts its click point as name.x and name.y instead of its bare name.
        b.Post(null, new() { [n + ".x"] = "1", [n + ".y"] = "1" });
        Assert.Equal("文件删除成功!", b.Alert());
        Assert.DoesNotContain(">" + file + "<", b.Html);
    }

    static void Download(Browser b, string file)
    {
        string href = Regex.Match(b.Html, "href=\"([^\"]+)\">" + file + "<").Groups[1].Value;
        // The link is HTML-encoded in the page and relative, so it is decoded and resolved against
        // the current URL.
        b.Get(new Uri(b.Url, System.Net.WebUtility.HtmlDecode(href)).ToString());
        Assert.Equal("内容 " + file, b.Html);
    }

    [Fact]
    public void AttachmentsOnANewAndASavedApplication()
    {
        var (e, m) = People("file");
        var b = Open(e, Leave + "?menuId=21");
        NoScript(b);
        b.Post("btn_upload", null, new() { ["fileup"] = Temp("a.txt") });
        Assert.Equal("上传成功!", b.Alert());
        // An attachment can be deleted from a form that has not been saved yet.
        Delete(b, "a.txt");
        b.Post("btn_upload", null, new() { ["fileup"] = Temp("b.txt") });
        Assert.Contains(">b.txt<", b.Html);
        // Saving the form stores b.txt as an attachment of the new application.
        b.Post("btn_save", new() { ["ddl_hd"] = "2", ["txt_stime"] = "2031-07-01 09:00:00", ["txt_etime"] = "2031-07-01 18:00:00", ["tb_apply_days"] = "1" });
        string id = Last(e), page = Leave + "?id=" + id;
        Download(b, "b.txt");
        b.Get(page);
        // Uploading to an application that is already stored adds c.txt next to b.txt.
        b.Post("btn_upload", null, new() { ["fileup"] = Temp("c.txt") });
        Assert.Contains(">b.txt<", b.Html);
        Download(b, "c.txt");
        b.Get(page);
        Delete(b, "c.txt");
        Assert.DoesNotMatch("btn_save|btn_submit", Open(m, page).Html);
        // Of the files uploaded, only b.txt is left attached once a.txt and c.txt are deleted.
        Assert.Equal("1", Site.Scalar("select count(*) from t_file where apply_id=@i", ("@i", id)).ToString());
        // A file name that climbs out of the attachment folder is expected to make Get throw, and
        // the response it got is then checked for a 404 status.
        Assert.ThrowsAny<Exception>(() => b.Get("aspx/xmfjxz.aspx?file=../web.config"));
        Assert.Equal(404, (int)b.Response.StatusCode);
    }

    [Fact]
    public void RefusalsAndReject()
    {
        var (e, m) = People("no");
        // A 3-day entitlement lets the 1-day application through, while the 5-day one below is
        // refused.
        Site.Exec("insert into t_person_holiday(per_id,nian,hd_id,hd_days,s_date,e_date) values(@p,'2032',2,3,'2032-01-01','2032-12-31')", ("@p", e));
        var b = Open(e, Leave + "?menuId=21");
        var f = new Dictionary<string, string> { ["ddl_hd"] = "2", ["txt_stime"] = "2032-03-01 09:00:00", ["txt_etime"] = "2032-03-01 18:00:00", ["tb_apply_days"] = "1" };
        string id = SaveAndSubmit(b, e, f, m);
        var mb = Open(m, Leave + "?id=" + id);
        // Rejecting with a note sets state 4 and hands the application back to the employee as
        // next_approve_man.
        mb.Post("btn_back", new() { ["tb_note"] = "人手不足" });
        Assert.Equal("驳回成功!", mb.Alert());
        Assert.Equal("4", Col("approve_state", id));
        Assert.Equal(e, Col("next_approve_man", id));
        Assert.Contains(">驳回<", mb.Html);

        b.Get(Leave + "?menuId=21");
        // Moving only the start within the same day overlaps the rejected application, and the
        // save is still refused.
        f["txt_stime"] = "2032-03-01 12:00:00";
        b.Post("btn_save", f);
        Assert.Equal("起止日期有误，该时间段内已请其它假!", b.Alert());
        b.Post("btn_save", new() { ["ddl_hd"] = "2", ["txt_stime"] = "2032-04-01 09:00:00", ["txt_etime"] = "2032-04-05 18:00:00", ["tb_apply_days"] = "5" });
        Assert.Equal("该假剩余天数不足，请重输!", b.Alert());
        // An empty start is caught as missing information.
        b.Post("btn_save", new() { ["ddl_hd"] = "2", ["txt_stime"] = "", ["tb_apply_days"] = "1" });
        Assert.Equal("信息不完整!", b.Alert());
        // None of the three refused saves stored a row, so the latest id is still the rejected
        // application's.
        Assert.Equal(id, Last(e));
        b.Get(Leave + "?menuId=21");
        // The same dictionary is reused, so the Overlaps posts keep the leave type and day count
        // set above.
        Overlaps(b, f, "2032-02-28 09:00:00", "2032-03-02 18:00:00", "2032-05-06 09:00:00", "2032-03-01 12:00:00");
    }
}
