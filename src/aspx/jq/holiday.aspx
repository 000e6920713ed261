<%@ Page Language="C#" Inherits="selraria.aspx.jq.holiday" %>
