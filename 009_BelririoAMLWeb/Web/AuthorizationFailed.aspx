<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belririo.AML.Web.AuthorizationFailed" %>
<%@ Register TagPrefix="aml" TagName="Header" Src="~/Header.ascx" %>
<%@ Register TagPrefix="aml" TagName="Footer" Src="~/Footer.ascx" %>
<%@ Register TagPrefix="bel" Namespace="Belririo.Web.UI.WebControls" Assembly="Belririo.Web.UI.WebControls" %>
<%@ Register TagPrefix="aml" TagName="LoginInfo" Src="~/LoginInfo.ascx" %>
<!DOCTYPE html>
<html>
<head><title>Authorization failed</title></head>
<body>
<form id="Form1" runat="server">
<h2>Authorization failed</h2>
<aml:LoginInfo id="LoginInfo1" runat="server" />
<p>You are not allowed to see this page, or the member or list asked for does not exist.</p>
<p><a href="/Login.aspx">Log in</a> | <a href="/Lists.aspx">Lists</a></p>
</form>
</body>
</html>
