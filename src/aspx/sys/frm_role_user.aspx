<%@ Page Language="C#" %>
<html>
<head><title>角色成员</title></head>
<frameset cols="260,*">
<frame name="leftFrame" src="system_role.aspx" />
<frame name="rightFrame" src="roleusers.aspx" />
</frameset>
</html>
