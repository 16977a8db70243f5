<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belririo.AML.Web.DeleteList" %>
<%@ Register TagPrefix="aml" TagName="Header" Src="~/Header.ascx" %>
<%@ Register TagPrefix="aml" TagName="Footer" Src="~/Footer.ascx" %>
<%@ Register TagPrefix="bel" Namespace="Belririo.Web.UI.WebControls" Assembly="Belririo.Web.UI.WebControls" %>
<!DOCTYPE html>
<html>
<head><title>Delete list</title></head>
<body>
<form id="Form1" runat="server">
<aml:Header id="Header1" runat="server" />
<h2>Delete list</h2>
<p>Delete the list <b><asp:Label id="ListName" runat="server" /></b> with all its settings?</p>
<bel:ConditionalPlaceHolder id="Help1" runat="server"><div class="help">Only the administrator can delete a list. This cannot be undone.</div></bel:ConditionalPlaceHolder>
<p><a href="DeleteList.aspx?ID=<%= HttpUtility.UrlEncode(Request["ID"]) %>&amp;Delete=true">Delete <%= HttpUtility.HtmlEncode(Ln) %></a> | <a href="ListInfo.aspx?ID=<%= HttpUtility.UrlEncode(Request["ID"]) %>">Cancel</a></p>
<aml:Footer id="Footer1" runat="server" />
</form>
</body>
</html>
