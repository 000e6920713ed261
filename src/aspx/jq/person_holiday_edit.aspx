<%@ Page Language="C#" Inherits="selraria.aspx.jq.person_holiday_edit" %>
<html>
<head><title>员工假期</title></head>
<body>
<form id="form1" runat="server">
<asp:Label ID="lb" runat="server" Text="员工假期" /><br />
<asp:Label ID="Label" runat="server" Text="员工：" /><asp:TextBox ID="tb_per_name" runat="server" /><input type="hidden" id="hd1" runat="server" />
<asp:Button ID="btn1" runat="server" Text="选择" OnClientClick="selper();return false;" /><br />
<asp:Label ID="Label4" runat="server" Text="年度：" /><input type="text" id="tb_year" runat="server" /><br />
<asp:Label ID="Label3" runat="server" Text="假期类型：" /><asp:DropDownList ID="ddl_hd_type" runat="server" /><br />
<asp:Label ID="Label1" runat="server" Text="天数：" /><asp:TextBox ID="tb_limit_day" runat="server" /><br />
<asp:Label ID="Label2" runat="server" Text="次数：" /><asp:TextBox ID="tb_limit_num" runat="server" /><br />
<asp:Label ID="Label5" runat="server" Text="开始日期：" /><input type="text" id="tb_s_date" runat="server" /><br />
<asp:Label ID="Label6" runat="server" Text="结束日期：" /><input type="text" id="tb_e_date" runat="server" /><br />
<asp:Label ID="Label7" runat="server" Text="备注：" /><asp:TextBox ID="tb_memo" runat="server" /><br />
<asp:Button ID="btnSave" runat="server" Text="保存" OnClick="btnSave_Click" />
<asp:Button ID="Button1" runat="server" Text="关闭" OnClientClick="window.top.close();return false;" />
</form>
<% foreach (System.Data.DataRow r in con.getdataset("select h.id,p.per_name,h.nian,(select hd_name from t_holiday_set where id=h.hd_id) hd_name from t_person_holiday h,t_system_person p where h.per_id=p.per_id order by h.id").Tables[0].Rows) { %>
<a href="person_holiday_edit.aspx?id=<%= r["id"] %>"><%: r["per_name"] %> <%: r["nian"] %> <%: r["hd_name"] %></a><br />
<% } %>
<script type="text/javascript">
function selper() {
    ShowModal('select_mul_per.aspx', 600, 450, function (ret) {
        if (ret && ret.ID) { document.getElementById('tb_per_name').value = ret.Name; document.getElementById('hd1').value = ret.ID; }
    });
}
</script>
</body>
</html>
