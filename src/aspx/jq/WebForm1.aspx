<%@ Page Language="C#" Inherits="selraria.aspx.jq.WebForm1" %>
<html>
<head><title>工时计算</title></head>
<body>
<form id="form1" runat="server">
<asp:Label ID="Label1" runat="server" Text="开始时间：" /><asp:TextBox ID="tb1" runat="server" /><br />
<asp:Label ID="Label2" runat="server" Text="结束时间：" /><asp:TextBox ID="tb2" runat="server" /><br />
<asp:Button ID="Button1" runat="server" Text="计算" OnClick="Button1_Click" /><asp:Button ID="Button2" runat="server" Text="Button" /><br />
<asp:TextBox ID="tb3" runat="server" /><asp:TextBox ID="tb4" runat="server" /><asp:TextBox ID="tb5" runat="server" /><br />
<asp:Label ID="Label3" runat="server" Text="部门：" /><asp:TextBox ID="tb_dept" runat="server" />
<asp:Label ID="Label4" runat="server" Text="员工：" /><asp:TextBox ID="tb_per" runat="server" /><asp:Button ID="btn_sel_per" runat="server" Text="..." />
<asp:LinkButton ID="LinkButton1" runat="server" />
</form>
</body>
</html>
