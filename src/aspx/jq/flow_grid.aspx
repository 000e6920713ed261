<%@ Page Language="C#" Inherits="selraria.aspx.jq.flow_grid" %>
<%@ Register Src="~/modules/Pager.ascx" TagName="Pager" TagPrefix="uc1" %>
<html>
<head><title>审批流程</title></head>
<body>
<form id="form1" runat="server">
<input type="hidden" id="hd" runat="server" /><input type="hidden" id="hdid" runat="server" /><input type="hidden" id="hdname" runat="server" />
<asp:Label ID="lb" runat="server" />
<asp:Button ID="btn_modify" runat="server" Text="批量保存" OnClick="btn_modify_Click" />
<asp:DropDownList ID="ddl_s_flow" runat="server" /><asp:DropDownList ID="ddl_d_flow" runat="server" />
<asp:Button ID="btn_copy" runat="server" Text="复制流程" OnClick="btn_copy_Click" />
<uc1:Pager ID="Pager1" runat="server" />
<asp:GridView ID="gdv" runat="server" AutoGenerateColumns="false" AllowSorting="true" OnSorting="dgv_Sorting" OnRowDataBound="gdv_RowDataBound">
<Columns>
<asp:BoundField DataField="id" HeaderText="编号" SortExpression="id" />
<asp:TemplateField HeaderText="排序号" SortExpression="sort_id"><ItemTemplate><asp:HiddenField ID="id" runat="server" Value='<%# DataBinder.Eval(Container.DataItem, "id") %>' /><asp:TextBox ID="tb_sort_id" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "sort_id") %>' /></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="角色" SortExpression="cur_role"><ItemTemplate><asp:HiddenField ID="hd_cur_role" runat="server" Value='<%# DataBinder.Eval(Container.DataItem, "cur_role") %>' /><asp:DropDownList ID="ddl_cur_role" runat="server" /></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="审批状态" SortExpression="cur_approve_state"><ItemTemplate><asp:HiddenField ID="hd_cur_approve_state" runat="server" Value='<%# DataBinder.Eval(Container.DataItem, "cur_approve_state") %>' /><asp:DropDownList ID="ddl_cur_approve_state" runat="server" /></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="下一步" SortExpression="next_id"><ItemTemplate><asp:TextBox ID="tb_next_id" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "next_id") %>' /></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="条件" SortExpression="condition"><ItemTemplate><asp:TextBox ID="tb_condition" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "condition") %>' /></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
</form>
<script type="text/javascript"><%=msg%></script>
<script type="text/javascript">if ('<%=url%>' != '') OpenModal('<%=url%>', 500, 350);</script>
</body>
</html>
