/*
 * Works through the attendance setup pages as admin and checks alerts, form fields and t_kq_*
 * rows. The pages covered are shift definitions, a shift override for one date, holidays, the
 * attendance rule tree, and the department and person frames used for staff scheduling. Rows that
 * already exist, such as the normal shift, are looked up by name. Most names these tests create
 * end in T to keep them apart.
 */
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

[Collection("site")]
public class AttendanceTests
{
    // 一次上下班的全部时间
    static Dictionary<string, string> Shift(string name, string on, string off) => new()
    {
        ["tb_class_name"] = name, ["tb_sortid"] = "9", ["tb_on_time"] = on, ["tb_off_time"] = off,
        ["tb_on_s_time"] = "07:00", ["tb_on_e_time"] = "10:00", ["tb_off_s_time"] = "17:00", ["tb_off_e_time"] = "22:00",
    };

    [Fact]
    public void Shifts()
    {
        var b = Browser.Login();
        b.Get("aspx/kq/class_set_edit.aspx?menuId=31");
        b.Post("btnSave", Shift("白班T", "09:00", "18:00"));
        Assert.Equal("保存成功!", b.Alert());
        // A second save on the same form updates the new shift.
        b.Post("btnSave", new() { ["tb_off_time"] = "18:30" });
        Assert.Equal("修改成功!", b.Alert());
        string id = Site.Id("select id from t_kq_class where class_name='白班T'");
        Assert.Equal("18:30", Site.Id("select off_time from t_kq_class where id=" + id));
        b.Get("aspx/kq/class_set_edit.aspx?menuId=31");
        var two = Shift("两头班T", "08:00", "12:00");
        // The rdbtn2 radio choice is stored as card_type 1, and tb_on_time1 supplies the second
        // on-time that this kind of shift needs.
        two["card_type"] = "rdbtn2";
        two["tb_on_time1"] = "14:00";
        b.Post("btnSave", two);
        Assert.Equal("保存成功!", b.Alert());
        Assert.Equal("1", Site.Id("select card_type from t_kq_class where class_name='两头班T'"));
        Assert.Equal("14:00", Site.Id("select on_time1 from t_kq_class where class_name='两头班T'"));
        // After a save, the list on the page links the earlier shift by its id.
        Assert.Contains($"href=\"class_set_edit.aspx?id={id}\">白班T<", b.Html);
        b.Get("aspx/kq/class_set_edit.aspx?id=" + id);
        // Reopening by id loads the saved 18:30, and the next edit changes it to 17:30.
        Assert.Equal("18:30", b.Fields()["tb_off_time"]);
        b.Post("btnSave", new() { ["tb_off_time"] = "17:30" });
        Assert.Equal("修改成功!", b.Alert());
        Assert.Equal("17:30", Site.Id("select off_time from t_kq_class where id=" + id));
    }

    [Fact]
    public void ShiftOnOneDate()
    {
        var b = Browser.Login();
        string id = Site.Id("select id from t_kq_class where class_name='正常班'");
        // The page is addressed by both shift id and date, and the override below applies only to
        // that pair.
        b.Get("aspx/kq/class_info.aspx?class_id=" + id + "&date1=2026-05-06");
        Assert.Equal("09:00", b.Fields()["tb_on_time"]);
        b.Post("btnSave", new() { ["tb_on_time"] = "08:30" });
        Assert.Equal("保存成功!", b.Alert());
        b.Get("aspx/kq/class_info.aspx?class_id=" + id + "&date1=2026-05-06");
        Assert.Equal("08:30", b.Fields()["tb_on_time"]);
        Assert.Equal("正常班", b.Fields()["tb_class_name"]);
        // On the next date the shift still shows its normal 09:00 start.
        b.Get("aspx/kq/class_info.aspx?class_id=" + id + "&date1=2026-05-07");
        Assert.Equal("09:00", b.Fields()["tb_on_time"]);
    }

    [Fact]
    public void Holidays()
    {
        var b = Browser.Login();
        b.Get("aspx/kq/feast_edit.aspx?menuId=32");
        b.Post("btnSave", new() { ["tb_feast_name"] = "国庆", ["txtsdate"] = "2026-10-01", ["txtedate"] = "2026-10-03" });
        Assert.Equal("保存成功!", b.Alert());
        // A three-day range is stored as 3 rows, one per day.
        Assert.Equal("3", Site.Id("select count(*) from t_kq_feast where feast_name='国庆'"));
        // An empty start and an end before the start are refused, saving nothing.
        b.Post("btnSave", new() { ["tb_feast_name"] = "错日T", ["txtsdate"] = "", ["txtedate"] = "2026-10-03" });
        Assert.Equal("请输入正确的起止日期!", b.Alert());
        b.Post("btnSave", new() { ["tb_feast_name"] = "错日T", ["txtsdate"] = "2026-10-03", ["txtedate"] = "2026-10-01" });
        Assert.Equal("请输入正确的起止日期!", b.Alert());
        Assert.Equal("0", Site.Id("select count(*) from t_kq_feast where feast_name='错日T'"));
        // The continue button empties the form for a new entry.
        b.Post("btn_continue");
        Assert.Equal("", b.Fields()["tb_feast_name"]);
        Assert.Equal("", b.Fields()["txtsdate"]);
        Assert.Equal("", b.Fields()["txtedate"]);
    }

