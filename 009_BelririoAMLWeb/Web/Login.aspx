<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belririo.AML.Web.Login" %>
<%@ Register TagPrefix="aml" TagName="Header" Src="~/Header.ascx" %>
<%@ Register TagPrefix="aml" TagName="Footer" Src="~/Footer.ascx" %>
<%@ Register TagPrefix="bel" Namespace="Belririo.Web.UI.WebControls" Assembly="Belririo.Web.UI.WebControls" %>
<!DOCTYPE html>
<html>
<head><title>Log in</title></head>
<body>
<form id="Form1" runat="server">
<h2>Log in</h2>
<table>
<tr><td>E-mail:</td><td><asp:TextBox id="Email" runat="server" />
<asp:RequiredFieldValidator id="EmailRequiredValidator" runat="server" ControlToValidate="Email" ErrorMessage="Enter your e-mail address." /></td></tr>
<tr><td>Password:</td><td><asp:TextBox id="Password" runat="server" TextMode="Password" /></td></tr>
<tr><td></td><td><asp:CheckBox id="RememberEmail" runat="server" Text="Remember my e-mail address" /></td></tr>
<tr><td></td><td><asp:CheckBox id="RememberLoginInfo" runat="server" Text="Keep me logged in" /></td></tr>
<tr><td></td><td><asp:Button id="LogIn" runat="server" Text="Log in" /></td></tr>
</table>
<asp:Label id="Result" runat="server" Visible="false">The e-mail address or the password is wrong.</asp:Label>
</form>
</body>
</html>
