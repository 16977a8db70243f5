<%@ Page Language="C#" AutoEventWireup="false" EnableEventValidation="false" Inherits="Belririo.AML.Web.ListSettings" %>
<%@ Register TagPrefix="aml" TagName="Header" Src="~/Header.ascx" %>
<%@ Register TagPrefix="aml" TagName="Footer" Src="~/Footer.ascx" %>
<%@ Register TagPrefix="bel" Namespace="Belririo.Web.UI.WebControls" Assembly="Belririo.Web.UI.WebControls" %>
<%@ Register TagPrefix="aml" TagName="CodePages" Src="~/CodePages.ascx" %>
<!DOCTYPE html>
<html>
<head><title>List settings</title></head>
<body>
<form id="Form1" runat="server">
<aml:Header id="Header1" runat="server" />
<h2>List settings</h2>
<p>List <b><%= HttpUtility.HtmlEncode(Ln) %></b></p>
<bel:ConditionalPlaceHolder id="Help99" runat="server"><div class="help">Settings of one list. The default list's settings are the start for new lists.</div></bel:ConditionalPlaceHolder>
<bel:ConditionalPlaceHolder id="Disabled1" runat="server"><div class="help">Not available.</div></bel:ConditionalPlaceHolder>
<bel:ConditionalPlaceHolder id="Disabled2" runat="server"><div class="help">Not available.</div></bel:ConditionalPlaceHolder>
<bel:ConditionalPlaceHolder id="Disabled3" runat="server"><div class="help">Not available.</div></bel:ConditionalPlaceHolder>
<bel:ConditionalPlaceHolder id="Disabled6" runat="server"><div class="help">Not available.</div></bel:ConditionalPlaceHolder>
<bel:ConditionalPlaceHolder id="Disabled7" runat="server"><div class="help">Not available.</div></bel:ConditionalPlaceHolder>
<table>
<tr><td>E-mail:</td><td><asp:TextBox id="EmailAddress" runat="server" /><asp:PlaceHolder id="ErrorInEmail" runat="server" Visible="false"> The e-mail address is not valid or is used already.</asp:PlaceHolder>
<bel:ConditionalPlaceHolder id="Help1" runat="server"><div class="help">The address members post to.</div></bel:ConditionalPlaceHolder>
</td></tr>
</table>
<bel:ConditionalPlaceHolder id="DL1" runat="server">
<table>
<tr><td>Name:</td><td><asp:TextBox id="Name" runat="server" /><bel:ConditionalPlaceHolder id="Help3" runat="server"><div class="help">The list's name.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Description:</td><td><asp:TextBox id="ShortDescription" runat="server" Columns="60" /><bel:ConditionalPlaceHolder id="Help4" runat="server"><div class="help">One line about the list.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Long description:</td><td><asp:TextBox id="LongDescription" runat="server" TextMode="MultiLine" Rows="5" Columns="60" /><bel:ConditionalPlaceHolder id="Help5" runat="server"><div class="help">What the list is about.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Supervisor:</td><td><asp:TextBox id="Supervisor" runat="server" /><bel:ConditionalPlaceHolder id="Help5b" runat="server"><div class="help">E-mail address of the member who runs the list.</div></bel:ConditionalPlaceHolder>
</td></tr>
</table>
</bel:ConditionalPlaceHolder>
<table>
<tr><td>Messages come from:</td><td><asp:RadioButtonList id="MessageSource" runat="server">
	<asp:ListItem>The mail server's pickup folder</asp:ListItem>
	<asp:ListItem>The list's POP3 account</asp:ListItem>
	<asp:ListItem>The web pages only</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help6" runat="server"><div class="help">Where the list gets its messages.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Confirmation codes:</td><td><asp:CheckBox id="InsertConfirmationCodes" runat="server" Text="Insert confirmation codes" /><bel:ConditionalPlaceHolder id="Help8" runat="server"><div class="help">Puts codes into the mails that confirm commands.</div></bel:ConditionalPlaceHolder>
