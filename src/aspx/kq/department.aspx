<%@ Page Language="C#" Inherits="selraria.aspx.sys.department" %>
<%@ Register Assembly="Microsoft.Web.UI.WebControls" Namespace="Microsoft.Web.UI.WebControls" TagPrefix="iewc" %>
<html>
<head><title>部门</title></head>
<body>
<form id="Form1" runat="server">
<asp:Button ID="btnAdd" runat="server" Visible="false" />
<asp:Button ID="btnModify" runat="server" Visible="false" />
<asp:Button ID="btnDelete" runat="server" Visible="false" />
<div id="Div1" runat="server"><iewc:TreeView ID="tvDept" runat="server" Target="person" /></div>
</form>
</body>
</html>
