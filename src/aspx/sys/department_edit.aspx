<%@ Page Language="C#" Inherits="selraria.aspx.sys.department_edit" %>
<html>
<head><title>部门信息</title></head>
<body>
<form id="Form1" runat="server">
<asp:Label ID="Label1" runat="server" Text="部门名称：" /><asp:TextBox ID="tbDeptName" runat="server" />
<asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="tbDeptName" ErrorMessage="*" /><br />
<asp:Label ID="Label2" runat="server" Text="上级部门：" /><asp:TextBox ID="tbUpperDeptName" runat="server" />
<asp:Button ID="btn_dept" runat="server" Text="..." OnClientClick="ShowModal('department.aspx',400,500,function(r){if(r){document.getElementById('tbUpperDeptName').value=r.Name;document.getElementById('hd_dept_id').value=r.ID;}});return false;" />
<input type="hidden" id="hd_dept_id" runat="server" /><br />
<asp:Label ID="lbl_sort_id" runat="server" Text="排序号：" /><asp:TextBox ID="txt_sort_id" runat="server" /><br />
<asp:Label ID="Label3" runat="server" />
<asp:Button ID="btnsave" runat="server" Text="保存" OnClick="btnsave_Click" />
</form>
<script type="text/javascript"><%=msg%></script>
</body>
</html>
