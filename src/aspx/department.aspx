<%@ Page Language="C#" Inherits="selraria.aspx.department" %>
<%@ Register Assembly="Microsoft.Web.UI.WebControls" Namespace="Microsoft.Web.UI.WebControls" TagPrefix="iewc" %>
<html>
<head><title>选择部门</title><script type="text/javascript" src="../js/common.js"></script></head>
<body>
<form id="form1" runat="server">
<asp:Label ID="lblSelectDepartment" runat="server" Text="选择部门：" /><asp:Label ID="lblDepartment" runat="server" />
<div id="Div1" runat="server" onclick="return pick(event)"><iewc:TreeView ID="tvDepartment" runat="server" Target="per" /></div>
</form>
<script type="text/javascript">
// 不在人员框架中(flag=0)时, 单击部门即选中它: ret.ID 部门id, ret.Name 部门名称
function pick(e) {
    var a = e.target;
    if ('<%=flag%>' != '0' || a.tagName != 'A') return true;
    var ret = new Object(); ret.ID = a.href.split('deptid=')[1]; ret.Name = a.innerText;
    window.returnValue = ret; window.top.close(); return false;
}
<%=msg%></script>
</body>
</html>
