<%@ Page Language="C#" Inherits="selraria._default" %>
<%@ Register Assembly="Vincent.AutoAuthCode" Namespace="Vincent.AutoAuthCode" TagPrefix="cc1" %>
<html>
<head><title>假期管理系统</title></head>
<body>
<form id="Form1" runat="server">
<asp:Label ID="Label3" runat="server" Text="假期管理系统" /><asp:Image ID="Image2" runat="server" Visible="false" /><br />
<asp:Label ID="Label1" runat="server" Text="用户名：" /><input id="tb_user" type="text" runat="server" /><br />
<asp:Label ID="Label2" runat="server" Text="密　码：" /><input id="tb_password" type="password" runat="server" /><br />
<asp:Label ID="Label4" runat="server" Text="验证码：" /><cc1:AuthCode ID="AuthCode1" runat="server" /><br />
<asp:Button ID="btn_ok" runat="server" Text="登录" OnClick="Submit1_ServerClick" />
<asp:Button ID="btn_cancel" runat="server" Text="取消" OnClick="btn_cancel_Click" />
<asp:HyperLink ID="link_pwd" runat="server" NavigateUrl="aspx/sys/password.aspx" Text="忘记密码" /><br />
<asp:Label ID="lb_sm" runat="server" /><br />
<asp:Image ID="Image3" runat="server" Visible="false" /><asp:Label ID="Label7" runat="server" Text="版权所有：" /><asp:Label ID="lb_copy" runat="server" />
</form>
<script type="text/javascript"><%=msg%></script>
</body>
</html>
