<%@ Page Language="C#" Inherits="selraria.aspx.jq.holiday_set_edit" %>
<html>
<head><title>假期设置</title></head>
<body>
<form id="form1" runat="server">
<asp:Label ID="lb" runat="server" Text="假期设置" /><br />
<asp:Label ID="Label" runat="server" Text="假期名称：" /><asp:TextBox ID="tb_holiday_name" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="tb_holiday_name" ErrorMessage="*" /><br />
<asp:Label ID="Label2" runat="server" Text="排序号：" /><asp:TextBox ID="tb_sortid" runat="server" /><br />
<asp:Label ID="Label3" runat="server" Text="限制次数：" /><asp:TextBox ID="tb_limit_num" runat="server" /><br />
<asp:Label ID="Label1" runat="server" Text="限制天数：" /><asp:TextBox ID="tb_limit_days" runat="server" /><br />
<asp:Label ID="Label4" runat="server" Text="审批流程：" /><asp:DropDownList ID="ddl_flow" runat="server" /><br />
<asp:Button ID="btnSave" runat="server" Text="保存" OnClick="btnSave_Click" />
<asp:Button ID="Button1" runat="server" Text="关闭" OnClientClick="window.top.close();return false;" />
</form>
<% foreach (System.Data.DataRow r in con.getdataset("select id,hd_name from t_holiday_set order by sort_id").Tables[0].Rows) { %>
<a href="holiday_set_edit.aspx?id=<%= r["id"] %>"><%: r["hd_name"] %></a><br />
<% } %>
</body>
</html>
