<%@ Page Language="C#" Inherits="selraria.aspx.sys.person" %>
<%@ Register Src="~/modules/Pager.ascx" TagName="Pager" TagPrefix="uc1" %>
<html>
<head><title>人员</title></head>
<body>
<form id="Form1" runat="server">
<asp:Label ID="lblShowMsg" runat="server" />
<asp:DropDownList ID="ddl_tj" runat="server">
<asp:ListItem Value="per_name">姓名</asp:ListItem><asp:ListItem Value="per_id">编号</asp:ListItem><asp:ListItem Value="duty">职务</asp:ListItem>
</asp:DropDownList>
<asp:TextBox ID="tb_value" runat="server" /><asp:Button ID="btnSearch" runat="server" Text="查询" OnClick="btnSearch_Click" />
<asp:Button ID="btn_export" runat="server" Text="导出" OnClick="btn_export_Click" />
<asp:Button ID="btn_imp" runat="server" Text="导入" OnClientClick="ShowModal('sys/imp_person_grid.aspx',500,300);return false;" />
<asp:GridView ID="gdv" runat="server" AutoGenerateColumns="false" AllowPaging="true" PagerSettings-Visible="false" AllowSorting="true" OnSorting="gdv_Sorting" OnRowDataBound="gdv_RowDataBound">
<Columns>
<asp:TemplateField><ItemTemplate><input type="checkbox" name="chk" value="<%# DataBinder.Eval(Container.DataItem, "id") %>" /></ItemTemplate></asp:TemplateField>
<asp:BoundField DataField="per_id" HeaderText="编号" SortExpression="per_id" />
<asp:BoundField DataField="per_name" HeaderText="姓名" SortExpression="per_name" />
<asp:BoundField DataField="sex" HeaderText="性别" SortExpression="sex" />
<asp:BoundField DataField="duty" HeaderText="职务" SortExpression="duty" />
<asp:BoundField DataField="dept_name" HeaderText="部门" SortExpression="dept_name" />
<asp:BoundField DataField="work_time" HeaderText="入职时间" SortExpression="work_time" DataFormatString="{0:yyyy-MM-dd}" />
</Columns>
</asp:GridView>
<uc1:Pager ID="Pager1" runat="server" />
<input type="hidden" id="hdSetValue" runat="server" /><input type="hidden" id="hd_deptid" runat="server" /><input type="hidden" id="hd_deptname" runat="server" /><input type="hidden" id="tbhSelectID" runat="server" />
</form>
<script type="text/javascript">
// 勾选的人员 id 以逗号分隔放入 tbhSelectID, 供删除
function chkSelected() {
    var ids = [], c = document.getElementsByName('chk');
    for (var i = 0; i < c.length; i++) if (c[i].checked) ids.push(c[i].value);
    document.getElementById('tbhSelectID').value = ids.join(',');
}
<%=msg%></script>
<script type="text/javascript">if ('<%=url%>' != '') OpenModal('<%=url%>');</script>
</body>
</html>
