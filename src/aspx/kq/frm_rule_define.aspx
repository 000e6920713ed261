<%@ Page Language="C#" Inherits="selraria.aspx.kq.frm_rule_define" %>
<html>
<head><title>考勤规则</title></head>
<frameset cols="220,*">
<frame name="rule" src="rule.aspx" />
<frame name="fieldinfo" />
</frameset>
</html>
