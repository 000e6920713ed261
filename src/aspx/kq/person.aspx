<%@ Page Language="C#" Inherits="selraria.aspx.kq.person" %>
<%@ Register Src="~/modules/Pager.ascx" TagName="Pager" TagPrefix="uc1" %>
<html>
<head><title>部门人员</title>
<script type="text/javascript">
// 单击行时先调用; 本页没有别的选择要记
function selected() { }
</script>
</head>
<body>
<form id="Form1" runat="server">
<input type="hidden" id="hdSetValue" runat="server" /><input type="hidden" id="hd_deptid" runat="server" /><input type="hidden" id="hd_deptname" runat="server" /><input type="hidden" id="tbhSelectID" runat="server" />
<asp:Label ID="lblShowMsg" runat="server" /><br />
<asp:Label ID="Label1" runat="server" Text="查询条件：" /><asp:DropDownList ID="ddl_tj" runat="server">
<asp:ListItem Value="per_id">工号</asp:ListItem><asp:ListItem Value="per_name">姓名</asp:ListItem><asp:ListItem Value="dept_name">部门</asp:ListItem><asp:ListItem Value="duty">职务</asp:ListItem>
</asp:DropDownList><asp:TextBox ID="tb_value" runat="server" />
<asp:Button ID="btnSearch" runat="server" Text="查询" OnClick="btnSearch_Click" />
<asp:Button ID="btn_export" runat="server" Text="导出" OnClick="btn_export_Click" />
<asp:GridView ID="gdv" runat="server" AutoGenerateColumns="false" AllowPaging="true" AllowSorting="true" PagerSettings-Visible="false" OnSorting="gdv_Sorting" OnRowDataBound="gdv_RowDataBound">
<Columns>
<asp:BoundField DataField="per_id" HeaderText="工号" SortExpression="per_id" />
<asp:BoundField DataField="per_name" HeaderText="姓名" SortExpression="per_name" />
<asp:BoundField DataField="sex" HeaderText="性别" SortExpression="sex" />
<asp:BoundField DataField="dept_name" HeaderText="部门" SortExpression="dept_name" />
<asp:BoundField DataField="duty" HeaderText="职务" SortExpression="duty" />
<asp:BoundField DataField="work_time" HeaderText="参加工作时间" SortExpression="work_time" />
<asp:BoundField DataField="duty_type" HeaderText="职务类别" SortExpression="duty_type" />
</Columns>
</asp:GridView>
<uc1:Pager ID="Pager1" runat="server" />
</form>
<script type="text/javascript"><%=msg%></script>
</body>
</html>
