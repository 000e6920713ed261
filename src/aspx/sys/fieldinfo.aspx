<%@ Page Language="C#" Inherits="selraria.aspx.sys.fieldinfo" %>
<%@ Register Src="~/modules/Pager.ascx" TagName="Pager" TagPrefix="uc1" %>
<html>
<head><title>基础数据</title></head>
<body>
<form id="Form2" runat="server">
<asp:Label ID="lblShowMsg" runat="server" /><br />
<asp:DropDownList ID="ddl_tj" runat="server"><asp:ListItem Value="info_name">名称</asp:ListItem><asp:ListItem Value="info_code">代码</asp:ListItem><asp:ListItem Value="info_desc">说明</asp:ListItem></asp:DropDownList>
<asp:TextBox ID="tb_value" runat="server" /><asp:Button ID="btnSearch" runat="server" Text="查询" OnClick="btnSearch_Click" />
<asp:Button ID="btn_modify" runat="server" Text="保存修改" OnClick="btn_modify_Click" />
<asp:Button ID="btn_export" runat="server" Visible="false" />
<asp:Label ID="Label1" runat="server" Visible="false" /><asp:DropDownList ID="DDLDEPT" runat="server" Visible="false" />
<asp:Label ID="Label2" runat="server" Visible="false" /><asp:DropDownList ID="DDLSEX" runat="server" Visible="false" />
<input type="hidden" id="hd" runat="server" /><input type="hidden" id="hd1" runat="server" />
<asp:GridView ID="gdv" runat="server" AutoGenerateColumns="false" AllowPaging="true" PagerSettings-Visible="false" AllowSorting="true" OnSorting="gdv_Sorting" OnRowDataBound="gdv_RowDataBound">
<Columns>
<asp:BoundField HeaderText="序号" />
<asp:TemplateField HeaderText="排序" SortExpression="sort_id"><ItemTemplate><asp:HiddenField ID="id" runat="server" Value='<%# DataBinder.Eval(Container.DataItem, "id") %>' /><asp:TextBox ID="tb_sort_id" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "sort_id") %>' /></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="代码" SortExpression="info_code"><ItemTemplate><asp:TextBox ID="tb_info_code" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "info_code") %>' /></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="名称" SortExpression="info_name"><ItemTemplate><asp:TextBox ID="tb_info_name" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "info_name") %>' /></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="说明" SortExpression="info_desc"><ItemTemplate><asp:TextBox ID="tb_info_desc" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "info_desc") %>' /></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
<uc1:Pager ID="Pager1" runat="server" />
</form>
<script type="text/javascript"><%=msg%></script>
<script type="text/javascript">if ('<%=url%>' != '') OpenModal('<%=url%>');</script>
</body>
</html>
