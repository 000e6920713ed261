<%@ Page Language="C#" Inherits="selraria.aspx.kq.frm_dept_arrangeclass" %>
<html>
<head><title>部门排班</title></head>
<frameset cols="220,*">
<frame name="dept" src="department.aspx" />
<frame name="person" src="person.aspx" />
</frameset>
</html>
