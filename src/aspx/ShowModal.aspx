<%@ Page Language="C#" Inherits="selraria.aspx.ShowModal" %>
<html>
<head><title><%=title%></title></head>
<body style="margin:0">
<iframe id="dialog" name="dialog" src="<%=url%>" style="width:100%;height:100%;border:0"></iframe>
</body>
</html>
