<%@ Page Language="C#" Inherits="selraria.aspx.sys.fieldinfo_modify" %>
<html>
<head><title>基础数据</title></head>
<body>
<form id="Form1" runat="server">
排序：<asp:TextBox ID="tb_sort_id" runat="server" /><br />
代码：<asp:TextBox ID="tb_info_code" runat="server" /><br />
名称：<asp:TextBox ID="tb_info_name" runat="server" /><br />
说明：<asp:TextBox ID="tb_info_desc" runat="server" /><br />
<asp:Button ID="btnsave" runat="server" Text="保存" OnClick="btnsave_Click" />
</form>
<script type="text/javascript"><%=msg%></script>
</body>
</html>
