/*
 * Tests role membership, role and per-user menu rights, menu renaming and lookup values. Each
 * change is checked through the menu a fresh login of the affected person receives. The helpers
 * add a role as a lookup row, add a person in it, and find a grid text box's input name by its
 * value. They also find a row's link in the list frame and build the post that sets one rights
 * grid row. Right-hand pages are reached the way the frames reach them: fetch the list, take the
 * row's link from its onclick, then load that page.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

[Collection("site")]
public class RightsTests
{
    // A new role without rights; its name is its code.
    static int Role(out string code)
    {
        // The code doubles as the role's name; every role made here gets sort_id 9.
        string c = code = "r" + Site.Uid();
        Site.Exec("insert into t_system_baseinfo(info_type,info_code,info_name,sort_id) values('角色类型',@c,@c,9)", ("@c", c));
        // The insert returns nothing, so the new id is read back by its unique code.
        return Convert.ToInt32(Site.Scalar("select id from t_system_baseinfo where info_code=@c", ("@c", c)));
    }

    // A new employee (password "p1") in the given role, or in a new role without rights (one can't log in without a role).
    static string Person(int role = 0)
    {
        string id = "r" + Site.Uid();
        // Role(out _) creates a separate role on every call, so people made with the default share
        // no rights with each other.
        Site.AddPerson(id, role: role > 0 ? role : Role(out _), pwd: "p1");
        return id;
    }

    // The name of the text box holding the value.
    static string Box(Browser b, string value) =>
        Regex.Match(Regex.Match(b.Html, "<input[^>]*value=\"" + value + "\"[^>]*>").Value, "name=\"([^\"]*)\"").Groups[1].Value;

    /// <summary>
    /// Logs in afresh on each call, so the menu reflects rights as stored at that moment.
    /// </summary>
    static string Menu(string perid) => Browser.Login(perid, "p1").Get("html/menu_data.aspx?method=getmenu");

    // The address a list row opens in the other frame (its onclick).
    static string RowLink(Browser b, string page, string key) =>
        Regex.Match(WebUtility.HtmlDecode(b.Html), "'(" + page + "\\?[^']*" + key + "[^']*)'").Groups[1].Value;

    // A rights grid row's boxes set and marked changed, as the page's chg() does.
    static Dictionary<string, string> Tick(Browser b, string menuName, bool modify, bool query)
    {
        // Takes the single <tr> whose cell text is the menu name; the tempered (?!</tr>) part
        // keeps the match from starting in an earlier row.
        string tr = Regex.Match(b.Html, "<tr[^>]*>(?:(?!</tr>).)*?>" + menuName + "<.*?</tr>", RegexOptions.Singleline).Value;
        // Grid control names carry prefixes; Name returns the full posted name of the input ending
        // in the given id.
        string Name(string id) => Regex.Match(tr, "name=\"([^\"]*" + id + ")\"").Groups[1].Value;
        // A box to clear is posted as "", overriding the "on" Fields gives a checked box.
        // hdnChanged marks the row and hdnDgChanged the grid, as chg() would.
        return new() { [Name("hdnChanged")] = "1", [Name("chkIsModify")] = modify ? "on" : "", [Name("chkIsQuery")] = query ? "on" : "", ["hdnDgChanged"] = "1" };
    }

    [Fact]
    public void RoleMembersGrowAndShrinkTheirMenu()
    {
        // p gets a new role without rights; q is in role 2 from the start.
        string p = Person(), q = Person(2);
        Assert.DoesNotContain("请假申请", Menu(p));
        var b = Browser.Login();
        Assert.Contains("system_role.aspx", b.Get("aspx/sys/frm_role_user.aspx?menuId=13"));
        b.Get("aspx/sys/system_role.aspx");
        // The trailing & keeps roleid=2 from matching roleid=20 or any longer id.
        b.Get("aspx/sys/" + RowLink(b, "roleusers.aspx", "roleid=2&"));
        Assert.Contains("部门经理", b.Html);
        // Searching by per_id for p lists p and no longer lists admin.
        b.Post("btnQuery", new() { ["dropListChoosing"] = "p.per_id", ["txtChoosing"] = p });
        Assert.Contains(">" + p + "<", b.Html);
        Assert.DoesNotContain(">admin<", b.Html);
        // tbhSelectID names the people to add by per_id.
        b.Post("btnAdd", new() { ["tbhSelectID"] = p });
        Assert.Equal("操作成功!", b.Alert());
        // The members' list keeps its own (empty) search.
        Assert.Contains(">" + q + "<", b.Html);
        b.Post("btnSearch", new() { ["dropListChosen"] = "p.per_name", ["txtChosen"] = p });
        Assert.Contains(">" + p + "<", b.Html);
        // Joining role 2 adds the leave application entry to p's menu; removal below takes it away
        // again.
        Assert.Contains("请假申请", Menu(p));
        // Members are removed through hdnRecentKey, again by per_id.
        b.Post("btnDelete", new() { ["hdnRecentKey"] = p });
        Assert.Equal("删除成功!", b.Alert());
        Assert.DoesNotContain("请假申请", Menu(p));
    }

    [Fact]
    public void RoleRightsGiveAndTakeQueryAndModify()
    {
        int role = Role(out string code);
        string p = Person(role);
        var b = Browser.Login();
        Assert.Contains("rightFrame", b.Get("aspx/sys/frm_role_menu.aspx?menuId=14"));
        b.Get("aspx/sys/system_role.aspx?FromPage=frm_role_menu.aspx");
        // The & after the role id makes the link match this role's whole id.
        b.Get("aspx/sys/" + RowLink(b, "menu.aspx", "roleid=" + role + "&"));
        Assert.Contains(code, b.Html);
        // Choosing entry 3 in ddlApp auto-posts and reloads the grid, which Tick then reads from
        // the returned page.
        b.Post("__EVENTTARGET=ddlApp", new() { ["ddlApp"] = "3" });
        // With modify and query both ticked, the entry appears in the menu and its page's save
        // button is enabled.
        b.Post("btnSave", Tick(b, "节假日", true, true));
        Assert.Equal("保存成功!", b.Alert());
        Assert.Contains("节假日", Menu(p));
        var e = Browser.Login(p, "p1");
        // e keeps its session, and each later Get of the page reflects the rights saved since,
        // without logging in again.
        Assert.DoesNotMatch("name=\"btnSave\"[^>]*disabled", e.Get("aspx/kq/feast_edit.aspx?menuId=32"));
        // Query alone keeps the page reachable but disables its save; clearing both removes the
        // entry from the menu.
        b.Post("btnSave", Tick(b, "节假日", false, true));
        Assert.Matches("name=\"btnSave\"[^>]*disabled", e.Get("aspx/kq/feast_edit.aspx?menuId=32"));
        b.Post("btnSave", Tick(b, "节假日", false, false));
        Assert.DoesNotContain("节假日", Menu(p));
    }

    [Fact]
    public void UserRightsShowAnEntryToThatUserAlone()
    {
        string p = Person(), other = Person();
        var b = Browser.Login();
        Assert.Contains("userlist.aspx", b.Get("aspx/sys/frm_user_right.aspx?menuId=15"));
        b.Get("aspx/sys/userlist.aspx");
        b.Post("btnSearch", new() { ["ddl_tj"] = "p.per_id", ["tb_value"] = p });
        // The list is searched down to p first, so the USERID link found belongs to p.
        b.Get("aspx/sys/" + RowLink(b, "userright.aspx", "USERID=" + p));
        b.Post("__EVENTTARGET=ddlApp", new() { ["ddlApp"] = "1" });
        b.Post("btnSave", Tick(b, "人员导入", true, true));
        Assert.Equal("保存成功!", b.Alert());
        Assert.Contains("人员导入", Menu(p));
        // other was made the same way as p, so its missing entry shows the right was saved for p
        // alone.
        Assert.DoesNotContain("人员导入", Menu(other));
    }

    [Fact]
    public void RenamedMenuEntryShowsInTheMenu()
    {
        string name = "r" + Site.Uid();
        // The entry is inserted under parent 1 and granted to role 1 directly, and the asserts
        // below expect it in the admin's menu.
        Site.Exec("insert into t_system_menu(menu_name,url,parent_id,sort_id) values(@n,'../aspx/changepassword.aspx',1,99)", ("@n", name));
        int id = Convert.ToInt32(Site.Scalar("select id from t_system_menu where menu_name=@n", ("@n", name)));
        Site.Exec("insert into t_system_role_right(role_id,menu_id,if_modify,if_query) values(1,@m,1,1)", ("@m", id));
        var b = Browser.Login();
        Assert.Contains("system_menu.aspx", b.Get("aspx/sys/frm_system_menu.aspx?menuId=16"));
        Assert.Contains("system_menu_edit.aspx?id=" + id + "\"", b.Get("aspx/sys/system_menu.aspx"));
        b.Get("aspx/sys/system_menu_edit.aspx?id=" + id);
        Assert.Equal(name, b.Fields()["txt_menu_name"]);
        b.Post("btnsave", new() { ["txt_menu_name"] = name + "新" });
        // After saving, the edit page reloads the menu list frame by script.
        Assert.Contains("parent.frames.system_menu.location='system_menu.aspx'", b.Html);
        Assert.Contains(name + "新", b.Get("html/menu_data.aspx?method=getmenu"));
    }

    [Fact]
    public void LookupValueAddedEditedInTheGridAndDeleted()
    {
        string code = "r" + Site.Uid();
        var b = Browser.Login();
        Assert.Contains("baseinfo.aspx", b.Get("aspx/sys/frm_baseinfo.aspx?menuId=17"));
        Assert.Contains("fieldinfo.aspx?typeId=" + Uri.EscapeDataString("婚姻状况"), b.Get("aspx/sys/baseinfo.aspx"));
        b.Get("aspx/sys/fieldinfo.aspx?typeId=婚姻状况");
        b.Post("Pager1$btn_add");
        // Adding opens a modal wrapper page, whose address sits in an OpenModal call; the wrapper
        // frames the edit page.
        string url = Regex.Match(b.Html, "OpenModal\\('\\.\\./(ShowModal\\.aspx[^']*)'\\)").Groups[1].Value;
        Assert.Contains("src=\"sys/fieldinfo_modify.aspx?id=&typeid=婚姻状况\"", b.Get("aspx/" + url));
        b.Get("aspx/sys/fieldinfo_modify.aspx?id=&typeid=婚姻状况");
        b.Post("btnsave", new() { ["tb_sort_id"] = "3", ["tb_info_code"] = code, ["tb_info_name"] = "离异" });
        Assert.Equal("保存成功!", b.Alert());
        string id = Site.Id("select id from t_system_baseinfo where info_type='婚姻状况' and info_code=@c", ("@c", code));
        b.Get("aspx/sys/fieldinfo.aspx?typeId=婚姻状况");
        // A double-click edit returns to this type's list.
        Assert.Contains($"Ondbclk('sys/fieldinfo_modify.aspx','{id}','450px','250px','fieldinfo.aspx?typeId=婚姻状况')", WebUtility.HtmlDecode(b.Html));
        // Box finds each grid input by the value it shows. The description box's name comes from
        // the name box's, with info_name swapped for info_desc, since both sit in one row.
        b.Post("btn_modify", new() { [Box(b, "离异")] = "丧偶", [Box(b, "未婚").Replace("info_name", "info_desc")] = "单身" });
        Assert.Equal("全部更新成功!", b.Alert());
        Assert.Equal("丧偶", Site.Scalar("select info_name from t_system_baseinfo where id=" + id));
        // Row 9, the first one the grid leaves open, is saved from the grid and from its edit page.
        Assert.Equal("单身", Site.Scalar("select info_desc from t_system_baseinfo where id=9"));
        // hd holds the id of the row to delete.
        b.Post("Pager1$btn_del", new() { ["hd"] = id });
        Assert.Equal("删除成功!", b.Alert());
        Assert.Contains("parent.frames.base.location='baseinfo.aspx'", b.Html);
        // The deleted row no longer exists, so ExecuteScalar returns null.
        Assert.Null(Site.Scalar("select id from t_system_baseinfo where id=" + id));
        b.Get("aspx/sys/fieldinfo_modify.aspx?id=9");
        b.Post("btnsave", new() { ["tb_info_desc"] = "未婚配" });
        Assert.Equal("未婚配", Site.Scalar("select info_desc from t_system_baseinfo where id=9"));
    }

    [Fact]
    public void Refusals()
    {
        var b = Browser.Login();
        // No role chosen yet: both right-hand pages ask for one.
        Assert.Contains("请从左边列表选择角色", b.Get("aspx/sys/roleusers.aspx"));
        Assert.Contains("请从左边列表选择角色", b.Get("aspx/sys/menu.aspx"));
        Assert.Contains("请从左边列表选择人员", b.Get("aspx/sys/userright.aspx"));
        // The role's name shows as text. Nobody ticked, or no search text.
        b.Get("aspx/sys/roleusers.aspx?roleid=2&rolename=<b>x</b>");
        Assert.Contains("&lt;b&gt;x", b.Html);
        // With nobody ticked, add and delete refuse alike.
        b.Post("btnAdd");
        Assert.Equal("请选择人员!", b.Alert());
        b.Post("btnDelete");
        Assert.Equal("请选择人员!", b.Alert());
        b.Post("btnSearch", new() { ["txtChosen"] = "" });
        Assert.Equal("请输入条件!", b.Alert());
        // The system rows (low ids) are shown disabled and are neither saved nor deleted.
        b.Get("aspx/sys/fieldinfo.aspx?typeId=角色类型");
        Assert.Matches("value=\"系统管理员\"[^>]*disabled", b.Html);
        // The grid rename, grid delete and edit-page save are all checked at once by the unchanged
        // name of row 1.
        b.Post("btn_modify", new() { [Box(b, "系统管理员")] = "改名" });
        b.Post("Pager1$btn_del", new() { ["hd"] = "1" });
        b.Get("aspx/sys/fieldinfo_modify.aspx?id=1");
        b.Post("btnsave", new() { ["tb_info_name"] = "改名" });
        Assert.Equal("系统管理员", Site.Scalar("select info_name from t_system_baseinfo where id=1"));
        b.Get("aspx/sys/fieldinfo.aspx?typeId=角色类型");
        // Modify with no row selected is refused.
        b.Post("Pager1$btn_modify");
        Assert.Equal("请选择一条记录!", b.Alert());
    }
}
