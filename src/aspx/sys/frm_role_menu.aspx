<%@ Page Language="C#" %>
<html>
<head><title>角色权限</title></head>
<frameset cols="260,*">
<frame name="leftFrame" src="system_role.aspx?FromPage=frm_role_menu.aspx" />
<frame name="rightFrame" src="menu.aspx" />
</frameset>
</html>
