<%@ Page Language="C#" Inherits="selraria.aspx.ExpExcel" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Label ID="lblTit" runat="server" /> <asp:Label ID="lb_title" runat="server" />
<asp:DataGrid ID="dg" runat="server" Visible="false" />
</form>
</body>
</html>
