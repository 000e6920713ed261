<%@ Page Language="C#" Inherits="selraria.frame.content" %>
<html>
<head><title>首页</title><script type="text/javascript" src="../js/common.js"></script></head>
<body>
<form id="form1" runat="server">
<input type="hidden" id="hd_holiday" /><input type="hidden" id="hd3" />
我的假期
<asp:GridView ID="gv_holiday" runat="server" AutoGenerateColumns="false" AllowPaging="true" OnRowDataBound="gv_holiday_RowDataBound" OnPageIndexChanging="gv_holiday_PageIndexChanging">
<Columns>
<asp:BoundField DataField="hd_name" HeaderText="假期类型" />
<asp:BoundField DataField="nian" HeaderText="年度" />
<asp:BoundField DataField="hd_days" HeaderText="额度(天)" />
<asp:BoundField DataField="use_days" HeaderText="已用(天)" />
<asp:BoundField DataField="left_days" HeaderText="剩余(天)" />
</Columns>
</asp:GridView>
待我审批
<asp:GridView ID="gv_qj" runat="server" AutoGenerateColumns="false" AllowPaging="true" OnRowDataBound="gv_qj_RowDataBound" OnPageIndexChanging="gv_qj_PageIndexChanging">
<Columns>
<asp:BoundField DataField="per_name" HeaderText="申请人" />
<asp:BoundField DataField="hd_name" HeaderText="假期类型" />
<asp:BoundField DataField="apply_days" HeaderText="天数" />
<asp:BoundField HeaderText="审批人" />
</Columns>
</asp:GridView>
</form>
<script type="text/javascript"><%=msg%></script>
</body>
</html>
