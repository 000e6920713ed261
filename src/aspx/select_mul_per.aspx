<%@ Page Language="C#" Inherits="selraria.aspx.select_mul_per" %>
<%@ Register Src="~/modules/Pager.ascx" TagName="Pager" TagPrefix="uc1" %>
<html>
<head><title>选择人员</title><script type="text/javascript" src="../js/common.js"></script></head>
<body>
<form id="form1" runat="server">
<asp:Label ID="lb" runat="server" Text="查询：" />
<asp:DropDownList ID="ddl_tj" runat="server">
<asp:ListItem Value="per_name">姓名</asp:ListItem><asp:ListItem Value="per_id">编号</asp:ListItem><asp:ListItem Value="dept_name">部门</asp:ListItem>
</asp:DropDownList>
<asp:TextBox ID="tb_value" runat="server" /><asp:Button ID="btnSearch" runat="server" Text="查询" OnClick="btnSearch_Click" />
<asp:Button ID="btn_ok" runat="server" Text="确定" OnClientClick="selected();return false;" />
<asp:Button ID="btn_close" runat="server" Text="关闭" OnClick="btn_close_Click" />
<div id="Div1" runat="server">
<asp:GridView ID="gdv" runat="server" AutoGenerateColumns="false" AllowPaging="true" PagerSettings-Visible="false" AllowSorting="true" OnSorting="gdv_Sorting">
<Columns>
<asp:TemplateField><ItemTemplate><input type="checkbox" name="chk" value="<%# DataBinder.Eval(Container.DataItem, "per_id") %>" title="<%# DataBinder.Eval(Container.DataItem, "per_name") %>" /></ItemTemplate></asp:TemplateField>
<asp:BoundField DataField="per_id" HeaderText="编号" SortExpression="per_id" />
<asp:BoundField DataField="per_name" HeaderText="姓名" SortExpression="per_name" />
<asp:BoundField DataField="duty" HeaderText="职务" SortExpression="duty" />
<asp:BoundField DataField="dept_name" HeaderText="部门" SortExpression="dept_name" />
</Columns>
</asp:GridView>
</div>
<uc1:Pager ID="Pager1" runat="server" />
<input type="hidden" id="tbhSelectName" runat="server" /><input type="hidden" id="tbhSelectID" runat="server" />
</form>
<script type="text/javascript">
// 选中的人员: ret.ID 编号, ret.Name 姓名, 以逗号分隔
function selected() {
    var ids = [], names = [], c = document.getElementsByName('chk');
    for (var i = 0; i < c.length; i++) if (c[i].checked) { ids.push(c[i].value); names.push(c[i].title); }
    var ret = new Object(); ret.ID = ids.join(','); ret.Name = names.join(',');
    window.returnValue = ret; window.top.close();
}
<%=msg%></script>
</body>
</html>
