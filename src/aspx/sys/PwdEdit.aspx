<%@ Page Language="C#" Inherits="selraria.aspx.sys.PwdEdit" %>
<html>
<head><title>修改密码</title></head>
<body>
<form id="Form1" runat="server">
<asp:Image ID="Image1" runat="server" Visible="false" />
<asp:Label ID="Label1" runat="server" Text="旧密码：" /><asp:TextBox ID="txtOldPwd" runat="server" TextMode="Password" /><br />
<asp:Label ID="Label2" runat="server" Text="新密码：" /><asp:TextBox ID="txtNew" runat="server" TextMode="Password" /><br />
<asp:Label ID="Label3" runat="server" Text="重复新密码：" /><asp:TextBox ID="txtReNew" runat="server" TextMode="Password" /><br />
<asp:Button ID="btnOK" runat="server" Text="确定" OnClick="btnOK_Click" />
<asp:Button ID="btnCancel" runat="server" Text="取消" OnClick="btnCancel_Click" />
</form>
<script type="text/javascript"><%=msg%></script>
</body>
</html>
