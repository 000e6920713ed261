<%@ Page Language="C#" %>
<html>
<head><title>用户权限</title></head>
<frameset cols="260,*">
<frame name="leftFrame" src="userlist.aspx" />
<frame name="rightFrame" src="userright.aspx" />
</frameset>
</html>
