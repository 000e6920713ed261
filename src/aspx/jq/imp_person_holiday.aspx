<%@ Page Language="C#" Inherits="selraria.aspx.jq.imp_person_holiday" %>
<html>
<head><title>员工假期导入</title></head>
<body>
<form id="form1" runat="server" enctype="multipart/form-data">
<asp:Label ID="Label1" runat="server" Text="Excel文件(工作表Sheet1，列：工号,姓名,年度,假期名称,天数,次数,已用天数,已用次数,开始日期,结束日期)：" /><br />
<input type="file" id="fileup" runat="server" />
<asp:Button ID="btn_imp" runat="server" Text="导入" OnClick="btn_imp_Click" />
<asp:Button ID="Button1" runat="server" Text="关闭" OnClientClick="window.top.close();return false;" />
<asp:HyperLink ID="HyperLink1" runat="server" /><br />
年度：<input type="text" id="nian" /><input type="button" value="生成年休假" onclick="nxj()" />
</form>
<script type="text/javascript">
function nxj() {
    var x = new XMLHttpRequest();
    x.open('GET', 'holiday.aspx?method=nxj&nian=' + encodeURIComponent(document.getElementById('nian').value), true);
    x.onload = function () { alert(JSON.parse(x.responseText).msg); };
    x.send();
}
</script>
</body>
</html>
