<%@ Page Language="C#" Inherits="selraria.aspx.selectper_pwd" %>
<html>
<head><title>选择人员</title><script type="text/javascript" src="../js/common.js"></script></head>
<body>
<form id="form1" runat="server">
<asp:Label ID="lblDepartmentNumber" runat="server" Text="人数：" /><asp:Label ID="lblNumber" runat="server" />
<asp:Panel ID="Panel2" runat="server">
<asp:GridView ID="gv" runat="server" AutoGenerateColumns="false" AllowSorting="true" OnSorting="gv_Sorting" OnRowDataBound="gv_RowDataBound">
<Columns>
<asp:BoundField DataField="per_id" HeaderText="编号" SortExpression="per_id" />
<asp:BoundField DataField="per_name" HeaderText="姓名" SortExpression="per_name" />
<asp:BoundField DataField="id" />
<asp:BoundField DataField="dept_name" HeaderText="部门" SortExpression="dept_name" />
</Columns>
</asp:GridView>
</asp:Panel>
<input type="hidden" id="hd_id" runat="server" /><input type="hidden" id="hd_name" runat="server" /><input type="hidden" id="hd_pwd" runat="server" />
<asp:Label ID="lb_pwd" runat="server" Text="密码：" /><asp:TextBox ID="tb_pwd" runat="server" TextMode="Password" />
<asp:Button ID="btnOK" runat="server" Text="确定" OnClick="btnOK_Click" />
<asp:Button ID="btnCancel" runat="server" Text="取消" OnClientClick="window.top.close();return false;" />
</form>
<script type="text/javascript">
function onclk(grid, id, name) {
    OnRowClick(grid, 'hd_id', id);
    document.getElementById('hd_name').value = name;
}
<%=msg%></script>
</body>
</html>
