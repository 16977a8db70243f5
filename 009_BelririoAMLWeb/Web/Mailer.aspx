<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belririo.AML.Web.Mailer" %>
<%@ Register TagPrefix="aml" TagName="Header" Src="~/Header.ascx" %>
<%@ Register TagPrefix="aml" TagName="Footer" Src="~/Footer.ascx" %>
<%@ Register TagPrefix="bel" Namespace="Belririo.Web.UI.WebControls" Assembly="Belririo.Web.UI.WebControls" %>
<!DOCTYPE html>
<html>
<head><title>Send a message</title></head>
<body>
<form id="Form1" runat="server">
<aml:Header id="Header1" runat="server" />
<h2>Send a message</h2>
<table>
<tr><td>To (list e-mails, comma separated):</td><td><asp:TextBox id="MailTo" runat="server" Columns="60" /></td></tr>
<tr><td>Subject:</td><td><asp:TextBox id="Subject" runat="server" Columns="60" /></td></tr>
<tr><td>Text:</td><td><asp:TextBox id="Text" runat="server" TextMode="MultiLine" Rows="15" Columns="60" /></td></tr>
</table>
<asp:Button id="Save" runat="server" Text="Send" />
<asp:PlaceHolder id="DoneErr" runat="server" Visible="false"><p>Enter at least one list e-mail address.</p></asp:PlaceHolder>
<aml:Footer id="Footer1" runat="server" />
</form>
</body>
</html>
