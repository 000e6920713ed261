<%@ Page Language="C#" Inherits="selraria.pagebase" %>
<html>
<head><title>基础数据类型</title></head>
<body>
<% foreach (System.Data.DataRow r in con.getdataset("select distinct info_type from t_system_baseinfo order by info_type").Tables[0].Rows) { %>
<a href="fieldinfo.aspx?typeId=<%: Uri.EscapeDataString(r["info_type"].ToString()) %>" target="fieldinfo"><%: r["info_type"] %></a><br />
<% } %>
</body>
</html>
