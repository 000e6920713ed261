<%@ Page Language="C#" Inherits="selraria.aspx.sys.person_edit" %>
<html>
<head><title>人员信息</title></head>
<body>
<form id="Form1" runat="server">
<asp:Label ID="Label12" runat="server" Text="人员信息" /><br />
<asp:Label ID="Label1" runat="server" Text="编号：" /><input type="text" id="tb_per_id" runat="server" />
<asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="tb_per_id" ErrorMessage="*" Enabled="false" /><br />
<asp:Label ID="Label14" runat="server" /><asp:Label ID="Label2" runat="server" Text="姓名：" /><input type="text" id="tb_per_name" runat="server" />
<asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="tb_per_name" ErrorMessage="*" Enabled="false" /><br />
<asp:Label ID="lblPro_Type" runat="server" Text="性别：" /><asp:RadioButton ID="rb_man" runat="server" GroupName="sex" Text="男" Checked="true" /><asp:RadioButton ID="rb_woman" runat="server" GroupName="sex" Text="女" />
<asp:RadioButton ID="rbtMale" runat="server" Visible="false" /><asp:RadioButton ID="rbtFemale" runat="server" Visible="false" /><br />
<asp:Label ID="Label8" runat="server" Text="婚姻状况：" /><asp:DropDownList ID="ddl_marriage" runat="server" /><br />
<asp:Label ID="Label7" runat="server" /><asp:Label ID="lbl_work_time" runat="server" Text="入职时间：" /><input type="text" id="txt_work_time" runat="server" />
<asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="txt_work_time" ErrorMessage="*" /><br />
<asp:Label ID="Label4" runat="server" Text="职务：" /><asp:TextBox ID="tb_duty" runat="server" /><br />
<asp:Label ID="Label3" runat="server" /><asp:Label ID="Label5" runat="server" Text="部门：" /><asp:TextBox ID="tb_dept" runat="server" />
<asp:Button ID="btn_dept" runat="server" Text="..." OnClientClick="return pick('department.aspx','tb_dept','hd_dept')" /><input type="hidden" id="hd_dept" runat="server" />
<asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="tb_dept" ErrorMessage="*" /><asp:DropDownList ID="dropDept" runat="server" Visible="false" /><br />
<asp:Label ID="lbl_pwd" runat="server" Text="密码：" /><asp:TextBox ID="tb_pwd" runat="server" TextMode="Password" /><asp:Button ID="btn_pwd_view" runat="server" Text="显示" OnClick="btn_pwd_view_Click" /><br />
<asp:Label ID="Label6" runat="server" Text="管理部门：" /><asp:TextBox ID="tb_kq_dept" runat="server" />
<asp:Button ID="Button1" runat="server" Text="..." OnClientClick="return pick('department.aspx','tb_kq_dept','hd_kq_dept')" /><input type="hidden" id="hd_kq_dept" runat="server" /><br />
<asp:Label ID="Label10" runat="server" Text="管理人员：" /><asp:TextBox ID="tb_kq_pername" runat="server" />
<asp:Button ID="Button2" runat="server" Text="..." OnClientClick="return pick('select_mul_per.aspx','tb_kq_pername','hd_perid')" /><input type="hidden" id="hd_perid" runat="server" /><br />
<asp:Label ID="Label13" runat="server" Text="备注：" /><asp:TextBox ID="tb_memo" runat="server" TextMode="MultiLine" /><br />
<asp:Label ID="Label11" runat="server" Text="角色：" /><asp:CheckBoxList ID="cklist_role" runat="server" RepeatDirection="Horizontal" /><br />
<asp:Button ID="btn_save" runat="server" Text="保存" OnClick="btn_save_Click" />
<asp:Button ID="btn_close" runat="server" Text="关闭" CausesValidation="false" OnClientClick="window.top.close();return false;" />
</form>
<script type="text/javascript">
// 选择部门或人员, 名称放入 text, id 放入 hidden
function pick(url, text, hidden) {
    ShowModal(url, 400, 500, function (r) { if (r) { document.getElementById(text).value = r.Name; document.getElementById(hidden).value = r.ID; } });
    return false;
}
<%=msg%></script>
</body>
</html>