</td></tr>
</table>
<bel:ConditionalPlaceHolder id="DL2" runat="server">
<table>
<tr><td>POP3 server:</td><td><asp:TextBox id="POP3Host" runat="server" /><bel:ConditionalPlaceHolder id="Help8b" runat="server"><div class="help">The POP3 account of the list.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>POP3 user:</td><td><asp:TextBox id="POP3User" runat="server" /><bel:ConditionalPlaceHolder id="Help9" runat="server"><div class="help">Login of the POP3 account.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>POP3 password:</td><td><asp:TextBox id="POP3Pass" runat="server" TextMode="Password" /><bel:ConditionalPlaceHolder id="Help10" runat="server"><div class="help">Left empty, the password stays as it is.</div></bel:ConditionalPlaceHolder>
</td></tr>
</table>
</bel:ConditionalPlaceHolder>
<table>
<tr><td>Character set:</td><td><aml:CodePages id="Charset" runat="server" /><bel:ConditionalPlaceHolder id="Help11" runat="server"><div class="help">The character set of the list's mails.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Errors POP3 server:</td><td><asp:TextBox id="ErrorsPOP3Host" runat="server" /><bel:ConditionalPlaceHolder id="Help12" runat="server"><div class="help">The POP3 account that gets the returned mails.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Errors POP3 user:</td><td><asp:TextBox id="ErrorsPOP3User" runat="server" /><bel:ConditionalPlaceHolder id="Help12b" runat="server"><div class="help">Login of that account.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Errors POP3 password:</td><td><asp:TextBox id="ErrorsPOP3Pass" runat="server" TextMode="Password" /><bel:ConditionalPlaceHolder id="Help13" runat="server"><div class="help">Left empty, the password stays as it is.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>From:</td><td><asp:RadioButtonList id="FromField" runat="server">
	<asp:ListItem>The list</asp:ListItem>
	<asp:ListItem>The sender</asp:ListItem>
	<asp:ListItem>The server</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help14" runat="server"><div class="help">The From: field of the mails the list sends.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Reply to:</td><td><asp:RadioButtonList id="ReplyToField" runat="server">
	<asp:ListItem>The list</asp:ListItem>
	<asp:ListItem>Not set</asp:ListItem>
	<asp:ListItem>The sender</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help15" runat="server"><div class="help">The Reply-To: field of the mails the list sends.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Signing:</td><td><asp:RadioButtonList id="Signing" runat="server">
	<asp:ListItem>Never</asp:ListItem>
	<asp:ListItem>If the sender signed</asp:ListItem>
	<asp:ListItem>If possible</asp:ListItem>
	<asp:ListItem>Always</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help15b" runat="server"><div class="help">When the list signs its mails.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Encrypting:</td><td><asp:RadioButtonList id="Encrypting" runat="server">
	<asp:ListItem>Never</asp:ListItem>
	<asp:ListItem>Always</asp:ListItem>
	<asp:ListItem>If possible</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help16" runat="server"><div class="help">When the list encrypts its mails.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Approval timeout (hours):</td><td><asp:TextBox id="ApprovalTimeout" runat="server" /><bel:ConditionalPlaceHolder id="Help17" runat="server"><div class="help">How long a message waits for approval.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Safe extensions:</td><td><asp:TextBox id="SafeExtensions" runat="server" /><bel:ConditionalPlaceHolder id="Help18" runat="server"><div class="help">Attachment extensions that are always allowed, comma separated.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Largest mail (kB):</td><td><asp:TextBox id="MaxMailSize" runat="server" /><bel:ConditionalPlaceHolder id="Help19" runat="server"><div class="help">Larger mails are refused.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Forbidden extensions:</td><td><asp:TextBox id="ForbiddenExtensions" runat="server" /><bel:ConditionalPlaceHolder id="Help20" runat="server"><div class="help">Attachment extensions that are refused, comma separated.</div></bel:ConditionalPlaceHolder>
</td></tr>
</table>
<asp:Button id="Button1" runat="server" Text="Save" />
<table>
<tr><td>Moderation:</td><td><asp:RadioButtonList id="ModerationMode" runat="server">
	<asp:ListItem>Not moderated</asp:ListItem>
	<asp:ListItem>Moderated</asp:ListItem>
	<asp:ListItem>The first messages are moderated</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help45" runat="server"><div class="help">Whether moderators approve the messages.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Moderated messages:</td><td><asp:TextBox id="ModeratedMessages" runat="server" /><bel:ConditionalPlaceHolder id="Help45b" runat="server"><div class="help">How many first messages of a member are moderated.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Counted:</td><td><asp:DropDownList id="ModeratedMessagesFrom" runat="server">
	<asp:ListItem>On this list</asp:ListItem>
	<asp:ListItem>On all lists</asp:ListItem>
</asp:DropDownList>
<bel:ConditionalPlaceHolder id="Help46" runat="server"><div class="help">Where the member's delivered messages are counted.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Moderator authentication:</td><td><asp:RadioButtonList id="ModerationAuthenticationRequired" runat="server">
	<asp:ListItem>E-mail address</asp:ListItem>
	<asp:ListItem>Confirmation code</asp:ListItem>
	<asp:ListItem>S/MIME signature</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help47" runat="server"><div class="help">How a moderator proves an approval.</div></bel:ConditionalPlaceHolder>
<bel:ConditionalPlaceHolder id="Help48" runat="server"><div class="help">A stronger method also passes.</div></bel:ConditionalPlaceHolder>
</td></tr>
</table>
<bel:ConditionalPlaceHolder id="Help50" runat="server"><div class="help">Save stores the settings.</div></bel:ConditionalPlaceHolder>
<bel:ConditionalPlaceHolder id="Help50b" runat="server"><div class="help">A new list goes on to its subscription settings.</div></bel:ConditionalPlaceHolder>
<bel:ConditionalPlaceHolder id="Help51" runat="server"><div class="help">A wrong e-mail address leaves everything unsaved.</div></bel:ConditionalPlaceHolder>
<bel:ConditionalPlaceHolder id="Help52" runat="server"><div class="help">The default list has no name, description or POP3 account.</div></bel:ConditionalPlaceHolder>
<asp:Button id="Button2" runat="server" Text="Save" /> <asp:Button id="Save" runat="server" Text="Save" />
<aml:Footer id="Footer1" runat="server" />
</form>
</body>
</html>
