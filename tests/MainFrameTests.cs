/*
 * Exercises the pages reached after login, with people inserted straight into the database under
 * an mf_ prefix. It covers the menu handler's welcome, trial notice and role-dependent menu, and
 * the home page's leave balances and pending requests. It also covers both password-change pages,
 * the mailed forgotten password, and the staff list export. Where a test changes a system setting,
 * it restores the setting before checking the page's answer.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[Collection("site")]
public class MainFrameTests
{
    /// <summary>
    /// The collection fixture injected by xUnit; in this class it is read only for its Mailbox
    /// folder.
    /// </summary>
    readonly Site site;
    public MainFrameTests(Site site) { this.site = site; }

    [Fact]
    public void MainFrameShowsWelcomeMenuAndTrial()
    {
        Site.AddPerson("mf_emp", pwd: "1", name: "员工甲");
        var admin = Browser.Login();
        Assert.Contains("试用期还剩 60 天!", admin.Get("html/menu_data.aspx?method=getinfo"));
        Assert.Contains("系统设置", admin.Get("html/menu_data.aspx?method=getmenu"));
        var emp = Browser.Login("mf_emp", "1");
        Assert.Contains("欢迎您，员工甲!", emp.Get("html/menu_data.aspx?method=getuser"));
        // mf_emp holds role 3, the AddPerson default, so its menu has the leave application entry
        // but not the system settings group the admin's menu shows.
        string menu = emp.Get("html/menu_data.aspx?method=getmenu");
        Assert.Contains("addTab('请假申请','../aspx/jq/holiday_apply_edit.aspx?menuId=", menu);
        Assert.DoesNotContain("系统设置", menu);
    }

    [Fact]
    public void HomePageListsBalancesAndRequestsWaitingForMe()
    {
        Site.AddPerson("mf_boss", role: 2, pwd: "1", name: "经理乙");
        Site.AddPerson("mf_worker", name: "员工丙");
        // A balance row of 10 days with 3 used, so the page must show 7 remaining; the optional
        // .00 accepts either number format.
        Site.Exec("insert into t_person_holiday(per_id,nian,hd_id,hd_days,use_days) values('mf_boss','2026',2,10,3)");
        // A pending leave request by mf_worker whose cur_approve_role is 2, so it lists on the
        // home page of mf_boss, who was given role 2.
        Site.Exec("insert into t_holiday_apply(flow_type,per_id,dept_id,hd_id,apply_days,approve_state,cur_approve_role) values(0,'mf_worker',1,2,2,2,2)");
        var b = Browser.Login("mf_boss", "1");
        string html = b.Get("frame/content.aspx");
        Assert.Matches("<td>事假</td><td>2026</td><td>10(\\.00)?</td><td>3(\\.00)?</td><td>7(\\.00)?</td>", html);
        Assert.Matches("<td>员工丙</td><td>事假</td><td>2(\\.00)?</td>", html);
        Assert.Contains("(部门经理) 待审批", html);
        // The onclick arguments are HTML-encoded inside the attribute, hence &#39; for each quote.
        Assert.Contains("Ondbclk(&#39;jq/holiday_apply_edit.aspx&#39;", html);
    }

    [Fact]
    public void ChangePasswordOnBothPages()
    {
        Site.AddPerson("mf_pwd", pwd: "old1", name: "改密码");
        var b = Browser.Login("mf_pwd", "old1");
        b.Get("aspx/changepassword.aspx");
        // The checks run in order on one session: wrong old password, mismatched repeat, then a
        // valid change.
        b.Post("Button1", new() { ["TextBox1"] = "bad", ["TextBox2"] = "new1", ["TextBox3"] = "new1" });
        Assert.Contains("旧密码输入错误!", b.Html);
        b.Post("Button1", new() { ["TextBox1"] = "old1", ["TextBox2"] = "new1", ["TextBox3"] = "new2" });
        Assert.Contains("重复输入密码必须一致!", b.Html);
        b.Post("Button1", new() { ["TextBox1"] = "old1", ["TextBox2"] = "new1", ["TextBox3"] = "new1" });
        Assert.Contains("密码修改成功!", b.Html);
        Browser.Login("mf_pwd", "new1");
        // Browser.Login asserts the final address ends with frame/main.html, so a refused login
        // surfaces as xUnit's EndsWithException.
        Assert.Throws<Xunit.Sdk.EndsWithException>(() => Browser.Login("mf_pwd", "old1"));

        // The same session moves to the second page, where the current password is now new1, so
        // old1 is refused there.
        b.Get("aspx/sys/PwdEdit.aspx");
        b.Post("btnOK", new() { ["txtOldPwd"] = "old1", ["txtNew"] = "new2", ["txtReNew"] = "new2" });
        Assert.Contains("旧密码输入错误!", b.Html);
        b.Post("btnOK", new() { ["txtOldPwd"] = "new1", ["txtNew"] = "new2", ["txtReNew"] = "new3" });
        Assert.Contains("重复输入密码必须一致!", b.Html);
        b.Post("btnOK", new() { ["txtOldPwd"] = "new1", ["txtNew"] = "new2", ["txtReNew"] = "new2" });
        Assert.Contains("密码修改成功!", b.Html);
        Browser.Login("mf_pwd", "new2");
    }

    [Fact]
    public void ForgottenPasswordIsMailed()
    {
        var b = new Browser();
        b.Get("aspx/sys/password.aspx");
        b.Post("btn_pwd", new() { ["tb_perid"] = "nobody", ["tb_email"] = "nobody@localhost", ["AuthCode1"] = b.Captcha() });
        Assert.Equal("该用户不存在,请重输!", b.Alert());
        b.Post("btn_pwd", new() { ["tb_perid"] = "admin", ["tb_email"] = "forgot@localhost", ["AuthCode1"] = b.Captcha() });
        Assert.Equal("邮箱不是该用户的邮箱,请重输!", b.Alert());
        // Only a matching user and email reaches the send, and the message lands as a file under
        // the fixture's Mailbox folder.
        b.Post("btn_pwd", new() { ["tb_perid"] = "admin", ["tb_email"] = "admin@mail.example", ["AuthCode1"] = b.Captcha() });
        Assert.Equal("发送成功!", b.Alert());
        string mail = Directory.GetFiles(site.Mailbox, "*", SearchOption.AllDirectories)
            .Select(File.ReadAllText).Single(m => m.Contains("admin@mail.example"));
        // CRs are removed first so the headers and body split on a bare blank line; the body is
        // base64-encoded UTF-8 text.
        string body = mail.Replace("\r", "").Split("\n\n")[1].Trim();
        Assert.Contains("admin 登录密码", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(body)));
        // Without a system mailbox, or on a port where no mail server listens, the message says so.
        object email = Site.Scalar("select email from t_system_info");
        // The setting is restored right after the post and before the alert is checked, so a wrong
        // alert doesn't leave the shared table altered.
        Site.Exec("update t_system_info set email=''");
        b.Post("btn_pwd", new() { ["tb_perid"] = "admin", ["tb_email"] = "admin@mail.example", ["AuthCode1"] = b.Captcha() });
        Site.Exec("update t_system_info set email=@e", ("@e", email));
        Assert.Equal("请联系管理员检查系统邮箱设置!", b.Alert());
        // As with the mailbox, the port is set back to 25 before the assert.
        Site.Exec("update t_system_info set email_port='2'");
        b.Post("btn_pwd", new() { ["tb_perid"] = "admin", ["tb_email"] = "admin@mail.example", ["AuthCode1"] = b.Captcha() });
        Site.Exec("update t_system_info set email_port='25'");
        Assert.Equal("发送失败,请联系管理员!", b.Alert());
    }

    [Fact]
    public void StaffListExportDownloadsTheListsRows()
    {
        int d = Site.NewDept("导出部");
        Site.AddPerson("mf_exp1", d, name: "导出甲");
        Site.AddPerson("mf_exp2", d, name: "导出乙");
        var b = Browser.Login();
        b.Get("aspx/sys/person.aspx?deptid=" + d + "&deptname=导出部");
        b.Post("btn_export");
        Assert.Contains("attachment", b.Response.Content.Headers.ContentDisposition.ToString());
        // Each <tr> block is a row of the exported file: one header plus the two people in this
        // fresh department, hence three.
        var rows = Regex.Matches(b.Html, "<tr>(.*?)</tr>", RegexOptions.Singleline).Select(m => m.Groups[1].Value).ToList();
        Assert.Equal(3, rows.Count);
        Assert.Contains("mf_exp1", rows[1] + rows[2]);
        Assert.Contains("导出乙", rows[1] + rows[2]);
        // The title passed in the query comes back escaped, so its markup appears as text.
        Assert.Contains("&lt;b&gt;人员&lt;/b&gt;", b.Get("aspx/ExpExcel.aspx?Tit=人员信息&title=<b>人员</b>"));
    }
}
