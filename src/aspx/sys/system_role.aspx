<%@ Page Language="C#" Inherits="selraria.aspx.sys.role" %>
<html>
<head><title>角色</title></head>
<body>
<form id="Form1" runat="server">
<input type="hidden" id="hdnItemIndex" runat="server" /><input type="hidden" id="hdnEditMode" runat="server" />
<asp:DataGrid ID="dgrdRole" runat="server" AutoGenerateColumns="false">
<Columns>
<asp:TemplateColumn HeaderText="角色"><ItemTemplate><%# DataBinder.Eval(Container.DataItem, "info_name") %><input type="hidden" id="hdnNo" runat="server" /></ItemTemplate></asp:TemplateColumn>
<asp:BoundColumn DataField="info_code" HeaderText="代码" />
</Columns>
</asp:DataGrid>
<asp:GridView ID="gdv" runat="server" OnSorting="dgv_Sorting" />
</form>
</body>
</html>
