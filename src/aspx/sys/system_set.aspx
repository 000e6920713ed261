<%@ Page Language="C#" Inherits="selraria.aspx.sys.system_set" %>
<html>
<head><title>系统设置</title></head>
<body>
<form id="form1" runat="server">
<table id="table_info" runat="server">
<tr><td>登录页公告</td></tr>
<tr><td><textarea id="content" runat="server" rows="5" cols="60"></textarea><input type="hidden" id="content2" runat="server" /></td></tr>
<tr><td><asp:Button ID="Button1" runat="server" Text="保存" OnClick="Button1_Click" CausesValidation="false" /></td></tr>
</table>
<table id="table_reg" runat="server">
<tr><td colspan="2"><asp:Label ID="Label4" runat="server" Text="软件注册" /></td></tr>
<tr><td><asp:Label ID="Label1" runat="server" Text="客户名称：" /></td><td><asp:TextBox ID="tb_custom" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="tb_custom" ErrorMessage="客户名称不能为空" ValidationGroup="reg" /></td></tr>
<tr><td><asp:Label ID="Label3" runat="server" Text="激活码：" /></td><td><asp:TextBox ID="tb_jq" runat="server" /><asp:Button ID="btn_jq" runat="server" Text="取得激活码" OnClick="btn_jq_Click" CausesValidation="false" /></td></tr>
<tr><td><asp:Label ID="Label2" runat="server" Text="注册号：" /></td><td><asp:TextBox ID="tb_sn" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="tb_sn" ErrorMessage="注册号不能为空" ValidationGroup="reg" /></td></tr>
<tr><td colspan="2"><asp:Label ID="Label5" runat="server" Text="把激活码交给供应商取得注册号" /> <asp:Button ID="btn_register" runat="server" Text="注册" OnClick="btn_register_Click" ValidationGroup="reg" /></td></tr>
</table>
<table id="table_email" runat="server">
<tr><td colspan="2"><asp:Label ID="Label14" runat="server" Text="系统邮箱" /></td></tr>
<tr><td><asp:Label ID="Label6" runat="server" Text="邮箱地址：" /></td><td><asp:TextBox ID="tb_email" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator7" runat="server" ControlToValidate="tb_email" ErrorMessage="邮箱地址不能为空" ValidationGroup="email" /><asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="tb_email" ErrorMessage="邮箱地址格式不正确" ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" ValidationGroup="email" /></td></tr>
<tr><td><asp:Label ID="Label15" runat="server" Text="用户名：" /></td><td><asp:TextBox ID="tb_user" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="tb_user" ErrorMessage="用户名不能为空" ValidationGroup="email" /></td></tr>
<tr><td><asp:Label ID="Label7" runat="server" Text="密码：" /></td><td><asp:TextBox ID="tb_pwd" runat="server" TextMode="Password" /><asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="tb_pwd" ErrorMessage="密码不能为空" ValidationGroup="email" /></td></tr>
<tr><td><asp:Label ID="Label8" runat="server" Text="SMTP：" /></td><td><asp:TextBox ID="tb_smtp" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator5" runat="server" ControlToValidate="tb_smtp" ErrorMessage="SMTP不能为空" ValidationGroup="email" /></td></tr>
<tr><td><asp:Label ID="Label9" runat="server" Text="端口：" /></td><td><asp:TextBox ID="tb_port" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator6" runat="server" ControlToValidate="tb_port" ErrorMessage="端口不能为空" ValidationGroup="email" /></td></tr>
<tr><td colspan="2"><asp:CheckBox ID="ck" runat="server" Text="启用" /><asp:ValidationSummary ID="ValidationSummary1" runat="server" ValidationGroup="email" /></td></tr>
<tr><td colspan="2"><asp:Button ID="btn_test" runat="server" Text="测试" OnClick="btn_test_Click" ValidationGroup="email" /> <asp:Button ID="btn_save_eamil" runat="server" Text="保存" OnClick="btn_save_eamil_Click" ValidationGroup="email" /></td></tr>
</table>
<table id="tb_cs" runat="server">
<tr><td><asp:Label ID="Label10" runat="server" Text="初始化系统：清空业务数据，保留管理员和系统数据" /> <asp:Button ID="btn_cs" runat="server" Text="初始化" OnClick="btn_cs_Click" CausesValidation="false" /></td></tr>
</table>
<table id="Table1" runat="server">
<tr><td><asp:CheckBoxList ID="tb_list" runat="server" RepeatDirection="Horizontal">
<asp:ListItem Value="t_kq_log" Text="刷卡记录" />
<asp:ListItem Value="t_kq_arrange_class" Text="排班" />
<asp:ListItem Value="t_kq_attend_day" Text="考勤" />
<asp:ListItem Value="t_holiday_apply" Text="请假申请" />
</asp:CheckBoxList></td></tr>
<tr><td><asp:RadioButton ID="rb1" runat="server" GroupName="rb" Text="全部" Checked="true" /><asp:RadioButton ID="rb2" runat="server" GroupName="rb" Text="截至日期" /> <asp:Label ID="Label11" runat="server" Text="日期：" /><input id="txt_e_date" type="text" runat="server" /></td></tr>
<tr><td><asp:Button ID="btn_ok" runat="server" Text="清除" OnClick="btn_ok_Click" CausesValidation="false" /><asp:Button ID="btn_del" runat="server" Text="删除" Visible="false" /></td></tr>
</table>
</form>
</body>
</html>
