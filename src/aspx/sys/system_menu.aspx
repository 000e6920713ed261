<%@ Page Language="C#" Inherits="selraria.pagebase" %>
<html>
<head><title>菜单</title></head>
<body>
<% foreach (System.Data.DataRow r in con.getdataset("select id,menu_name,parent_id from t_system_menu order by parent_id,sort_id").Tables[0].Rows) { %>
<a href="system_menu_edit.aspx?id=<%= r["id"] %>" target="rightFrame"><%: r["menu_name"] %></a><br />
<% } %>
</body>
</html>
