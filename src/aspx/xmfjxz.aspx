<%@ Page Language="C#" Inherits="selraria.pagebase" %>
<%
    string f = System.IO.Path.GetFullPath(Server.MapPath(Request.QueryString["file"]));
    if (f.StartsWith(System.IO.Path.GetFullPath(Server.MapPath("~/upfile/"))) && System.IO.File.Exists(f))
    {
        Response.ContentType = "application/octet-stream";
        Response.AppendHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(System.IO.Path.GetFileName(f)));
        Response.WriteFile(f);
        Response.End();
    }
    else Response.StatusCode = 404;
%>
