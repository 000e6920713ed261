<%@ Page Language="C#" Inherits="selraria.aspx.sys.password" %>
<%@ Register Assembly="Vincent.AutoAuthCode" Namespace="Vincent.AutoAuthCode" TagPrefix="cc1" %>
<html>
<head><title>找回密码</title></head>
<body>
<form id="form1" runat="server">
<asp:Label ID="Label1" runat="server" Text="用户名：" /><asp:TextBox ID="tb_perid" runat="server" />
<asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="tb_perid" ErrorMessage="请输入用户名" /><br />
<asp:Label ID="Label2" runat="server" Text="邮箱：" /><asp:TextBox ID="tb_email" runat="server" />
<asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="tb_email" ErrorMessage="请输入邮箱" />
<asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="tb_email" ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*(\.\w+)*" ErrorMessage="邮箱格式不正确" /><br />
<asp:Label ID="Label3" runat="server" Text="验证码：" /><cc1:AuthCode ID="AuthCode1" runat="server" /><br />
<asp:Button ID="btn_pwd" runat="server" Text="发送" OnClick="btn_pwd_Click" />
<asp:Button ID="btn_close" runat="server" Text="关闭" CausesValidation="false" OnClientClick="window.close();return false;" />
</form>
<script type="text/javascript"><%=msg%></script>
</body>
</html>
