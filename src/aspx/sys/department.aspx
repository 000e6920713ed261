<%@ Page Language="C#" Inherits="selraria.aspx.sys.department" %>
<%@ Register Assembly="Microsoft.Web.UI.WebControls" Namespace="Microsoft.Web.UI.WebControls" TagPrefix="iewc" %>
<html>
<head><title>部门</title></head>
<body>
<form id="Form1" runat="server">
<asp:Button ID="btnAdd" runat="server" Text="新增" OnClick="btnAdd_Click" />
<asp:Button ID="btnModify" runat="server" Text="修改" OnClick="btnModify_Click" />
<asp:Button ID="btnDelete" runat="server" Text="删除" OnClick="btnDelete_Click" />
<div id="Div1" runat="server"><iewc:TreeView ID="tvDept" runat="server" Target="person" /></div>
</form>
<script type="text/javascript"><%=msg%></script>
<script type="text/javascript">if ('<%=url%>' != '') OpenModal('<%=url%>');</script>
</body>
</html>
