<%@ Page Language="C#" Inherits="selraria.aspx.jq.flow_edit" %>
<html>
<head><title>流程步骤</title></head>
<body>
<form id="form1" runat="server">
<asp:Label ID="lb" runat="server" Text="流程步骤" /><br />
<asp:Label ID="Label3" runat="server" Text="审批流程：" /><asp:DropDownList ID="ddl_flow" runat="server" /><br />
<asp:Label ID="Label1" runat="server" Text="审批状态：" /><asp:DropDownList ID="ddl_cur_state" runat="server" /><br />
<asp:Label ID="Label6" runat="server" Text="当前角色：" /><asp:DropDownList ID="ddl_cur_role" runat="server" /><br />
<asp:Label ID="Label4" runat="server" Text="下一步：" /><asp:TextBox ID="tb_next_id" runat="server" /><br />
<asp:Label ID="Label5" runat="server" Text="条件：" /><asp:TextBox ID="tb_condition" runat="server" /><br />
<asp:Label ID="Label2" runat="server" Text="排序号：" /><asp:TextBox ID="tb_sortid" runat="server" /><br />
<asp:Button ID="btnSave" runat="server" Text="保存" OnClick="btnSave_Click" />
<asp:Button ID="Button1" runat="server" Text="关闭" OnClientClick="window.top.close();return false;" />
</form>
</body>
</html>
