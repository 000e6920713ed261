<%@ Page Language="C#" Inherits="selraria.aspx.sys.roleusers" %>
<%@ Register Src="~/modules/Pager.ascx" TagName="Pager" TagPrefix="uc1" %>
<html>
<head><title>角色成员</title>
<script type="text/javascript">
// 勾选人员: 把工号记入隐藏域 h (逗号分隔)
function sel(c, h) {
    var v = document.getElementById(h), a = v.value ? v.value.split(',') : [], i = a.indexOf(c.value);
    if (c.checked && i < 0) a.push(c.value);
    if (!c.checked && i >= 0) a.splice(i, 1);
    v.value = a.join(',');
}
</script></head>
<body>
<form id="Form1" runat="server">
<asp:Label ID="Label1" runat="server" Text="角色：" /><asp:Label ID="lblGroupName" runat="server" /><br />
<input type="hidden" id="hdnRecentKey" runat="server" />
<asp:DropDownList ID="dropListChosen" runat="server"><asp:ListItem Value="p.per_name">姓名</asp:ListItem><asp:ListItem Value="p.per_id">工号</asp:ListItem><asp:ListItem Value="d.dept_name">部门</asp:ListItem></asp:DropDownList>
<asp:TextBox ID="txtChosen" runat="server" /><asp:Button ID="btnSearch" runat="server" Text="查询" OnClick="btnSearch_Click" />
<asp:Button ID="btnDelete" runat="server" Text="删除" OnClick="btnDelete_Click" />
<asp:GridView ID="gv_groupuser" runat="server" AutoGenerateColumns="false" AllowPaging="true" PagerSettings-Visible="false" AllowSorting="true" OnSorting="gv_groupuser_Sorting">
<Columns>
<asp:TemplateField><ItemTemplate><input type="checkbox" value="<%# DataBinder.Eval(Container.DataItem, "per_id") %>" onclick="sel(this,'hdnRecentKey')" /></ItemTemplate></asp:TemplateField>
<asp:BoundField DataField="per_id" HeaderText="工号" SortExpression="per_id" />
<asp:BoundField DataField="per_name" HeaderText="姓名" SortExpression="per_name" />
<asp:BoundField DataField="dept_name" HeaderText="部门" SortExpression="dept_name" />
<asp:BoundField DataField="duty" HeaderText="职务" SortExpression="duty" />
</Columns>
</asp:GridView>
<uc1:Pager ID="Pager1" runat="server" /><br />
<input type="hidden" id="tbhSelectID" runat="server" /><input type="hidden" id="hdnOtherKey" runat="server" />
<asp:DropDownList ID="dropListChoosing" runat="server"><asp:ListItem Value="p.per_name">姓名</asp:ListItem><asp:ListItem Value="p.per_id">工号</asp:ListItem><asp:ListItem Value="d.dept_name">部门</asp:ListItem></asp:DropDownList>
<asp:TextBox ID="txtChoosing" runat="server" /><asp:Button ID="btnQuery" runat="server" Text="查询" OnClick="btnQuery_Click" />
<asp:Button ID="btnAdd" runat="server" Text="添加" OnClick="btnAdd_Click" />
<asp:GridView ID="gv_otheruser" runat="server" AutoGenerateColumns="false" AllowPaging="true" PagerSettings-Visible="false" AllowSorting="true" OnSorting="gv_otheruser_Sorting">
<Columns>
<asp:TemplateField><ItemTemplate><input type="checkbox" value="<%# DataBinder.Eval(Container.DataItem, "per_id") %>" onclick="sel(this,'tbhSelectID')" /></ItemTemplate></asp:TemplateField>
<asp:BoundField DataField="per_id" HeaderText="工号" SortExpression="per_id" />
<asp:BoundField DataField="per_name" HeaderText="姓名" SortExpression="per_name" />
<asp:BoundField DataField="dept_name" HeaderText="部门" SortExpression="dept_name" />
<asp:BoundField DataField="duty" HeaderText="职务" SortExpression="duty" />
</Columns>
</asp:GridView>
<uc1:Pager ID="Pager2" runat="server" />
</form>
</body>
</html>
