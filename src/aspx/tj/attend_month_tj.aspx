<%@ Page Language="C#" Inherits="selraria.aspx.tj.attend_month_tj" %>
<%@ Register Src="~/modules/Pager.ascx" TagName="Pager" TagPrefix="uc1" %>
<html>
<head><title>月考勤统计</title></head>
<body>
<form id="form1" runat="server">
<input type="hidden" id="hd" runat="server" /><input type="hidden" id="hd_dept_id" runat="server" />
<asp:Label ID="Label1" runat="server" Text="统计年月：" /><input type="text" id="txtsdate" runat="server" />
<asp:Label ID="lb_dept" runat="server" Text="部门：" /><asp:TextBox ID="tb_dept" runat="server" />
<asp:Button ID="btn_dept" runat="server" Text="..." OnClientClick="ShowModal('department.aspx',400,500,function(r){if(r){document.getElementById('tb_dept').value=r.Name;document.getElementById('hd_dept_id').value=r.ID;}});return false;" />
<asp:DropDownList ID="ddl_tj" runat="server">
<asp:ListItem Value="m.per_id">工号</asp:ListItem><asp:ListItem Value="p.per_name">姓名</asp:ListItem>
</asp:DropDownList><asp:TextBox ID="tb_value" runat="server" />
<asp:Button ID="btnSearch" runat="server" Text="查询" OnClick="btnSearch_Click" />
<asp:Button ID="btn_exp_all" runat="server" Text="导出" OnClick="btn_exp_all_Click" />
<asp:Button ID="btn_tj" runat="server" Text="统计" OnClick="btn_sum_Click" />
<asp:GridView ID="gdv" runat="server" AutoGenerateColumns="false" AllowPaging="true" AllowSorting="true" PagerSettings-Visible="false" OnSorting="gdv_Sorting" OnRowDataBound="gdv_RowDataBound">
<Columns>
<asp:BoundField HeaderText="序号" />
<asp:BoundField DataField="per_id" HeaderText="工号" SortExpression="per_id" />
<asp:BoundField DataField="per_name" HeaderText="姓名" SortExpression="per_name" />
<asp:BoundField DataField="ym" HeaderText="年月" SortExpression="ym" />
<asp:BoundField DataField="dept_name" HeaderText="部门" SortExpression="dept_name" />
<asp:BoundField DataField="m_plan" HeaderText="应出勤数" SortExpression="m_plan" />
<asp:BoundField DataField="m_real" HeaderText="实际出勤数" SortExpression="m_real" />
<asp:BoundField DataField="m_late" HeaderText="迟到" SortExpression="m_late" />
<asp:BoundField DataField="m_leave_early" HeaderText="早退" SortExpression="m_leave_early" />
<asp:BoundField DataField="m_absent" HeaderText="旷工" SortExpression="m_absent" />
</Columns>
</asp:GridView>
<uc1:Pager ID="Pager1" runat="server" />
</form>
<script type="text/javascript"><%=msg%></script>
</body>
</html>
