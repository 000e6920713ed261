<%@ Page Language="C#" %>
<html>
<head><title>人员</title></head>
<frameset cols="220,*">
<frame name="dept" src="department.aspx" />
<frame name="person" src="person.aspx" />
</frameset>
</html>
