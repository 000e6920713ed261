<%@ Control Language="C#" Inherits="selraria.modules.Pager" %>
<asp:Button ID="btn_add" runat="server" Text="新增" CommandArgument="add" OnClick="btn_Click" />
<asp:Button ID="btn_modify" runat="server" Text="修改" CommandArgument="modify" OnClick="btn_Click" />
<asp:Button ID="btn_del" runat="server" Text="删除" CommandArgument="del" OnClick="btn_Click" />
<asp:Button ID="btn_Save" runat="server" Text="保存" CommandArgument="save" OnClick="btn_Click" Visible="false" />
<asp:Button ID="btn_Cancel" runat="server" Text="取消" CommandArgument="cancel" OnClick="btn_Click" Visible="false" />
<asp:Button ID="btn_print" runat="server" Text="打印" CommandArgument="print" OnClick="btn_Click" Visible="false" />
<asp:Label ID="lb_num" runat="server" />
<asp:Label ID="lbrec" runat="server" Text="记录数:" /><asp:Label ID="rec" runat="server" />
<asp:Label ID="Label1" runat="server" Text="每页" /><asp:DropDownList ID="listRowNum" runat="server" AutoPostBack="true" OnSelectedIndexChanged="listRowNum_SelectedIndexChanged">
<asp:ListItem>5</asp:ListItem><asp:ListItem Selected="True">10</asp:ListItem><asp:ListItem>15</asp:ListItem><asp:ListItem>20</asp:ListItem>
</asp:DropDownList><asp:Label ID="LABEL2" runat="server" Text="条" />
<asp:Button ID="btnFirstPage" runat="server" Text="首页" CommandArgument="First" OnClick="btnGo_Click" />
<asp:Button ID="btnPrevPage" runat="server" Text="上页" CommandArgument="Prev" OnClick="btnGo_Click" />
<asp:Button ID="btnNextPage" runat="server" Text="下页" CommandArgument="Next" OnClick="btnGo_Click" />
<asp:Button ID="btnLastPage" runat="server" Text="末页" CommandArgument="Last" OnClick="btnGo_Click" />
第<asp:DropDownList ID="ddl_page" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddl_page_SelectedIndexChanged" />页
<asp:Label ID="labOf" runat="server" Text="共" /><asp:Label ID="lblTotal" runat="server" />页
