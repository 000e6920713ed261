<%@ Page Language="C#" Inherits="selraria.aspx.sys.userright" %>
<%@ Register Src="~/modules/Pager.ascx" TagName="Pager" TagPrefix="uc1" %>
<html>
<head><title>用户权限</title>
<script type="text/javascript">
// 勾选框改动: 标记该行与整个表
function chg(o) {
    while (o.tagName != 'TR') o = o.parentNode;
    o.querySelector('input[type=hidden]').value = '1';
    document.getElementById('hdnDgChanged').value = '1';
}
</script></head>
<body>
<form id="Form1" runat="server">
<asp:Label ID="lblUserName" runat="server" /><br />
<asp:DataGrid ID="dgGroup" runat="server" AutoGenerateColumns="false">
<Columns><asp:BoundColumn DataField="info_name" HeaderText="所属角色" /></Columns>
</asp:DataGrid>
<asp:Label ID="lblMenu" runat="server" Text="模块：" /><asp:DropDownList ID="ddlApp" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlApp_SelectedIndexChanged" />
<asp:Button ID="btnSave" runat="server" Text="保存" OnClick="btnSave_Click" />
<input type="hidden" id="hdnDgChanged" runat="server" />
<asp:DataGrid ID="dgrdRight" runat="server" AutoGenerateColumns="false" AllowPaging="true" PagerStyle-Visible="false">
<Columns>
<asp:BoundColumn DataField="menu_name" HeaderText="菜单" />
<asp:TemplateColumn><ItemTemplate><input type="hidden" id="hdnChanged" runat="server" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn HeaderText="修改"><ItemTemplate><asp:CheckBox ID="chkIsModify" runat="server" Checked='<%# if_check(DataBinder.Eval(Container.DataItem, "if_modify")) %>' onclick="chg(this)" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn HeaderText="查询"><ItemTemplate><asp:CheckBox ID="chkIsQuery" runat="server" Checked='<%# if_check(DataBinder.Eval(Container.DataItem, "if_query")) %>' onclick="chg(this)" /></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
<uc1:Pager ID="Pager1" runat="server" />
</form>
</body>
</html>
