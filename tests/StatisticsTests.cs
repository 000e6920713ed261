/*
 * Drives the attendance and leave statistics pages through a logged-in Browser and checks their
 * grids against rows seeded directly with Site.Exec. Leave and Month seed leave applications and
 * fixed monthly attendance figures, and Rows flattens the returned HTML so each grid row can be
 * matched as one pipe-joined string. Each test builds its own departments and people with a
 * Site.Uid suffix, so rows from other tests in the shared "site" collection don't match its
 * assertions. Posts that send few or no fields rely on the filter values still on the page from
 * the previous request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

[Collection("site")]
public class StatisticsTests
{
    /// <summary>
    /// Files one leave application for perid and takes dept_id from the person's row, so department
    /// filters find it. The same day count fills applied, approved and real days, and s serves as
    /// the apply date too. The tests treat the default state 3 as approved and pass 2 for an
    /// application still pending, which the tallies must ignore.
    /// </summary>
    static void Leave(string perid, string hd, string s, string e, double days, string reason, int state = 3) =>
        Site.Exec("insert into t_holiday_apply(per_id,dept_id,hd_id,apply_date,s_date,e_date,apply_days,approve_days,real_days,reason,approve_state) select @p,dept_id,@h,@s,@s,@e,@d,@d,@d,@r,@st from t_system_person where per_id=@p",
            ("@p", perid), ("@h", hd), ("@s", s), ("@e", e), ("@d", days), ("@r", reason), ("@st", state));

    /// <summary>
    /// Seeds a month row with fixed figures: planned 20, actual 19, one late, no early leave and
    /// one absence. These show in the grids as 20|19|1|0|1.
    /// </summary>
    static void Month(string perid, string ym) =>
        Site.Exec("insert into t_kq_attend_month(per_id,ym,m_plan,m_real,m_late,m_leave_early,m_absent) values(@p,@y,20,19,1,0,1)", ("@p", perid), ("@y", ym));

    // The grid's rows, headers included, each as its cells' text joined by '|'.
    static List<string> Rows(string html) => Regex.Matches(html, "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline)
        .Select(r => string.Join("|", Regex.Matches(r.Groups[1].Value, "<t[dh][^>]*>(.*?)</t[dh]>", RegexOptions.Singleline)
            .Select(c => WebUtility.HtmlDecode(Regex.Replace(c.Groups[1].Value, "<[^>]+>", "").Trim())))).ToList();

    [Fact]
    public void MonthlyAttendanceTally()
    {
        // The per-run suffix u keeps ids, names and the department unique, so the grid rows for a
        // and c can be matched exactly.
        string u = Site.Uid(), a = "ta" + u, c = "tb" + u, ym = "2029-03", dname = "统计部" + u;
        int dept = Site.NewDept(dname);
        Site.AddPerson(a, dept);
        Site.AddPerson(c, dept);
        // A shift from 09:00 to 18:00, followed by a class with empty times that serves as the
        // rest day.
        Site.Exec("insert into t_kq_class(class_name,card_type,on_time,off_time) values(@n,0,'09:00','18:00')", ("@n", "统计班" + u));
        Site.Exec("insert into t_kq_class(class_name,card_type,on_time,off_time) values(@n,0,'','')", ("@n", "统计休" + u));
        string work = Site.Id("select id from t_kq_class where class_name=@n", ("@n", "统计班" + u)), rest = Site.Id("select id from t_kq_class where class_name=@n", ("@n", "统计休" + u));
        // Day 7 is scheduled as work but is a holiday. With day 6 on the rest class, the tally
        // should count five planned days: days 1 to 5.
        Site.Exec("insert into t_kq_feast(feast_name,feast_date) values('统计节','2029-03-07')");
        void Arrange(string p, int day, string cls) => Site.Exec("insert into t_kq_arrange_class(per_id,ac_date,class_id) values(@p,@d,@c)", ("@p", p), ("@d", $"2029-03-{day:00}"), ("@c", cls));
        void Punch(string p, int day, string on, string off) => Site.Exec("insert into t_kq_attend_day(per_id,kq_date,first_card,last_card) values(@p,@d,@on,@off)", ("@p", p), ("@d", $"2029-03-{day:00}"), ("@on", on), ("@off", off));
        foreach (var p in new[] { a, c })
        {
            for (int d = 1; d <= 5; d++) Arrange(p, d, work);
            Arrange(p, 6, rest);
            Arrange(p, 7, work);
        }
        // a: on time, late, early, missing, on approved leave; c: on time four days, day 5 missing with leave not yet approved
        Punch(a, 1, "08:55", "18:05"); Punch(a, 2, "09:10", "18:00"); Punch(a, 3, "08:50", "17:00");
        // This approved leave covers a's day 5, so that day must not count as absent.
        Leave(a, "2", "2029-03-05 09:00:00", "2029-03-05 18:00:00", 1, "统计请假" + u);
        for (int d = 1; d <= 4; d++) Punch(c, d, "09:00", "18:00");
        Leave(c, "2", "2029-03-05 09:00:00", "2029-03-05 18:00:00", 1, "统计请假" + u, 2);
        // Pre-seeded row for a. The count check at the end shows that the tally replaces it rather
        // than adding a second row.
        Month(a, ym);

        var b = Browser.Login();
        b.Get("aspx/tj/attend_month_tj.aspx?menuId=41");
        b.Post("btn_tj", new() { ["txtsdate"] = ym, ["hd_dept_id"] = dept.ToString(), ["tb_dept"] = dname });
        Assert.Equal("统计完成!", b.Alert());
        var rows = Rows(b.Html);
        // Columns are index, id, name, month, department, planned, actual, late, early, absent.
        // For a: 5 planned and 3 punched; day 2 at 09:10 is late, day 3 out at 17:00 is early, day
        // 4 is absent and day 5 is covered by leave, giving 5|3|1|1|1.
        Assert.Contains($"1|{a}|{a}|{ym}|{dname}|5|3|1|1|1", rows);
        // c punched on time on days 1 to 4 and its day-5 leave is still pending, so day 5 counts
        // as absent: 5|4|0|0|1.
        Assert.Contains($"2|{c}|{c}|{ym}|{dname}|5|4|0|0|1", rows);
        Assert.Equal(1, Site.Scalar("select count(*) from t_kq_attend_month where per_id=@p and ym=@y", ("@p", a), ("@y", ym)));
    }

    [Fact]
    public void MonthlyAttendanceSearchAndExport()
    {
        string u = Site.Uid(), a = "sa" + u, x = "sx" + u, ym = "2029-04", dname = "查询部" + u;
        // sub is a child of dept; a sits in sub and x in an unrelated department.
        int dept = Site.NewDept(dname), sub = Site.NewDept("查询子部" + u, dept);
        Site.AddPerson(a, sub);
        Site.AddPerson(x, Site.NewDept("他部" + u));
        Month(a, ym); Month(x, ym);

        var b = Browser.Login();
        b.Get("aspx/tj/attend_month_tj.aspx?menuId=41");
        // Searching by the parent department must include its child. x's id also carries u, so the
        // department filter is what has to keep x out.
        b.Post("btnSearch", new() { ["txtsdate"] = ym, ["hd_dept_id"] = dept.ToString(), ["tb_dept"] = dname, ["ddl_tj"] = "p.per_name", ["tb_value"] = u });
        var rows = Rows(b.Html);
        // The row shows the child department's name and Month's fixed figures.
        Assert.Contains($"1|{a}|{a}|{ym}|查询子部{u}|20|19|1|0|1", rows);
        Assert.DoesNotContain(rows, r => r.Contains(x));

        // Posted without fields, so the export uses the search filters still on the page. It must
        // be an Excel download holding a's row but not x's.
        b.Post("btn_exp_all");
        Assert.Equal("application/vnd.ms-excel", b.Response.Content.Headers.ContentType.MediaType);
        Assert.Contains("应出勤数", b.Html);
        Assert.Contains(a, b.Html);
        Assert.DoesNotContain(x, b.Html);
    }

    [Fact]
    public void MonthlyLeaveAndDetail()
    {
        string u = Site.Uid(), p = "lm" + u;
        int dept = Site.NewDept("请假部" + u);
        Site.AddPerson(p, dept);
        // Type 1 adds 2 + 1 = 3.00. Type 2 counts only the approved half day, 0.50, because the
        // last application stays pending.
        Leave(p, "1", "2029-05-06 09:00:00", "2029-05-07 18:00:00", 2, "年假一" + u);
        Leave(p, "1", "2029-05-20 09:00:00", "2029-05-20 18:00:00", 1, "年假二" + u);
        Leave(p, "2", "2029-05-21 09:00:00", "2029-05-21 13:00:00", 0.5, "事假一" + u);
        Leave(p, "2", "2029-05-22 09:00:00", "2029-05-22 18:00:00", 1, "事假未批" + u, 2);

        var b = Browser.Login();
        b.Get("aspx/tj/leave_month.aspx?menuId=42");
        b.Post("btnSearch", new() { ["txtsdate"] = "2029-05", ["tb_value"] = p });
        var rows = Rows(b.Html);
        Assert.Contains($"{p}|{p}|请假部{u}|2029-05|年休假|3.00", rows);
        Assert.Contains($"{p}|{p}|请假部{u}|2029-05|事假|0.50", rows);
        // The row's double-click handler opens the detail page for this person and type 1.
        Assert.Contains($"Ondbclk('tj/leave_month_record.aspx','{p}','1')", WebUtility.HtmlDecode(b.Html));
        // The department picked goes in as a number; other text is refused.
        b.Post("btnSearch", new() { ["hd_dept_id"] = dept.ToString() });
        // The month and person from the earlier search stay on the form, so only the department
        // changes between these posts.
        Assert.Contains($"{p}|{p}|请假部{u}|2029-05|事假|0.50", Rows(b.Html));
        b.Post("btnSearch", new() { ["hd_dept_id"] = "0) or (1=1" });
        Assert.Equal("没有相关数据!", b.Alert());

        // The type-1 detail lists both annual-leave reasons. Every type-2 reason contains 事假, so
        // its absence shows that other types are left out.
        b.Get($"aspx/tj/leave_month_record.aspx?perid={p}&hd=1&date1=2029-05");
        Assert.Contains("年假一" + u, b.Html);
        Assert.Contains("年假二" + u, b.Html);
        Assert.DoesNotContain("事假", b.Html);
    }

    [Fact]
    public void AnnualLeaveAndDetail()
    {
        string u = Site.Uid(), p = "hy" + u, wed = "婚假" + u;
        int dept = Site.NewDept("年度部" + u);
        Site.AddPerson(p, dept);
        // a new leave type, whose column t_holiday_tj does not have yet
        Site.Exec("insert into t_holiday_set(hd_name,limit_days,limit_num,flow_id,sort_id,info_code) select @n,0,0,8,9,'r'+cast(isnull(max(cast(substring(info_code,2,3) as int)),0)+1 as varchar(10)) from t_holiday_set", ("@n", wed));
        string hd = Site.Id("select id from t_holiday_set where hd_name=@n", ("@n", wed));
        Leave(p, "1", "2029-06-04 09:00:00", "2029-06-05 18:00:00", 2, "六月年假" + u);
        Leave(p, "1", "2029-07-02 09:00:00", "2029-07-02 18:00:00", 1, "七月年假" + u);
        Leave(p, hd, "2029-07-09 09:00:00", "2029-07-11 18:00:00", 3, "七月婚假" + u);

        var b = Browser.Login();
        b.Get("aspx/tj/leave_month.aspx?menuId=42");
        // Both months are tallied before the year page is read. The year grid later shows 3.00
        // under the new type, so the tally must handle a type whose column did not exist before.
        b.Post("btn_tj", new() { ["txtsdate"] = "2029-06" });
        Assert.Equal("统计完成!", b.Alert());
        b.Post("btn_tj", new() { ["txtsdate"] = "2029-07" });
        Assert.Equal("统计完成!", b.Alert());

        b.Get("aspx/tj/holiday_year_tj.aspx?menuId=43");
        b.Post("btnSearch", new() { ["txtsdate"] = "2029", ["ddl_tj"] = "t.per_id", ["tb_value"] = p });
        var rows = Rows(b.Html).Select(r => r.Split('|')).ToList();
        // The header row is the one naming the new type, and values are looked up by header
        // position so column order doesn't matter. Expected values: annual 2 + 1 = 3.00, type 2
        // nothing, the new type 3.00.
        string[] head = rows.First(r => r.Contains(wed)), row = rows.Single(r => r[0] == p);
        Assert.Equal("3.00", row[Array.IndexOf(head, "年休假")]);
        Assert.Equal("0.00", row[Array.IndexOf(head, "事假")]);
        Assert.Equal("3.00", row[Array.IndexOf(head, wed)]);
        Assert.Contains($"Ondbclk('tj/holiday_year_record.aspx','{p}')", WebUtility.HtmlDecode(b.Html));
        // The same department-number handling as on the monthly page: a valid id finds the person,
        // and other text gets the no-data alert.
        b.Post("btnSearch", new() { ["hd_dept_id"] = dept.ToString() });
        Assert.Contains(Rows(b.Html), r => r.StartsWith(p + "|"));
        b.Post("btnSearch", new() { ["hd_dept_id"] = "0) or (1=1" });
        Assert.Equal("没有相关数据!", b.Alert());

        b.Get($"aspx/tj/holiday_year_record.aspx?perid={p}&date1=2029");
        // The pattern matches each of the three reasons, across both months and both types.
        Assert.Equal(3, Regex.Matches(b.Html, "月.假" + u).Count);
    }

    [Fact]
    public void LeaveCoveringADate()
    {
        string u = Site.Uid(), p = "hr" + u;
        Site.AddPerson(p, Site.NewDept("覆盖部" + u));
        Leave(p, "1", "2029-08-10 09:00:00", "2029-08-12 18:00:00", 3, "覆盖" + u);
        var b = Browser.Login();
        // flag=0 finds leave whose span covers the date: day 11 lies within days 10–12, day 13
        // does not.
        Assert.Contains("覆盖" + u, b.Get($"aspx/tj/holiday_apply_record.aspx?userid={p}&date1=2029-08-11&flag=0"));
        Assert.DoesNotContain("覆盖" + u, b.Get($"aspx/tj/holiday_apply_record.aspx?userid={p}&date1=2029-08-13&flag=0"));
        // flag=3 matches only the first day. Leave stores that day as both apply_date and s_date,
        // so either column would account for it.
        Assert.Contains("覆盖" + u, b.Get($"aspx/tj/holiday_apply_record.aspx?userid={p}&date1=2029-08-10&flag=3"));
        Assert.DoesNotContain("覆盖" + u, b.Get($"aspx/tj/holiday_apply_record.aspx?userid={p}&date1=2029-08-11&flag=3"));
    }

    [Fact]
    public void ScopeAndErrors()
    {
        // z's id is the start of y's, whom m manages by id
        string u = Site.Uid(), m = "mm" + u, e = "me" + u, y = "my" + u, x = "mx" + u, z = y.Substring(0, 9), ym = "2029-09";
        int dept = Site.NewDept("经理部" + u), sub = Site.NewDept("经理子部" + u, dept), other = Site.NewDept("别部" + u);
        // m manages dept as a department and y individually by person id.
        Site.AddPerson(m, dept, 2, managerDept: dept.ToString(), managerPer: y);
        Site.AddPerson(e, sub);
        Site.AddPerson(y, other);
        Site.AddPerson(x, other);
        // Because z's id is a prefix of y's, it appears wherever y's id does. The checks therefore
        // look for z's distinct name to show that matching on y's id doesn't pull z in.
        Site.AddPerson(z, other, name: "串" + u);
        foreach (var p in new[] { m, e, y, x, z })
        {
            Month(p, ym);
            Leave(p, "2", "2029-09-03 09:00:00", "2029-09-03 18:00:00", 1, "范围" + u);
            // Seeds a tally row with 1 in r2, so the year page has data for each person without
            // running btn_tj.
            Site.Exec("insert into t_holiday_tj(per_id,ym,r2) values(@p,@y,1)", ("@p", p), ("@y", ym));
        }

        var b = Browser.Login(m, "pw");
        b.Get("aspx/tj/attend_month_tj.aspx?menuId=41");
        // The manager's page offers no tally button.
        Assert.DoesNotContain("btn_tj", b.Html);
        b.Post("btnSearch", new() { ["txtsdate"] = ym });
        // m sees itself, e through the child department and y by id, but neither x nor z from the
        // other department.
        Assert.Contains(m, b.Html); Assert.Contains(e, b.Html); Assert.Contains(y, b.Html); Assert.DoesNotContain(x, b.Html); Assert.DoesNotContain("串" + u, b.Html);
        b.Get("aspx/tj/leave_month.aspx?menuId=42");
        b.Post("btnSearch", new() { ["txtsdate"] = ym });
        Assert.Contains(m, b.Html); Assert.Contains(e, b.Html); Assert.Contains(y, b.Html); Assert.DoesNotContain(x, b.Html); Assert.DoesNotContain("串" + u, b.Html);
        b.Get("aspx/tj/holiday_year_tj.aspx?menuId=43");
        b.Post("btnSearch", new() { ["txtsdate"] = "2029" });
        Assert.Contains(m, b.Html); Assert.Contains(e, b.Html); Assert.Contains(y, b.Html); Assert.DoesNotContain(x, b.Html); Assert.DoesNotContain("串" + u, b.Html);

        // An ordinary member sees only their own row.
        b = Browser.Login(e, "pw");
        b.Get("aspx/tj/attend_month_tj.aspx?menuId=41");
        b.Post("btnSearch", new() { ["txtsdate"] = ym });
        Assert.Contains(e, b.Html); Assert.DoesNotContain(m, b.Html); Assert.DoesNotContain(y, b.Html);

        b = Browser.Login();
        b.Get("aspx/tj/attend_month_tj.aspx?menuId=41");
        // Tallying with an empty month is refused with an alert.
        b.Post("btn_tj", new() { ["txtsdate"] = "" });
        Assert.Equal("统计年月不能为空!", b.Alert());
    }
}
