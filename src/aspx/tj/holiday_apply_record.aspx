<%@ Page Language="C#" Inherits="selraria.aspx.tj.holiday_apply_record" %>
<html>
<head><title>请假明细</title></head>
<body>
<form id="form1" runat="server">
<asp:GridView ID="gdv" runat="server" AutoGenerateColumns="false" AllowPaging="true" OnRowDataBound="gdv_RowDataBound" OnPageIndexChanging="gdv_PageIndexChanging">
<Columns>
<asp:BoundField HeaderText="序号" />
<asp:BoundField DataField="per_id" HeaderText="工号" />
<asp:BoundField DataField="per_name" HeaderText="姓名" />
<asp:BoundField DataField="hdname" HeaderText="假期类型" />
<asp:BoundField DataField="apply_date" HeaderText="申请日期" DataFormatString="{0:yyyy-MM-dd}" />
<asp:BoundField DataField="s_date" HeaderText="开始时间" DataFormatString="{0:yyyy-MM-dd HH:mm}" />
<asp:BoundField DataField="e_date" HeaderText="结束时间" DataFormatString="{0:yyyy-MM-dd HH:mm}" />
<asp:BoundField DataField="days" HeaderText="批准天数" />
<asp:BoundField DataField="real_days" HeaderText="实际天数" />
<asp:BoundField DataField="reason" HeaderText="事由" />
<asp:BoundField DataField="approve_state_name" HeaderText="审批状态" />
</Columns>
</asp:GridView>
</form>
</body>
</html>
