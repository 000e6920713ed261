<%@ Page Language="C#" Inherits="selraria.aspx.sys.system_menu_edit" %>
<html>
<head><title>菜单编辑</title></head>
<body>
<form id="Form1" runat="server">
<asp:Label ID="Label1" runat="server" Text="菜单编辑" /><br />
<asp:Label ID="Label3" runat="server" Text="上级菜单：" /><asp:DropDownList ID="ddl_parent" runat="server" /><br />
<asp:Label ID="lbl_child" runat="server" Text="菜单名称：" /><asp:TextBox ID="txt_menu_name" runat="server" /><br />
<asp:Label ID="lbl_address" runat="server" Text="地址：" /><asp:TextBox ID="txt_url" runat="server" /><br />
<asp:Label ID="lbl_sort" runat="server" Text="排序：" /><asp:TextBox ID="txt_sort_id" runat="server" /><br />
<asp:Button ID="btnsave" runat="server" Text="保存" OnClick="btnsave_Click" />
</form>
<script type="text/javascript"><%=msg%></script>
</body>
</html>