    [Fact]
    public void Rules()
    {
        var b = Browser.Login();
        // The rule definition page is expected to contain the fieldinfo frame.
        Assert.Contains("name=\"fieldinfo\"", b.Get("aspx/kq/frm_rule_define.aspx?menuId=33"));
        b.Get("aspx/kq/rule.aspx");
        b.Post("btn_add", new() { ["tb_info_type"] = "迟到规则T" });
        Assert.Equal("保存成功!", b.Alert());
        b.Post("btn_add", new() { ["tb_info_type"] = "早退规则T" });
        Assert.Contains(">早退规则T</a>", b.Html);
        // 新增的节点已选中: 改名
        b.Post("btn_save", new() { ["tb_info_type"] = "早退规则T2" });
        Assert.Equal("修改成功!", b.Alert());
        Assert.Equal("1", Site.Id("select count(*) from t_kq_rule_define where rule_name='早退规则T2'"));
        // Counting the rules with a smaller id gives the rule's position in the tree; for example,
        // two earlier rules make it "2". That position is posted as the tree selection.
        string index = Site.Id("select count(*) from t_kq_rule_define where id<(select id from t_kq_rule_define where rule_name='迟到规则T')");
        b.Get("aspx/kq/rule.aspx");
        b.Post("btnDelete", new() { ["tvBase"] = index });
        Assert.Equal("删除成功!", b.Alert());
        Assert.Equal("0", Site.Id("select count(*) from t_kq_rule_define where rule_name='迟到规则T'"));
    }

    [Fact]
    public void StaffByDepartment()
    {
        // The second department is created under the first, so the person list for the top
        // department also covers its child.
        int top = Site.NewDept("考勤部T"), sub = Site.NewDept("考勤组T", top);
        Site.Exec("insert into t_system_person(per_id,per_name,sex,dept_id,duty,pwd) values('kq01','甲考勤','男',@d,'职员','1')", ("@d", top));
        Site.Exec("insert into t_system_person(per_id,per_name,sex,dept_id,duty,pwd) values('kq02','乙考勤','女',@d,'职员','1')", ("@d", sub));
        var b = Browser.Login();
        // Each of the three scheduling pages embeds the same department frame.
        foreach (var frames in new[] { "frm_dept_man_class.aspx?menuId=34", "frm_dept_per_class2.aspx?menuId=35", "frm_dept_arrangeclass.aspx?menuId=36" })
            Assert.Contains("<frame name=\"dept\" src=\"department.aspx\" />", b.Get("aspx/kq/" + frames));
        // The tree link to the top department's person list is taken from the page, and HtmlDecode
        // turns &amp; back into a plain query separator.
        string link = Regex.Match(b.Get("aspx/kq/department.aspx"), "href=\"(person\\.aspx\\?deptid=" + top + "&amp;[^\"]*)\" target=\"person\"").Groups[1].Value;
        b.Get("aspx/kq/" + WebUtility.HtmlDecode(link));
        Assert.Contains("甲考勤", b.Html);
        Assert.Contains("乙考勤", b.Html);
        Assert.True(b.Html.IndexOf("kq01") < b.Html.IndexOf("kq02"));
        // After the grid's sort event on per_id, kq02 is listed before kq01.
        b.Post("__EVENTTARGET=gdv", new() { ["__EVENTARGUMENT"] = "Sort$per_id" });
        Assert.True(b.Html.IndexOf("kq02") < b.Html.IndexOf("kq01"));
        b.Post("btnSearch", new() { ["ddl_tj"] = "per_name", ["tb_value"] = "乙" });
        Assert.DoesNotContain("甲考勤", b.Html);
        Assert.Contains("乙考勤", b.Html);
        // The export keeps the search filter, so only the matching person appears in the exported
        // page.
        b.Post("btn_export");
        Assert.EndsWith("ExpExcel.aspx", b.Url.AbsolutePath);
        Assert.Contains("乙考勤", b.Html);
        Assert.DoesNotContain("甲考勤", b.Html);
        // The department name from the link is shown as text.
        b.Get("aspx/kq/person.aspx?deptid=" + top + "&deptname=<b>考勤部T</b>&flag=1");
        Assert.Contains(">&lt;b&gt;考勤部T&lt;/b&gt;</span>", b.Html);
        // With flag=1 the list shows only people directly in that department and leaves out the
        // child department's person.
        Assert.Contains("甲考勤", b.Html);
        Assert.DoesNotContain("乙考勤", b.Html);
    }

    [Fact]
    public void Refusals()
    {
        var b = Browser.Login();
        b.Get("aspx/kq/class_set_edit.aspx?menuId=31");
        b.Post("btnSave", Shift("正常班", "09:00", "18:00"));
        Assert.Equal("班次名称已存在,请重输入！", b.Alert());
        b.Get("aspx/kq/class_set_edit.aspx?menuId=31");
        // A start time that is not a time gives no alert and stores no row.
        b.Post("btnSave", Shift("错时班T", "9点", "18:00"));
        Assert.Equal("", b.Alert());
        Assert.Equal("0", Site.Id("select count(*) from t_kq_class where class_name='错时班T'"));
        b.Get("aspx/kq/rule.aspx?menuId=33");
        // With no tree node selected, both delete and rename are refused with the same message.
        b.Post("btnDelete");
        Assert.Equal("请选择一个类型!", b.Alert());
        b.Post("btn_save", new() { ["tb_info_type"] = "改名规则T" });
        Assert.Equal("请选择一个类型!", b.Alert());
    }
}
