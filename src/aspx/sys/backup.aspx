<%@ Page Language="C#" Inherits="selraria.aspx.sys.backup" %>
<%@ Register Src="~/modules/Pager.ascx" TagName="Pager" TagPrefix="uc1" %>
<html>
<head><title>数据备份</title><script type="text/javascript" src="../../js/common.js"></script></head>
<body>
<form id="Form1" runat="server">
<asp:Label ID="Label3" runat="server" Text="数据备份与恢复" /><br />
<asp:Label ID="Label1" runat="server" Text="文件名：" /><input id="pathTextBox" type="text" runat="server" /><asp:Label ID="Label2" runat="server" Text=".bak" />
<asp:Button ID="backupButton" runat="server" Text="备份" OnClick="backupButton_Click" />
<asp:Button ID="restoreButton" runat="server" Text="恢复" OnClick="restoreButton_Click" /><br />
<asp:Label ID="infoLabel" runat="server" /><input type="hidden" id="hd" runat="server" /><br />
<uc1:Pager ID="Pager1" runat="server" />
<asp:DataGrid ID="grdSQ" runat="server" AutoGenerateColumns="false" AllowPaging="true">
<PagerStyle Visible="false" />
<Columns>
<asp:BoundColumn HeaderText="序号" />
<asp:BoundColumn DataField="Name" HeaderText="文件名" />
<asp:BoundColumn DataField="Length" HeaderText="大小" />
<asp:BoundColumn DataField="LastWriteTime" HeaderText="时间" />
</Columns>
</asp:DataGrid>
</form>
<script type="text/javascript"><%=msg%></script>
</body>
</html>
