<%@ Page Language="C#" Inherits="selraria.aspx.jq.holiday_apply_edit" %>
<html>
<head><title>请假申请</title>
<script type="text/javascript">
function selper() { ShowModal('select_mul_per.aspx', 700, 500, function (r) { if (r && r.ID) { document.getElementById('hd_perid').value = r.ID; document.getElementById('tb_per_name').value = r.Name; } }); return false; }
function selman() { ShowModal('select_manager.aspx?deptid=0', 700, 500, function (r) { if (r && r.ID) { document.getElementById('hd_next_approve_id').value = r.ID; document.getElementById('tb_next_approve_man').value = r.Name; } }); return false; }
function clrman() { document.getElementById('hd_next_approve_id').value = ''; document.getElementById('tb_next_approve_man').value = ''; return false; }
</script></head>
<body>
<form id="form1" runat="server">
<asp:Button ID="btn_save" runat="server" Text="保存" OnClick="btn_save_Click" />
<asp:Button ID="btn_submit" runat="server" Text="提交" OnClick="btn_submit_Click" />
<asp:Button ID="btn_back" runat="server" Text="驳回" OnClick="btn_back_Click" CausesValidation="false" />
<asp:Button ID="btn_close" runat="server" Text="关闭" OnClientClick="window.top.close();return false;" CausesValidation="false" />
<table>
<tr><td><asp:Label ID="Label1" runat="server" Text="审批状态" /></td><td><asp:DropDownList ID="ddl_approve_state" runat="server" /></td></tr>
<tr><td><asp:Label ID="Label11" runat="server" Text="申请时间" /></td><td><input id="txt_apply_date" type="text" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator6" runat="server" ControlToValidate="txt_apply_date" ErrorMessage="*" /></td></tr>
<tr><td><asp:Label ID="Label4" runat="server" Text="审批方式" /></td><td><asp:DropDownList ID="ddl_flow" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddl_flow_SelectedIndexChanged"><asp:ListItem Value="0">按流程</asp:ListItem><asp:ListItem Value="1">指定审批人</asp:ListItem></asp:DropDownList><asp:Label ID="Label14" runat="server" /></td></tr>
<tr><td><input id="hd_perid" type="hidden" runat="server" /><asp:Label ID="Label2" runat="server" Text="申请人" /></td><td><asp:TextBox ID="tb_per_name" runat="server" /><asp:Button ID="btnSelect" runat="server" Text="选择" OnClientClick="return selper();" CausesValidation="false" /><asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="tb_per_name" ErrorMessage="*" /></td></tr>
<tr><td><asp:Label ID="Label6" runat="server" Text="假期类型" /></td><td><asp:DropDownList ID="ddl_hd" runat="server" /><asp:Button ID="Button2" runat="server" Visible="false" /><asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="ddl_hd" ErrorMessage="*" /></td></tr>
<tr id="tr_date" runat="server"><td><asp:Label ID="lb_stime" runat="server" Text="开始时间" /></td><td><input id="txt_stime" type="text" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="txt_stime" ErrorMessage="*" />
<asp:Label ID="lb_etime" runat="server" Text="结束时间" /><input id="txt_etime" type="text" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="txt_etime" ErrorMessage="*" /></td></tr>
<tr id="tr_qj" runat="server"><td><asp:Label ID="Label3" runat="server" Text="申请天数" /></td><td><input id="tb_apply_days" type="text" runat="server" /><asp:Label ID="lb_days" runat="server" Text="批准天数" /><input id="tb_approve_days" type="text" runat="server" /></td></tr>
<tr><td><asp:Label ID="Label5" runat="server" Text="事由" /></td><td><asp:TextBox ID="tb_reason" runat="server" TextMode="MultiLine" /></td></tr>
<tr><td><input id="hd_creater" type="hidden" runat="server" /><asp:Label ID="Label9" runat="server" Text="创建人" /></td><td><asp:TextBox ID="tb_creater" runat="server" /><asp:Label ID="Label10" runat="server" Text="创建时间" /><asp:TextBox ID="tb_create_date" runat="server" /></td></tr>
<tr><td><asp:Label ID="Label8" runat="server" Text="附件" /></td><td><asp:FileUpload ID="fileup" runat="server" /><asp:Button ID="btn_upload" runat="server" Text="上传" OnClick="btn_upload_Click" CausesValidation="false" />
<asp:GridView ID="fgv" runat="server" AutoGenerateColumns="false" OnRowDeleting="fgv_RowDeleting" OnRowDataBound="fgv_RowDataBound">
<Columns>
<asp:CommandField ShowDeleteButton="true" ButtonType="Image" DeleteText="删除" />
<asp:BoundField DataField="phy_file_name" />
<asp:TemplateField HeaderText="附件"><ItemTemplate><asp:HyperLink ID="hl_file" runat="server" NavigateUrl='<%# getpath(DataBinder.Eval(Container.DataItem, "phy_file_name")) %>' Text='<%# DataBinder.Eval(Container.DataItem, "file_name") %>' /><%# getstr(DataBinder.Eval(Container.DataItem, "file_size")) %></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView></td></tr>
<tr id="tr_note" runat="server"><td><asp:Label ID="Label12" runat="server" Text="审批意见" /></td><td><asp:TextBox ID="tb_note" runat="server" TextMode="MultiLine" /></td></tr>
<tr id="tr_approve" runat="server"><td><input id="hd_next_approve_id" type="hidden" runat="server" /><asp:Label ID="Label7" runat="server" Text="下一审批人" /></td><td><asp:TextBox ID="tb_next_approve_man" runat="server" /><asp:Button ID="Button1" runat="server" Text="选择" OnClientClick="return selman();" CausesValidation="false" /><asp:Button ID="Button3" runat="server" Text="结束审批" OnClientClick="return clrman();" CausesValidation="false" /></td></tr>
</table>
<asp:Label ID="Label13" runat="server" Text="审批记录" />
<table id="mytable" runat="server"><tr><td><div id="Div1" runat="server">
<asp:GridView ID="gdv" runat="server" AutoGenerateColumns="false" AllowPaging="true" OnRowDataBound="gdv_RowDataBound" OnPageIndexChanging="gdv_PageIndexChanging">
<Columns>
<asp:TemplateField HeaderText="序号" />
<asp:BoundField DataField="approve_man" HeaderText="审批人" />
<asp:BoundField DataField="cur_approve_role_name" HeaderText="审批角色" />
<asp:BoundField DataField="actions" HeaderText="操作" />
<asp:BoundField DataField="approve_date" HeaderText="审批时间" />
<asp:BoundField DataField="note" HeaderText="审批意见" />
</Columns>
</asp:GridView></div></td></tr></table>
</form>
</body>
</html>
