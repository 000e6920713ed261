<%@ Page Language="C#" Inherits="selraria.aspx.frm_dept_manager" %>
<html>
<head><title>选择人员</title></head>
<frameset cols="200,*">
<frame name="dept" src="department.aspx?flag=<%=flag%>" />
<frame name="per" src="about:blank" />
</frameset>
</html>
