<%@ Page Language="C#" Inherits="selraria.aspx.tj.leave_month" %>
<%@ Register Src="~/modules/Pager.ascx" TagName="Pager" TagPrefix="uc1" %>
<html>
<head><title>月请假统计</title></head>
<body>
<form id="form1" runat="server">
<input type="hidden" id="hd" runat="server" /><input type="hidden" id="hd_dept_id" runat="server" />
<asp:Label ID="Label1" runat="server" Text="年月：" /><input type="text" id="txtsdate" runat="server" />
<asp:DropDownList ID="ddl_hd" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddl_hd_SelectedIndexChanged" />
<asp:DropDownList ID="ddl_tj" runat="server">
<asp:ListItem Value="per_id">工号</asp:ListItem>
</asp:DropDownList><asp:TextBox ID="tb_value" runat="server" />
<asp:Button ID="btnSearch" runat="server" Text="查询" OnClick="btnSearch_Click" />
<asp:Button ID="btn_exp_all" runat="server" Text="导出" OnClick="btn_exp_all_Click" />
<table id="table_info" runat="server"><tr><td><asp:Label ID="lb_sysinfo" runat="server" />
<asp:Label ID="lb_dept" runat="server" Text="部门：" /><asp:TextBox ID="tb_dept" runat="server" />
<asp:Button ID="btn_dept" runat="server" Text="..." OnClientClick="ShowModal('department.aspx',400,500,function(r){if(r){document.getElementById('tb_dept').value=r.Name;document.getElementById('hd_dept_id').value=r.ID;}});return false;" />
<asp:Button ID="btn_tj" runat="server" Text="统计" OnClick="btn_sum_Click" /></td></tr></table>
<asp:GridView ID="gdv" runat="server" AutoGenerateColumns="false" AllowPaging="true" AllowSorting="true" PagerSettings-Visible="false" OnSorting="gdv_Sorting" OnRowDataBound="gdv_RowDataBound">
<Columns>
<asp:BoundField DataField="per_id" HeaderText="工号" SortExpression="per_id" />
<asp:BoundField DataField="per_name" HeaderText="姓名" SortExpression="per_name" />
<asp:BoundField DataField="dept_name" HeaderText="部门" SortExpression="dept_name" />
<asp:BoundField DataField="s_date" HeaderText="年月" />
<asp:BoundField DataField="hd_name" HeaderText="假期类型" SortExpression="hd_name" />
<asp:BoundField DataField="days" HeaderText="天数" SortExpression="days" />
</Columns>
</asp:GridView>
<uc1:Pager ID="Pager1" runat="server" />
</form>
<script type="text/javascript"><%=msg%></script>
</body>
</html>
