<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belririo.AML.Web.ListInfo" %>
<%@ Register TagPrefix="aml" TagName="Header" Src="~/Header.ascx" %>
<%@ Register TagPrefix="aml" TagName="Footer" Src="~/Footer.ascx" %>
<%@ Register TagPrefix="bel" Namespace="Belririo.Web.UI.WebControls" Assembly="Belririo.Web.UI.WebControls" %>
<!DOCTYPE html>
<html>
<head><title>List info</title></head>
<body>
<form id="Form1" runat="server">
<aml:Header id="Header1" runat="server" />
<h2>List info</h2>
<table>
<tr><td>E-mail:</td><td><%= HttpUtility.HtmlEncode(ListEmail) %></td></tr>
<tr><td>Name:</td><td><%= HttpUtility.HtmlEncode(ListName) %></td></tr>
<tr><td>Description:</td><td><%= HttpUtility.HtmlEncode(ListShortDescription) %></td></tr>
<tr><td>Long description:</td><td><%= HttpUtility.HtmlEncode(ListLongDescription) %></td></tr>
<tr><td>Supervisor:</td><td><%= HttpUtility.HtmlEncode(ListSupervisor) %></td></tr>
<tr><td>Character set:</td><td><%= HttpUtility.HtmlEncode(ListCharset) %></td></tr>
</table>
<bel:ConditionalPlaceHolder id="Help1" runat="server"><div class="help">Send a message to the list's e-mail address to post to it.</div></bel:ConditionalPlaceHolder>
<aml:Footer id="Footer1" runat="server" />
</form>
</body>
</html>
