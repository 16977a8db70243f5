<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belririo.AML.Web.ListSubscriptionSettings" %>
<%@ Register TagPrefix="aml" TagName="Header" Src="~/Header.ascx" %>
<%@ Register TagPrefix="aml" TagName="Footer" Src="~/Footer.ascx" %>
<%@ Register TagPrefix="bel" Namespace="Belririo.Web.UI.WebControls" Assembly="Belririo.Web.UI.WebControls" %>
<!DOCTYPE html>
<html>
<head><title>List subscription settings</title></head>
<body>
<form id="Form1" runat="server">
<aml:Header id="Header1" runat="server" />
<h2>List subscription settings</h2>
<p>List <b><%= HttpUtility.HtmlEncode(Ln) %></b></p>
<bel:ConditionalPlaceHolder id="Help99" runat="server"><div class="help">Who may subscribe, change and unsubscribe, and who may read and post.</div></bel:ConditionalPlaceHolder>
<bel:ConditionalPlaceHolder id="Disabled4" runat="server"><div class="help">Not available.</div></bel:ConditionalPlaceHolder>
<bel:ConditionalPlaceHolder id="Disabled5" runat="server"><div class="help">Not available.</div></bel:ConditionalPlaceHolder>
<table>
<tr><td>E-mail (new list):</td><td><asp:TextBox id="EmailAddress" runat="server" /><bel:ConditionalPlaceHolder id="Help20b" runat="server"><div class="help">The address of a list that does not exist yet.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Supervisor:</td><td><asp:TextBox id="Supervisor" runat="server" /><bel:ConditionalPlaceHolder id="Help21" runat="server"><div class="help">Shown for a new list.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Who may subscribe:</td><td><asp:RadioButtonList id="AllowToSubscribe" runat="server">
	<asp:ListItem>Supervisor only</asp:ListItem>
	<asp:ListItem>Anybody, with a moderator's approval</asp:ListItem>
	<asp:ListItem>Anybody</asp:ListItem>
	<asp:ListItem>Moderators</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help24" runat="server"><div class="help">Who may subscribe to the list.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Subscription authentication:</td><td><asp:RadioButtonList id="SubscriptionAuthorizationRequired" runat="server">
	<asp:ListItem>S/MIME signature</asp:ListItem>
	<asp:ListItem>E-mail address</asp:ListItem>
	<asp:ListItem>Confirmation code</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help26" runat="server"><div class="help">How a subscriber proves the address.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Welcome message:</td><td><asp:RadioButtonList id="WelcomeMode" runat="server">
	<asp:ListItem>Send</asp:ListItem>
	<asp:ListItem>Do not send</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help27b" runat="server"><div class="help">Whether new members get the welcome message.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Who may change a subscription:</td><td><asp:RadioButtonList id="AllowToChangeSubscription" runat="server">
	<asp:ListItem>Supervisor only</asp:ListItem>
	<asp:ListItem>Anybody, with a moderator's approval</asp:ListItem>
	<asp:ListItem>Anybody</asp:ListItem>
	<asp:ListItem>Moderators</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help28" runat="server"><div class="help">Who may change delivery settings by mail.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Change authentication:</td><td><asp:RadioButtonList id="ChangeSubscriptionAuthorizationRequired" runat="server">
	<asp:ListItem>S/MIME signature</asp:ListItem>
	<asp:ListItem>E-mail address</asp:ListItem>
	<asp:ListItem>Confirmation code</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help29" runat="server"><div class="help">How a member proves a change.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Report changes:</td><td><asp:RadioButtonList id="ReportChangesMode" runat="server">
	<asp:ListItem>Send</asp:ListItem>
	<asp:ListItem>Do not send</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help31" runat="server"><div class="help">Whether a change is reported to the member.</div></bel:ConditionalPlaceHolder>
