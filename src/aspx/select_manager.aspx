<%@ Page Language="C#" Inherits="selraria.aspx.select_manager" %>
<html>
<head><title>选择审批人</title><script type="text/javascript" src="../js/common.js"></script></head>
<body>
<form id="form1" runat="server">
<asp:Label ID="lblDepartmentNumber" runat="server" Text="人数：" /><asp:Label ID="lblNumber" runat="server" />
<asp:Button ID="Button1" runat="server" Text="确定" OnClientClick="selected();return false;" />
<asp:Button ID="btnCancel" runat="server" Text="取消" OnClientClick="window.top.close();return false;" />
<asp:GridView ID="gv" runat="server" AutoGenerateColumns="false" AllowSorting="true" OnSorting="gv_Sorting" OnRowDataBound="gv_RowDataBound">
<Columns>
<asp:BoundField DataField="per_id" HeaderText="编号" SortExpression="per_id" />
<asp:BoundField DataField="per_name" HeaderText="姓名" SortExpression="per_name" />
<asp:BoundField DataField="sex" HeaderText="性别" SortExpression="sex" />
<asp:BoundField DataField="dept_name" HeaderText="部门" SortExpression="dept_name" />
</Columns>
</asp:GridView>
<input type="hidden" id="hd" runat="server" /><input type="hidden" id="tbhSelectName" runat="server" /><input type="hidden" id="tbhSelectID" runat="server" />
</form>
<script type="text/javascript">
function sel(id, name) { document.getElementById('tbhSelectID').value = id; document.getElementById('tbhSelectName').value = name; }
function selected() {
    var ret = new Object(); ret.ID = document.getElementById('tbhSelectID').value; ret.Name = document.getElementById('tbhSelectName').value;
    window.returnValue = ret; window.top.close();
}
</script>
</body>
</html>
