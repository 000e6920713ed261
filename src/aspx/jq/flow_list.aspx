<%@ Page Language="C#" Inherits="selraria.pagebase" %>
<html>
<head><title>审批流程</title></head>
<body>
<% foreach (System.Data.DataRow r in con.getdataset("select id,info_name from t_system_baseinfo where info_type='审批流程' order by sort_id").Tables[0].Rows) { %>
<a href="flow_grid.aspx?flowid=<%= r["id"] %>&amp;flowname=<%= Server.UrlEncode(r["info_name"].ToString()) %>"><%: r["info_name"] %></a><br />
<% } %>
</body>
</html>
