<%@ Page Language="C#" %>
<html>
<head><title>菜单管理</title></head>
<frameset cols="260,*">
<frame name="system_menu" src="system_menu.aspx" />
<frame name="rightFrame" src="system_menu_edit.aspx" />
</frameset>
</html>
