<%@ Page Language="C#" Inherits="selraria.aspx.kq.feast_edit" %>
<html>
<head><title>节假日设置</title></head>
<body>
<form id="form1" runat="server">
<input type="hidden" id="hd_id" runat="server" />
<asp:Label ID="Label2" runat="server" Text="节日名称：" /><asp:TextBox ID="tb_feast_name" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="tb_feast_name" ErrorMessage="节日名称不能为空" /><br />
<asp:Label ID="Label4" runat="server" Text="开始日期：" /><input type="text" id="txtsdate" runat="server" /><br />
<asp:Label ID="Label1" runat="server" Text="结束日期：" /><input type="text" id="txtedate" runat="server" /><br />
<asp:Label ID="Label3" runat="server" Text="备注：" /><asp:TextBox ID="tb_memo" runat="server" /><br />
<asp:Button ID="btnSave" runat="server" Text="保存" OnClick="btnSave_Click" />
<asp:Button ID="btn_continue" runat="server" Text="继续" CausesValidation="false" OnClick="btn_continue_Click" />
<asp:Button ID="Button1" runat="server" Text="关闭" CausesValidation="false" OnClientClick="window.close();return false;" />
</form>
</body>
</html>
