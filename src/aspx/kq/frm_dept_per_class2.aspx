<%@ Page Language="C#" Inherits="selraria.aspx.kq.frm_dept_per_class2" %>
<html>
<head><title>人员班次</title></head>
<frameset cols="220,*">
<frame name="dept" src="department.aspx" />
<frame name="person" src="person.aspx" />
</frameset>
</html>
