/*
 * Covers department and staff administration as the admin sees it. It exercises the department
 * tree's add, modify and delete buttons, the edit pages behind them, and the staff list with
 * search, sorting and paging. It also covers workbook import, the manager and person pickers, and
 * the messages forms give on missing input. List page buttons answer with script naming an edit
 * page, so tests assert that address in the returned HTML and then get the page themselves. Names
 * carry a Site.Uid suffix so runs against the shared database don't collide.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

[Collection("site")]
public class OrganisationTests
{
    // The tree's index ("0.1") of the node with this text, as a click posts it back.
    static string Node(string html, string text) => Regex.Match(html, @"([\d.]+)&#39;;__doPostBack[^>]*>" + text + "<").Groups[1].Value;

    [Fact]
    public void ManageDepartments()
    {
        var b = Browser.Login();
        string a = "部门" + Site.Uid(), sub = "子部门" + Site.Uid(), renamed = sub + "改";
        b.Get("aspx/sys/department.aspx");
        b.Post("btnAdd");
        // The add button doesn't navigate; it writes the edit page address with ~ in place of each
        // &, and the next line gets that page with & restored.
        Assert.Contains("sys/department_edit.aspx?action=add~id=0~", b.Html);
        b.Get("aspx/sys/department_edit.aspx?action=add&id=0");
        b.Post("btnsave", new() { ["tbDeptName"] = a, ["txt_sort_id"] = "1" });
        Assert.Equal("保存成功!", b.Alert());
        b.Get("aspx/sys/department.aspx");
        // With a tree node posted as selected, the add script carries that department's id, which
        // becomes the parent of the next department saved.
        b.Post("btnAdd", new() { ["tvDept"] = Node(b.Html, a) });
        string aid = Regex.Match(b.Html, @"action=add~id=(\d+)").Groups[1].Value;
        b.Get("aspx/sys/department_edit.aspx?action=add&id=" + aid);
        Assert.Equal(a, b.Fields()["tbUpperDeptName"]);
        b.Post("btnsave", new() { ["tbDeptName"] = sub, ["txt_sort_id"] = "1" });
        b.Get("aspx/sys/department.aspx");
        // The child renders as a nested list item right after its parent's link text.
        Assert.Matches(a + "</a><ul><li><a [^>]*>" + sub + "<", b.Html);
        Assert.Contains("href=\"person.aspx?deptid=" + aid + "&amp;deptname=" + a + "\" target=\"person\"", b.Html);

        b.Post("btnModify", new() { ["tvDept"] = Node(b.Html, sub) });
        string sid = Regex.Match(b.Html, @"action=modi~id=(\d+)").Groups[1].Value;
        b.Get("aspx/sys/department_edit.aspx?action=modi&id=" + sid);
        b.Post("btnsave", new() { ["tbDeptName"] = renamed });
        // The rename is checked in the department table itself, not only in the tree.
        Assert.Equal(renamed, Site.Scalar("select dept_name from t_system_department where id=@i", ("@i", sid)));

        string who = "p" + Site.Uid();
        Site.AddPerson(who, int.Parse(sid));
        b.Get("aspx/sys/department.aspx");
        // Deleting the parent must also remove the child department and the person placed in it,
        // as the two counts below check.
        b.Post("btnDelete", new() { ["tvDept"] = Node(b.Html, a) });
        Assert.Equal("删除成功！", b.Alert());
        // count(*) comes back as a boxed int, so it compares equal to the literal 0.
        Assert.Equal(0, Site.Scalar("select count(*) from t_system_department where id in (@a,@s)", ("@a", aid), ("@s", sid)));
        Assert.Equal(0, Site.Scalar("select count(*) from t_system_person where per_id=@p", ("@p", who)));
    }

    [Fact]
    public void ManageStaff()
    {
        var b = Browser.Login();
        string dn = "员工部" + Site.Uid(), boss = "m" + Site.Uid(), clerk = "c" + Site.Uid();
        int d = Site.NewDept(dn);
        string list = "aspx/sys/person.aspx?deptid=" + d + "&deptname=" + dn;
        b.Get(list);
        // The pager control's add button posts under its $-joined name.
        b.Post("Pager1$btn_add");
        Assert.Contains("sys/person_edit.aspx?id=~deptname=" + dn + "~deptid=" + d, b.Html);
        // Each tuple holds an id, a name, a role check box and its value (3 common, 2 manager),
        // and a managed department. The clerk manages none; the boss manages this department, with
        // the clerk posted in hd_perid.
        foreach (var (id, name, box, role, kq) in new[] { (clerk, "文员", "cklist_role$0", "3", ""), (boss, "经理", "cklist_role$1", "2", d.ToString()) })
        {
            b.Get("aspx/sys/person_edit.aspx?id=&deptname=" + dn + "&deptid=" + d);
            Assert.Equal(dn, b.Fields()["tb_dept"]);
            b.Post("btn_save", new() { ["tb_per_id"] = id, ["tb_per_name"] = name, ["tb_pwd"] = "pw", [box] = role, ["hd_kq_dept"] = kq, ["tb_kq_dept"] = kq == "" ? "" : dn, ["hd_perid"] = kq == "" ? "" : clerk });
            Assert.Equal("保存成功!", b.Alert());
            // A second save from the returned page stores the memo for the same per_id; the
            // password is sent again with it.
            b.Post("btn_save", new() { ["tb_pwd"] = "pw", ["tb_memo"] = "再存" });
            Assert.Equal("再存", Site.Scalar("select memo from t_system_person where per_id=@p", ("@p", id)));
        }
        // manager_dept_id is compared as a string, while role_id below compares with the int 2.
        Assert.Equal(d.ToString(), Site.Scalar("select manager_dept_id from t_system_person where per_id=@p", ("@p", boss)));
        Assert.Equal(2, Site.Scalar("select role_id from t_system_role_user where per_id=@p", ("@p", boss)));

        b.Get(list);
        string cid = Site.Id("select id from t_system_person where per_id=@p", ("@p", clerk));
        // hdSetValue is the hidden field carrying the selected row; the clerk's row id is set into
        // it directly.
        b.Post("Pager1$btn_modify", new() { ["hdSetValue"] = cid });
        Assert.Contains("sys/person_edit.aspx?id=" + cid, b.Html);
        b.Get("aspx/sys/person_edit.aspx?id=" + cid);
        Assert.Equal(clerk, b.Fields()["tb_per_id"]);
        // Only the name and duty change; the other fields post back as the page loaded them.
        b.Post("btn_save", new() { ["tb_per_name"] = "文员改", ["tb_duty"] = "出纳" });
        Assert.Equal("出纳", Site.Scalar("select duty from t_system_person where id=@i", ("@i", cid)));

        b.Get(list);
        // Searching per_name for the boss's name keeps the boss's row and drops the clerk's.
        b.Post("btnSearch", new() { ["ddl_tj"] = "per_name", ["tb_value"] = "经理" });
        Assert.Contains(boss, b.Html);
        Assert.DoesNotContain(clerk, b.Html);
        // tbhSelectID carries the ticked rows' ids; here it holds just the clerk's.
        b.Post("Pager1$btn_del", new() { ["tbhSelectID"] = cid });
        Assert.Equal("删除成功!", b.Alert());
        Assert.Equal(0, Site.Scalar("select count(*) from t_system_person where id=@i", ("@i", cid)));
        // The department name shows as text; a column the list doesn't offer filters nothing.
        b.Get("aspx/sys/person.aspx?deptid=" + d + "&deptname=<b>" + dn + "</b>&tj=sex&value=女");
        Assert.Contains("&lt;b&gt;" + dn, b.Html);
        Assert.Contains(boss, b.Html);
        b.Post("Pager1$btn_add");
        // The add script built from that department name contains no raw tag.
        Assert.DoesNotContain("<b>", b.Html);

        // Six more people make seven in the department, enough to span two pages once the page
        // size drops to 5.
        for (int i = 0; i < 6; i++) Site.AddPerson(boss + "x" + i, d);
        b.Get(list);
        // The sort link posts gdv with Sort$per_id. Seeing x5 before x0 shows this post left the
        // list in descending per_id order.
        b.Post("__EVENTTARGET=gdv", new() { ["__EVENTARGUMENT"] = "Sort$per_id" });
        Assert.True(b.Html.IndexOf(boss + "x5") < b.Html.IndexOf(boss + "x0"));
        // Changing the row-count list auto-posts; the 7 people split into 5 check boxes on the
        // first page and 2 on the next.
        b.Post("__EVENTTARGET=Pager1$listRowNum", new() { ["Pager1$listRowNum"] = "5" });
        Assert.Equal(5, Regex.Matches(b.Html, "name=\"chk\"").Count);
        b.Post("Pager1$btnNextPage");
        Assert.Equal(2, Regex.Matches(b.Html, "name=\"chk\"").Count);
    }

    [Fact]
    public void ImportStaff()
    {
        var b = Browser.Login();
        string p1 = "i" + Site.Uid(), p2 = "i" + Site.Uid(), dup = "i" + Site.Uid(), dn = "导入部" + Site.Uid();
        // dup already exists, so its workbook row should fail while the other two import.
        Site.AddPerson(dup, 1);
        b.Get("aspx/sys/imp_person_grid.aspx");
        string file = Site.Xlsx("Sheet1", new[] { "per_id", "per_name", "sex", "dept", "duty", "work_time", "pwd" },
            new[] { p1, "甲", "男", dn, "职员", "2020-01-02", "1" }, new[] { dup, "重复", "男", dn, "", "", "" }, new[] { p2, "乙", "女", dn, "", "", "2" });
        b.Post("btn_imp", null, new() { ["fileup"] = file });
        // The duplicate is the second data row, so the failure is reported as row 2 (data rows
        // counted from 1), next to 2 rows uploaded.
        Assert.Equal("数据成功上传2条,有1条失败！分别在第,2行,请整理出失败的数据重新导入！", b.Alert());
        // dn was never created beforehand, so finding both people under it shows the import made
        // the department from the sheet's name.
        Assert.Equal(2, Site.Scalar("select count(*) from t_system_person p,t_system_department d where p.dept_id=d.id and d.dept_name=@d and p.per_id in (@a,@b)", ("@d", dn), ("@a", p1), ("@b", p2)));
        // Imported people are given role 3.
        Assert.Equal(2, Site.Scalar("select count(*) from t_system_role_user where role_id=3 and per_id in (@a,@b)", ("@a", p1), ("@b", p2)));
    }

    [Fact]
    public void Pick()
    {
        var b = Browser.Login();
        string boss = "b" + Site.Uid(), clerk = "k" + Site.Uid();
        int top = Site.NewDept("总部" + Site.Uid()), d = Site.NewDept("分部" + Site.Uid(), top);
        // The boss, role 2 with password "right", sits in sub-department d under top; the clerk
        // has role 3.
        Site.AddPerson(boss, d, 2, "right");
        Site.AddPerson(clerk, d, 3);
        b.Get("aspx/frm_dept_manager.aspx?flag=3");
        Assert.Contains("src=\"department.aspx?flag=3\"", b.Html);
        b.Get("aspx/department.aspx?flag=3");
        Assert.Contains("href=\"select_manager.aspx?deptid=" + d + "\" target=\"per\"", b.Html);
        // Asking for managers under top lists the boss from the sub-department and leaves out the
        // role-3 clerk.
        b.Get("aspx/select_manager.aspx?deptid=" + top);
        Assert.Contains("sel(&#39;" + boss + "&#39;", b.Html);
        Assert.DoesNotContain(clerk, b.Html);

        b.Get("aspx/select_mul_per.aspx");
        b.Post("btnSearch", new() { ["ddl_tj"] = "per_id", ["tb_value"] = boss });
        Assert.Contains("value=\"" + boss + "\" title=\"" + boss + "\"", b.Html);
        Assert.DoesNotContain(clerk, b.Html);

        b.Get("aspx/selectper_pwd.aspx?deptid=" + d);
        // The stored password stays on the server, which alone checks the one typed.
        Assert.DoesNotContain("right", b.Html + Encoding.UTF8.GetString(Convert.FromBase64String(b.Fields()["__VIEWSTATE"])));
        // The row's onclick holds the boss's id and the name the picker posts back in hd_name.
        var row = Regex.Match(b.Html, "onclk\\(&#39;gv&#39;,&#39;" + boss + "&#39;,&#39;(.*?)&#39;\\)");
        // hd_pwd stays "wrong" in both posts, so only the typed tb_pwd decides between refusal and
        // success.
        var pick = new Dictionary<string, string> { ["hd_id"] = boss, ["hd_name"] = row.Groups[1].Value, ["hd_pwd"] = "wrong", ["tb_pwd"] = "wrong" };
        b.Post("btnOK", pick);
        Assert.Equal("密码错误,请重输!", b.Alert());
        pick["tb_pwd"] = "right";
        b.Post("btnOK", pick);
        // The returned script hands back the picked id and name; the name equals the per_id
        // because AddPerson was given none.
        Assert.Contains("ret.ID='" + boss + "';ret.Name='" + boss + "'", b.Html);
    }

    [Fact]
    public void Refusals()
    {
        var b = Browser.Login();
        b.Get("aspx/sys/department.aspx");
        // With no tree node selected, delete and modify give the same refusal.
        b.Post("btnDelete");
        Assert.Equal("请选择一个部门!", b.Alert());
        b.Post("btnModify");
        Assert.Equal("请选择一个部门!", b.Alert());

        b.Get("aspx/sys/person_edit.aspx?id=&deptid=1&deptname=x");
        b.Post("btn_save", new() { ["tb_per_id"] = "", ["tb_per_name"] = "n" });
        Assert.Equal("员工编号不能为空!", b.Alert());
        b.Post("btn_save", new() { ["tb_per_id"] = "e" + Site.Uid(), ["tb_per_name"] = "" });
        Assert.Equal("员工姓名不能为空!", b.Alert());

        b.Get("aspx/sys/imp_person_grid.aspx");
        // The workbook is otherwise well formed; only the sheet name differs from Sheet1.
        b.Post("btn_imp", null, new() { ["fileup"] = Site.Xlsx("人员", new[] { "per_id" }, new[] { "x" + Site.Uid() }) });
        Assert.Equal("Excel工作表名称必须为‘sheet1’", b.Alert());
    }
}
