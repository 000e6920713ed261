<%@ Page Language="C#" Inherits="selraria.aspx.sys.userlist" %>
<%@ Register Src="~/modules/Pager.ascx" TagName="Pager" TagPrefix="uc1" %>
<html>
<head><title>用户</title></head>
<body>
<form id="Form1" runat="server">
<asp:DropDownList ID="ddl_tj" runat="server"><asp:ListItem Value="p.per_name">姓名</asp:ListItem><asp:ListItem Value="p.per_id">工号</asp:ListItem><asp:ListItem Value="d.dept_name">部门</asp:ListItem></asp:DropDownList>
<asp:TextBox ID="tb_value" runat="server" /><asp:Button ID="btnSearch" runat="server" Text="查询" OnClick="btnSearch_Click1" />
<input type="hidden" id="hdnItemIndex" runat="server" />
<div id="Div1" runat="server">
<asp:GridView ID="gdv" runat="server" AutoGenerateColumns="false" AllowPaging="true" PagerSettings-Visible="false" AllowSorting="true" OnSorting="gdv_Sorting" OnRowDataBound="gdv_RowDataBound">
<Columns>
<asp:BoundField DataField="per_id" HeaderText="工号" SortExpression="per_id" />
<asp:BoundField DataField="per_name" HeaderText="姓名" SortExpression="per_name" />
<asp:BoundField DataField="dept_name" HeaderText="部门" SortExpression="dept_name" />
</Columns>
</asp:GridView>
</div>
<uc1:Pager ID="Pager1" runat="server" />
</form>
</body>
</html>
