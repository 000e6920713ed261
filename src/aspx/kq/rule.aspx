<%@ Page Language="C#" Inherits="selraria.aspx.kq.rule" %>
<%@ Register Assembly="Microsoft.Web.UI.WebControls" Namespace="Microsoft.Web.UI.WebControls" TagPrefix="iewc" %>
<html>
<head><title>考勤规则</title></head>
<body>
<form id="Form1" runat="server">
<asp:Label ID="lbl_base_type" runat="server" Text="规则名称：" /><asp:TextBox ID="tb_info_type" runat="server" /><br />
<asp:Button ID="btn_add" runat="server" Text="新增" OnClick="btnAdd_Click" />
<asp:Button ID="btn_save" runat="server" Text="修改" OnClick="btnModify_Click" />
<asp:Button ID="btnDelete" runat="server" Text="删除" OnClick="btnDelete_Click" />
<div id="Div1" runat="server"><iewc:TreeView ID="tvBase" runat="server" Target="fieldinfo" /></div>
</form>
<script type="text/javascript"><%=msg%></script>
</body>
</html>
