<%@ Page Language="C#" Inherits="selraria.aspx.kq.class_set_edit" %>
<html>
<head><title>班次设置</title></head>
<body>
<form id="form1" runat="server">
<input type="hidden" id="hd_id" runat="server" />
<asp:Label ID="Label" runat="server" Text="班次名称：" /><asp:TextBox ID="tb_class_name" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="tb_class_name" ErrorMessage="班次名称不能为空" /><br />
<asp:Label ID="Label1" runat="server" Text="排序：" /><asp:TextBox ID="tb_sortid" runat="server" /><br />
<asp:RadioButton ID="rdbtn1" runat="server" GroupName="card_type" Text="一次上下班" Checked="true" onclick="document.getElementById('second').style.display='none'" />
<asp:RadioButton ID="rdbtn2" runat="server" GroupName="card_type" Text="两次上下班" onclick="document.getElementById('second').style.display=''" />
<table>
<tr><td><asp:Label ID="Label8" runat="server" Text="上班时间：" /><asp:TextBox ID="tb_on_time" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator6" runat="server" ControlToValidate="tb_on_time" ErrorMessage="不能为空" /><asp:RegularExpressionValidator ID="RegularExpressionValidator5" runat="server" ControlToValidate="tb_on_time" ValidationExpression="([01]\d|2[0-3]):[0-5]\d" ErrorMessage="格式为HH:mm" /></td>
<td><asp:Label ID="Label9" runat="server" Text="下班时间：" /><asp:TextBox ID="tb_off_time" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator7" runat="server" ControlToValidate="tb_off_time" ErrorMessage="不能为空" /><asp:RegularExpressionValidator ID="RegularExpressionValidator6" runat="server" ControlToValidate="tb_off_time" ValidationExpression="([01]\d|2[0-3]):[0-5]\d" ErrorMessage="格式为HH:mm" /></td></tr>
<tr><td><asp:Label ID="Label3" runat="server" Text="上班打卡：" /><asp:DropDownList ID="ddl_on_type" runat="server"><asp:ListItem Value="0">当日</asp:ListItem><asp:ListItem Value="1">次日</asp:ListItem></asp:DropDownList>
<asp:Label ID="lb" runat="server" Text="从" /><asp:TextBox ID="tb_on_s_time" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="tb_on_s_time" ErrorMessage="不能为空" /><asp:RegularExpressionValidator ID="RegularExpressionValidator3" runat="server" ControlToValidate="tb_on_s_time" ValidationExpression="([01]\d|2[0-3]):[0-5]\d" ErrorMessage="格式为HH:mm" />
<asp:Label ID="Label4" runat="server" Text="到" /><asp:TextBox ID="tb_on_e_time" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="tb_on_e_time" ErrorMessage="不能为空" /><asp:RegularExpressionValidator ID="RegularExpressionValidator2" runat="server" ControlToValidate="tb_on_e_time" ValidationExpression="([01]\d|2[0-3]):[0-5]\d" ErrorMessage="格式为HH:mm" /></td>
<td><asp:Label ID="Label5" runat="server" Text="下班打卡：" /><asp:Label ID="lbl_finish_state" runat="server" /><asp:DropDownList ID="ddl_off_type" runat="server"><asp:ListItem Value="0">当日</asp:ListItem><asp:ListItem Value="1">次日</asp:ListItem></asp:DropDownList>
<asp:Label ID="Label2" runat="server" Text="从" /><asp:TextBox ID="tb_off_s_time" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="tb_off_s_time" ErrorMessage="不能为空" /><asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="tb_off_s_time" ValidationExpression="([01]\d|2[0-3]):[0-5]\d" ErrorMessage="格式为HH:mm" />
<asp:Label ID="Label7" runat="server" Text="到" /><asp:TextBox ID="tb_off_e_time" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator5" runat="server" ControlToValidate="tb_off_e_time" ErrorMessage="不能为空" /><asp:RegularExpressionValidator ID="RegularExpressionValidator4" runat="server" ControlToValidate="tb_off_e_time" ValidationExpression="([01]\d|2[0-3]):[0-5]\d" ErrorMessage="格式为HH:mm" /></td></tr>
</table>
<asp:Label ID="Label6" runat="server" Text="第二次上下班：" />
<table id="second" runat="server">
<tr><td><asp:Label ID="Label18" runat="server" Text="上班时间：" /><asp:TextBox ID="tb_on_time1" runat="server" Text="13:00" /><asp:RequiredFieldValidator ID="RequiredFieldValidator10" runat="server" ControlToValidate="tb_on_time1" ErrorMessage="不能为空" /><asp:RegularExpressionValidator ID="RegularExpressionValidator11" runat="server" ControlToValidate="tb_on_time1" ValidationExpression="([01]\d|2[0-3]):[0-5]\d" ErrorMessage="格式为HH:mm" /></td>
<td><asp:Label ID="Label19" runat="server" Text="下班时间：" /><asp:TextBox ID="tb_off_time1" runat="server" Text="18:00" /><asp:RequiredFieldValidator ID="RequiredFieldValidator11" runat="server" ControlToValidate="tb_off_time1" ErrorMessage="不能为空" /><asp:RegularExpressionValidator ID="RegularExpressionValidator12" runat="server" ControlToValidate="tb_off_time1" ValidationExpression="([01]\d|2[0-3]):[0-5]\d" ErrorMessage="格式为HH:mm" /></td></tr>
<tr><td><asp:Label ID="Label10" runat="server" Text="上班打卡：" /><asp:DropDownList ID="ddl_on_type1" runat="server"><asp:ListItem Value="0">当日</asp:ListItem><asp:ListItem Value="1">次日</asp:ListItem></asp:DropDownList>
<asp:Label ID="Label11" runat="server" Text="从" /><asp:TextBox ID="tb_on_s_time1" runat="server" Text="12:30" /><asp:RequiredFieldValidator ID="RequiredFieldValidator8" runat="server" ControlToValidate="tb_on_s_time1" ErrorMessage="不能为空" /><asp:RegularExpressionValidator ID="RegularExpressionValidator7" runat="server" ControlToValidate="tb_on_s_time1" ValidationExpression="([01]\d|2[0-3]):[0-5]\d" ErrorMessage="格式为HH:mm" />
<asp:Label ID="Label12" runat="server" Text="到" /><asp:TextBox ID="tb_on_e_time1" runat="server" Text="13:30" /><asp:RequiredFieldValidator ID="RequiredFieldValidator12" runat="server" ControlToValidate="tb_on_e_time1" ErrorMessage="不能为空" /><asp:RegularExpressionValidator ID="RegularExpressionValidator8" runat="server" ControlToValidate="tb_on_e_time1" ValidationExpression="([01]\d|2[0-3]):[0-5]\d" ErrorMessage="格式为HH:mm" /></td>
<td><asp:Label ID="Label13" runat="server" Text="下班打卡：" /><asp:Label ID="Label14" runat="server" /><asp:DropDownList ID="ddl_off_type1" runat="server"><asp:ListItem Value="0">当日</asp:ListItem><asp:ListItem Value="1">次日</asp:ListItem></asp:DropDownList>
<asp:Label ID="Label15" runat="server" Text="从" /><asp:TextBox ID="tb_off_s_time1" runat="server" Text="17:30" /><asp:RequiredFieldValidator ID="RequiredFieldValidator9" runat="server" ControlToValidate="tb_off_s_time1" ErrorMessage="不能为空" /><asp:RegularExpressionValidator ID="RegularExpressionValidator9" runat="server" ControlToValidate="tb_off_s_time1" ValidationExpression="([01]\d|2[0-3]):[0-5]\d" ErrorMessage="格式为HH:mm" />
<asp:Label ID="Label16" runat="server" Text="到" /><asp:TextBox ID="tb_off_e_time1" runat="server" Text="19:00" /><asp:RequiredFieldValidator ID="RequiredFieldValidator13" runat="server" ControlToValidate="tb_off_e_time1" ErrorMessage="不能为空" /><asp:RegularExpressionValidator ID="RegularExpressionValidator10" runat="server" ControlToValidate="tb_off_e_time1" ValidationExpression="([01]\d|2[0-3]):[0-5]\d" ErrorMessage="格式为HH:mm" /><asp:Label ID="Label17" runat="server" /></td></tr>
</table>
<asp:Button ID="btnSave" runat="server" Text="保存" OnClick="btnSave_Click" />
<asp:Button ID="Button1" runat="server" Text="关闭" CausesValidation="false" OnClientClick="window.close();return false;" />
</form>
<% foreach (System.Data.DataRow r in con.getdataset("select id,class_name from t_kq_class order by sort_id").Tables[0].Rows) { %>
<a href="class_set_edit.aspx?id=<%= r["id"] %>"><%: r["class_name"] %></a><br />
<% } %>
</body>
</html>
