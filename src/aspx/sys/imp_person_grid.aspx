<%@ Page Language="C#" Inherits="selraria.aspx.sys.imp_person_grid" %>
<html>
<head><title>导入人员</title></head>
<body>
<form id="form1" runat="server" enctype="multipart/form-data">
<asp:Label ID="Label1" runat="server" Text="Excel 工作表 Sheet1, 首行为列名, 各列依次为: 编号, 姓名, 性别, 部门名称, 职务, 入职时间, 密码" /><br />
<input type="file" id="fileup" runat="server" />
<asp:Button ID="btn_imp" runat="server" Text="导入" OnClick="btn_imp_Click" />
<asp:Button ID="Button1" runat="server" Text="关闭" OnClientClick="window.top.close();return false;" />
<asp:HyperLink ID="HyperLink1" runat="server" Visible="false" />
</form>
</body>
</html>