</td></tr>
</table>
<asp:Button id="Button1" runat="server" Text="Save" />
<table>
<tr><td>Who may unsubscribe:</td><td><asp:RadioButtonList id="AllowToUnsubscribe" runat="server">
	<asp:ListItem>Supervisor only</asp:ListItem>
	<asp:ListItem>Anybody, with a moderator's approval</asp:ListItem>
	<asp:ListItem>Anybody</asp:ListItem>
	<asp:ListItem>Moderators</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help32b" runat="server"><div class="help">Who may leave the list.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Unsubscription authentication:</td><td><asp:RadioButtonList id="UnsubscriptionAuthorizationRequired" runat="server">
	<asp:ListItem>S/MIME signature</asp:ListItem>
	<asp:ListItem>E-mail address</asp:ListItem>
	<asp:ListItem>Confirmation code</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help33" runat="server"><div class="help">How a member proves leaving.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Goodbye message:</td><td><asp:RadioButtonList id="GoodbyeMode" runat="server">
	<asp:ListItem>Send</asp:ListItem>
	<asp:ListItem>Do not send</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help34" runat="server"><div class="help">Whether leaving members get the goodbye message.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Public:</td><td><asp:CheckBox id="Public" runat="server" Text="Show the list on the public list page" /><bel:ConditionalPlaceHolder id="Help36" runat="server"><div class="help">Public lists are shown to everybody.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Who may read the archive:</td><td><asp:RadioButtonList id="CanReadArchive" runat="server">
	<asp:ListItem>Nobody (the administrator only)</asp:ListItem>
	<asp:ListItem>Moderators</asp:ListItem>
	<asp:ListItem>Members</asp:ListItem>
	<asp:ListItem>Anyone</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help37b" runat="server"><div class="help">Who may get old messages.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Show senders:</td><td><asp:CheckBox id="ShowSendersEmail" runat="server" Text="Show the senders' e-mail addresses" /><bel:ConditionalPlaceHolder id="Help38" runat="server"><div class="help">Whether the members see who posted.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Who may see the members:</td><td><asp:RadioButtonList id="CanAccessSubscribers" runat="server">
	<asp:ListItem>Nobody (the administrator only)</asp:ListItem>
	<asp:ListItem>Moderators</asp:ListItem>
	<asp:ListItem>Members</asp:ListItem>
	<asp:ListItem>Anyone</asp:ListItem>
	<asp:ListItem>The supervisor</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help39" runat="server"><div class="help">Who may get the list of members.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Who may post:</td><td><asp:RadioButtonList id="CanPost" runat="server">
	<asp:ListItem>Nobody (the administrator only)</asp:ListItem>
	<asp:ListItem>Moderators</asp:ListItem>
	<asp:ListItem>Members</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help39b" runat="server"><div class="help">Who may send messages to the list.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Author authentication:</td><td><asp:RadioButtonList id="AuthorAuthentication" runat="server">
	<asp:ListItem>None</asp:ListItem>
	<asp:ListItem>S/MIME signature</asp:ListItem>
	<asp:ListItem>E-mail address</asp:ListItem>
	<asp:ListItem>Confirmation code</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help40" runat="server"><div class="help">How the author of a message proves the address.</div></bel:ConditionalPlaceHolder>
<bel:ConditionalPlaceHolder id="Help41" runat="server"><div class="help">A stronger method also passes.</div></bel:ConditionalPlaceHolder>
</td></tr>
</table>
<bel:ConditionalPlaceHolder id="Help41b" runat="server"><div class="help">Save stores the settings.</div></bel:ConditionalPlaceHolder>
<bel:ConditionalPlaceHolder id="Help42" runat="server"><div class="help">Settings left unselected stay as they are.</div></bel:ConditionalPlaceHolder>
<bel:ConditionalPlaceHolder id="Help43" runat="server"><div class="help">The list settings are on the Settings page.</div></bel:ConditionalPlaceHolder>
<asp:Button id="Button2" runat="server" Text="Save" /> <asp:Button id="Save" runat="server" Text="Save" />
<aml:Footer id="Footer1" runat="server" />
</form>
</body>
</html>
