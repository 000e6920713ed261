<%@ Page Language="C#" Inherits="selraria.aspx.changepassword" %>
<html>
<head><title>修改密码</title><script type="text/javascript" src="../js/common.js"></script></head>
<body>
<form id="Form1" runat="server">
<asp:Image ID="Image1" runat="server" Visible="false" />
<asp:Label ID="Label1" runat="server" Text="旧密码：" /><asp:TextBox ID="TextBox1" runat="server" TextMode="Password" /><br />
<asp:Label ID="Label2" runat="server" Text="新密码：" /><asp:TextBox ID="TextBox2" runat="server" TextMode="Password" /><br />
<asp:Label ID="Label3" runat="server" Text="重复新密码：" /><asp:TextBox ID="TextBox3" runat="server" TextMode="Password" /><br />
<asp:Button ID="Button1" runat="server" Text="确定" OnClick="Button1_Click" />
<asp:Button ID="Button2" runat="server" Text="取消" OnClick="Button2_Click" />
</form>
<script type="text/javascript"><%=msg%></script>
</body>
</html>
