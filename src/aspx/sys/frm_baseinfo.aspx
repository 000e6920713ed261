<%@ Page Language="C#" %>
<html>
<head><title>基础数据</title></head>
<frameset cols="200,*">
<frame name="base" src="baseinfo.aspx" />
<frame name="fieldinfo" src="fieldinfo.aspx" />
</frameset>
</html>
