/*
 * Checks the leave setup pages as admin: leave types, approval flow steps, per-person
 * entitlements, and the working-time calculator page. Entitlements are entered by hand, imported
 * from a spreadsheet, or generated as annual leave, and the checks go as far as the employee's
 * home page. Created names carry a Site.Uid() suffix, so each test can find its own rows by name.
 * Pages are opened with the menu id looked up from t_system_menu, and Year is the current year
 * that the entitlement form starts with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

[Collection("site")]
public class LeaveSetupTests
{
    /// <summary>
    /// Read once when the class loads, and used both as the form default and in imported rows.
    /// </summary>
    static readonly string Year = DateTime.Now.Year.ToString();
    /// <summary>
    /// Finds the menu row whose url ends with the page path; the leading % in the LIKE pattern
    /// allows any prefix.
    /// </summary>
    static string Menu(string page) => Site.Id("select id from t_system_menu where url like @u", ("@u", "%" + page));
    static string HdId(string name) => Site.Id("select id from t_holiday_set where hd_name=@n", ("@n", name));

    [Fact]
    public void AddAndEditALeaveType()
    {
        var b = Browser.Login();
        string name = "婚假" + Site.Uid();
        b.Get("aspx/jq/holiday_set_edit.aspx?menuId=" + Menu("jq/holiday_set_edit.aspx"));
        // The first option on the page with a numeric value is taken as the approval flow for the
        // new type.
        string flow = Regex.Match(b.Html, "<option value=\"(\\d+)\">").Groups[1].Value;
        b.Post("btnSave", new() { ["tb_holiday_name"] = name, ["tb_sortid"] = "9", ["tb_limit_days"] = "3", ["ddl_flow"] = flow });
        Assert.Equal("增加成功!", b.Alert());
        string id = HdId(name);
        // The generated info_code is r followed by digits.
        Assert.Matches("^r\\d+$", Site.Scalar("select info_code from t_holiday_set where id=" + id).ToString());
        // A second save on the same form updates the new type.
        b.Post("btnSave", new() { ["tb_limit_days"] = "4" });
        Assert.Equal("修改成功!", b.Alert());
        Assert.Equal(4, Convert.ToDouble(Site.Scalar("select limit_days from t_holiday_set where id=" + id)));
        Assert.Contains($"href=\"holiday_set_edit.aspx?id={id}\">{name}<", b.Html);
        // The new type becomes one of the choices on the leave application page.
        Assert.Contains(">" + name + "<", b.Get("aspx/jq/holiday_apply_edit.aspx"));

        b.Get("aspx/jq/holiday_set_edit.aspx?id=" + id);
        Assert.Equal(name, b.Fields()["tb_holiday_name"]);
        b.Post("btnSave", new() { ["tb_limit_days"] = "5" });
        Assert.Equal("修改成功!", b.Alert());
        Assert.Equal(5, Convert.ToDouble(Site.Scalar("select limit_days from t_holiday_set where id=" + id)));
    }

    [Fact]
    public void AddEditDeleteAndCopyFlowSteps()
    {
        var b = Browser.Login();
        string fname = "流程" + Site.Uid();
        // Adds an approval flow as a t_system_baseinfo row whose name and code are both n, and
        // returns its id.
        string Flow(string n) { Site.Exec("insert into t_system_baseinfo(info_type,info_name,info_code,sort_id) values('审批流程',@n,@n,99)", ("@n", n)); return Site.Id("select id from t_system_baseinfo where info_name=@n", ("@n", n)); }
        string flow = Flow(fname), target = Flow(fname + "复制");
        string role = Site.Id("select id from t_system_baseinfo where info_type='角色类型' and info_code='manager'");
        // The menu's list of flows links to each flow's steps.
        string list = b.Get("aspx/jq/flow_list.aspx?menuId=" + Menu("jq/flow_list.aspx"));
        b.Get("aspx/jq/" + WebUtility.HtmlDecode(Regex.Match(list, "href=\"([^\"]*)\">请假审批流程<").Groups[1].Value));
        // The built-in leave flow's steps page shows six condition fields.
        Assert.Equal(6, b.Fields().Keys.Count(k => k.EndsWith("tb_condition")));
        string grid = "aspx/jq/" + WebUtility.HtmlDecode(Regex.Match(list, "href=\"(flow_grid\\.aspx\\?flowid=" + flow + "&amp;flowname=[^\"]*)\">" + fname + "<").Groups[1].Value);
        // The flow's name shows as text on its steps' page.
        Assert.Contains(">" + fname + "&lt;b&gt;<", b.Get(grid + "%3Cb%3E"));
        b.Get(grid);
        b.Post("Pager1$btn_add");
        // The add button answers with script that opens the step editor in a modal, carrying the
        // flow id.
        Assert.Contains("OpenModal('../ShowModal.aspx?url=jq/flow_edit.aspx?flowid=" + flow + "&id=", b.Html);

        b.Get("aspx/jq/flow_edit.aspx?flowid=" + flow);
        b.Post("btnSave", new() { ["ddl_cur_state"] = "1", ["ddl_cur_role"] = role, ["tb_condition"] = "1=1", ["tb_next_id"] = "0" });
        Assert.Equal("保存成功!", b.Alert());
        string step = Site.Id("select id from t_flow_define where flow_id=" + flow);

        b.Get(grid);
        b.Post("Pager1$btn_modify", new() { ["hd"] = step });
        // Inside the modal URL, ~ stands in place of & between the id and flowid.
        Assert.Contains("flow_edit.aspx?id=" + step + "~flowid=" + flow, b.Html);
        b.Get("aspx/jq/flow_edit.aspx?id=" + step + "&flowid=" + flow);
        Assert.Equal(role, b.Fields()["ddl_cur_role"]);
        b.Post("btnSave", new() { ["tb_condition"] = "2=2" });
        Assert.Equal("修改成功!", b.Alert());

        b.Get(grid);
        var f = b.Fields();
        // The flow has exactly one step, so exactly one condition field exists on the grid.
        string cond = f.Keys.Single(k => k.EndsWith("tb_condition"));
        Assert.Equal("2=2", f[cond]);
        // The grid's modify button saves every edited condition at once.
        b.Post("btn_modify", new() { [cond] = "3=3" });
        Assert.Equal("全部更新成功!", b.Alert());
        Assert.Equal("3=3", Site.Scalar("select condition from t_flow_define where id=" + step));

        // Copying puts the steps of the source flow into the target flow, and the check below
        // finds the edited condition there.
        b.Post("btn_copy", new() { ["ddl_s_flow"] = flow, ["ddl_d_flow"] = target });
        Assert.Equal("复制完成!", b.Alert());
        b.Get(grid.Replace("flowid=" + flow, "flowid=" + target));
        Assert.Contains("3=3", b.Fields().Where(k => k.Key.EndsWith("tb_condition")).Select(k => k.Value));

        b.Get(grid);
        b.Post("Pager1$btn_del", new() { ["hd"] = step });
        Assert.Equal("删除成功!", b.Alert());
        Assert.Equal(0, Convert.ToInt32(Site.Scalar("select count(*) from t_flow_define where flow_id=" + flow)));
        // After the only step is deleted, the grid has no condition fields left.
        Assert.DoesNotContain(b.Fields().Keys, k => k.EndsWith("tb_condition"));
    }

    [Fact]
    public void AnEntitlementShowsOnTheHomePage()
    {
        string p = "eh" + Site.Uid();
        // People made with AddPerson log in with password pw, as used below.
        Site.AddPerson(p);
        var b = Browser.Login();
        b.Get("aspx/jq/person_holiday_edit.aspx?menuId=" + Menu("jq/person_holiday_edit.aspx"));
        Assert.Equal(Year, b.Fields()["tb_year"]);
        // The person id goes in both the visible name box and the hidden hd1 field.
        b.Post("btnSave", new() { ["tb_per_name"] = p, ["hd1"] = p, ["ddl_hd_type"] = HdId("事假"), ["tb_limit_day"] = "8" });
        // The add alert uses a full-width exclamation mark; the edit alert below does not.
        Assert.Equal("保存成功！", b.Alert());
        // A second save on the same form updates the new entitlement.
        b.Post("btnSave", new() { ["tb_limit_day"] = "10" });
        Assert.Equal("修改成功!", b.Alert());
        string id = Site.Id("select id from t_person_holiday where per_id=@p", ("@p", p));
        Assert.Contains($"href=\"person_holiday_edit.aspx?id={id}\">{p} {Year} 事假<", b.Html);

        var home = Browser.Login(p, "pw");
        home.Get("frame/content.aspx");
        // The home page row shows type, year, days, used and remaining. After the edit it reads
        // 10, 0 and 10, with trailing decimal zeros allowed.
        Assert.Matches("<td>事假</td><td>" + Year + "</td><td>10(\\.0+)?</td><td>0(\\.0+)?</td><td>10(\\.0+)?</td>", home.Html);
    }

    [Fact]
    public void ImportEntitlements()
    {
        string p1 = "ei" + Site.Uid(), p2 = "ei" + Site.Uid();
        Site.AddPerson(p1); Site.AddPerson(p2);
        string[] head = { "工号", "姓名", "年度", "假期", "天数", "次数", "已用天数", "已用次数", "开始", "结束" };
        string file = Site.Xlsx("Sheet1", head,
            new[] { p1, p1, Year, "事假", "6", "2", "", "", Year + "-01-01", Year + "-12-31" },
            new[] { p2, p2, Year, "事假", "7", "2", "1", "", Year + "-01-01", Year + "-12-31" },
            new[] { "nobody" + Site.Uid(), "x", Year, "事假", "8", "2", "", "", Year + "-01-01", Year + "-12-31" });
        var b = Browser.Login();
        b.Get("aspx/jq/imp_person_holiday.aspx?menuId=" + Menu("jq/imp_person_holiday.aspx"));
        b.Post("btn_imp", null, new() { ["fileup"] = file });
        // The failure is reported as row 3, counting data rows only and not the header.
        Assert.Equal("数据成功上传2条,有1条失败！分别在第3行,请整理出失败的数据重新导入！", b.Alert());
        // The second person's row stores 7 days, and the first person ends up with exactly one
        // entitlement row of this type.
        Assert.Equal(7, Convert.ToDouble(Site.Scalar("select hd_days from t_person_holiday where per_id=@p and hd_id=" + HdId("事假"), ("@p", p2))));
        Assert.Equal(1, Convert.ToInt32(Site.Scalar("select count(*) from t_person_holiday where per_id=@p and hd_id=" + HdId("事假"), ("@p", p1))));
    }

    [Fact]
    public void AnnualLeaveFollowsEachPersonsBracket()
    {
        string p = "nx" + Site.Uid();
        // The three start dates give 3 years of service, 15 years, and a start after the target
        // year.
        Site.AddPerson(p + "a", workTime: "2028-03-01"); Site.AddPerson(p + "b", workTime: "2016-05-01"); Site.AddPerson(p + "c", workTime: "2032-02-01");
        var b = Browser.Login();
        // The import page's 生成年休假 button requests this address.
        Assert.Contains("'holiday.aspx?method=nxj&nian=' + ", b.Get("aspx/jq/imp_person_holiday.aspx?menuId=" + Menu("jq/imp_person_holiday.aspx")));
        // Generating for the target year answers with JSON whose type is success.
        Assert.StartsWith("{\"type\":\"success\"", b.Get("aspx/jq/holiday.aspx?method=nxj&nian=2031"));
        double Days(string id) => Convert.ToDouble(Site.Scalar("select hd_days from t_person_holiday where nian='2031' and per_id=@p and hd_id=" + HdId("年休假"), ("@p", id)));
        // The bracket gives 5 days for 3 years of service and 10 days for 15 years; a person not
        // yet working by that year gets 0.
        Assert.Equal(5, Days(p + "a"));
        Assert.Equal(10, Days(p + "b"));
        Assert.Equal(0, Days(p + "c"));
        var home = Browser.Login(p + "b", "pw");
        Assert.Matches("<td>年休假</td><td>2031</td><td>10(\\.0+)?</td>", home.Get("frame/content.aspx"));
        // No annual leave row is made for the admin account.
        Assert.Equal(0, Convert.ToInt32(Site.Scalar("select count(*) from t_person_holiday where nian='2031' and per_id='admin'")));
    }

    [Fact]
    public void WorkingTimeCalculator()
    {
        // This page is opened without logging in.
        var b = new Browser();
        b.Get("aspx/jq/WebForm1.aspx");
        // The two times are 18 clock hours apart, but only 3 working hours are counted, shown as
        // 0.42 in the day field.
        b.Post("Button1", new() { ["tb1"] = "2026-03-02 16:00", ["tb2"] = "2026-03-03 10:00" });
        Assert.Equal("0天3小时", b.Fields()["tb3"]);
        Assert.Equal("0.42", b.Fields()["tb4"]);
    }

    [Fact]
    public void LeaveSetupRefusals()
    {
        var b = Browser.Login();
        b.Get("aspx/jq/holiday_set_edit.aspx?menuId=" + Menu("jq/holiday_set_edit.aspx"));
        b.Post("btnSave", new() { ["tb_holiday_name"] = "事假" });
        Assert.Equal("假期名称已存在,请重输入！", b.Alert());

        b.Get("aspx/jq/imp_person_holiday.aspx");
        // A workbook whose sheet is not named sheet1 is refused before any row is read.
        b.Post("btn_imp", null, new() { ["fileup"] = Site.Xlsx("假期", new[] { "工号" }, new[] { "admin" }) });
        Assert.Equal("Excel工作表名称必须为‘sheet1’", b.Alert());
    }
}
