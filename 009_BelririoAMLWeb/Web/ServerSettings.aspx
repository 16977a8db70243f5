<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belririo.AML.Web.ServerSettings" %>
<%@ Register TagPrefix="aml" TagName="Header" Src="~/Header.ascx" %>
<%@ Register TagPrefix="aml" TagName="Footer" Src="~/Footer.ascx" %>
<%@ Register TagPrefix="bel" Namespace="Belririo.Web.UI.WebControls" Assembly="Belririo.Web.UI.WebControls" %>
<!DOCTYPE html>
<html>
<head><title>Server settings</title></head>
<body>
<form id="Form1" runat="server">
<aml:Header id="Header1" runat="server" />
<h2>Server settings</h2>
<bel:ConditionalPlaceHolder id="Help99" runat="server"><div class="help">Settings of the whole server.</div></bel:ConditionalPlaceHolder>
<table>
<tr><td>Version:</td><td><asp:Label id="Version" runat="server" /><bel:ConditionalPlaceHolder id="Help_1" runat="server"><div class="help">The version of the server.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Licence key:</td><td><asp:TextBox id="License" runat="server" Columns="60" /><br /><asp:Label id="Unregistered" runat="server">Unregistered: the server runs as a demo.</asp:Label><asp:PlaceHolder id="Registered" runat="server">Lists: <asp:Label id="ListsNum" runat="server" /> Members: <asp:Label id="MembersNum" runat="server" /> <asp:Label id="LicenseExceeded" runat="server" Visible="false">The licence is exceeded.</asp:Label></asp:PlaceHolder>
<bel:ConditionalPlaceHolder id="Help_100" runat="server"><div class="help">The licence key; an empty or wrong key leaves the server a demo.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Affiliation code:</td><td><asp:TextBox id="AffCode" runat="server" /><bel:ConditionalPlaceHolder id="Help40" runat="server"><div class="help">Shown in the page footer.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Display name:</td><td><asp:TextBox id="DisplayEmailName" runat="server" /><bel:ConditionalPlaceHolder id="Help0" runat="server"><div class="help">The name in the server's From: field.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Main e-mail address:</td><td><asp:TextBox id="MainEmailAddress" runat="server" /><bel:ConditionalPlaceHolder id="Help1" runat="server"><div class="help">The server's own address.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Host name:</td><td><asp:TextBox id="HostName" runat="server" /><bel:ConditionalPlaceHolder id="Help16" runat="server"><div class="help">The host name of this server.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>POP3 server:</td><td><asp:TextBox id="POP3Server" runat="server" /><bel:ConditionalPlaceHolder id="Help_97" runat="server"><div class="help">The server's POP3 account for commands.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>POP3 user:</td><td><asp:TextBox id="POP3User" runat="server" /><bel:ConditionalPlaceHolder id="Help_98" runat="server"><div class="help">Login of that account.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>POP3 password:</td><td><asp:TextBox id="POP3Password" runat="server" /><bel:ConditionalPlaceHolder id="Help_99" runat="server"><div class="help">Left empty, the password stays as it is.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Signing key:</td><td><asp:PlaceHolder id="PrivateKeyOK" runat="server">The signing key is OK.</asp:PlaceHolder>
<asp:PlaceHolder id="PrivateKeyErr" runat="server">There is no usable signing key.</asp:PlaceHolder>
 SSL: <asp:PlaceHolder id="SLLKeyOk" runat="server">The SSL key is OK.</asp:PlaceHolder>
<asp:PlaceHolder id="SLLKeyErr" runat="server">There is no usable SSL key.</asp:PlaceHolder>
<asp:TextBox id="PrivateKeyPath" runat="server" Visible="false" /><bel:ConditionalPlaceHolder id="Help2" runat="server"><div class="help">The keys are in the server's folder.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Sign outgoing messages:</td><td><asp:RadioButtonList id="SigningOutgoingMessages" runat="server">
	<asp:ListItem>Always</asp:ListItem>
	<asp:ListItem>Never</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help5" runat="server"><div class="help">Whether the server signs its reports.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Encrypt outgoing messages:</td><td><asp:RadioButtonList id="EncryptOutgoingMessages" runat="server">
	<asp:ListItem>Never</asp:ListItem>
	<asp:ListItem>If possible</asp:ListItem>
	<asp:ListItem>Always</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help3" runat="server"><div class="help">Whether the server encrypts its reports.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Direct access:</td><td><asp:CheckBox id="DirectAccess" runat="server" Text="Allow access from the Internet" /><bel:ConditionalPlaceHolder id="Help4" runat="server"><div class="help">Otherwise only this machine reaches the pages.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Web ports:</td><td><asp:TextBox id="WebPorts" runat="server" /><bel:ConditionalPlaceHolder id="Help7" runat="server"><div class="help">HTTP ports, comma separated.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Web SSL ports:</td><td><asp:TextBox id="WebPortsHTTPS" runat="server" /><bel:ConditionalPlaceHolder id="Help6" runat="server"><div class="help">HTTPS ports, comma separated.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Use another web server:</td><td><asp:CheckBox id="UseIISWeb" runat="server" Text="The pages are served by another web server" /><bel:ConditionalPlaceHolder id="Help14" runat="server"><div class="help">Then the internal web server is not started.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Web root:</td><td><asp:TextBox id="WebRootDir" runat="server" /><bel:ConditionalPlaceHolder id="Help8" runat="server"><div class="help">The folder of the pages.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Web address:</td><td><asp:TextBox id="WebURLRoot" runat="server" /><bel:ConditionalPlaceHolder id="Help9" runat="server"><div class="help">The address of the pages in mails.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Use the mail server's pickup folder:</td><td><asp:CheckBox id="UseIISSMTP" runat="server" Text="Use the pickup folder" /><bel:ConditionalPlaceHolder id="Help10" runat="server"><div class="help">The mail server drops incoming mails there.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Pickup folder:</td><td><asp:TextBox id="SMTPPickupDir" runat="server" /><bel:ConditionalPlaceHolder id="Help11" runat="server"><div class="help">Folder of the incoming mails.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Error folder:</td><td><asp:TextBox id="SMTPErrorDir" runat="server" /><bel:ConditionalPlaceHolder id="Help12" runat="server"><div class="help">Folder of the mails that could not be read.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Outgoing IP address:</td><td><asp:TextBox id="SMTPIPToUse" runat="server" /><bel:ConditionalPlaceHolder id="Help13" runat="server"><div class="help">Empty for any.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Backup:</td><td><asp:DropDownList id="BackupDay" runat="server">
	<asp:ListItem>Never</asp:ListItem>
	<asp:ListItem>Daily</asp:ListItem>
	<asp:ListItem>Monday</asp:ListItem>
	<asp:ListItem>Tuesday</asp:ListItem>
	<asp:ListItem>Wednesday</asp:ListItem>
	<asp:ListItem>Thursday</asp:ListItem>
	<asp:ListItem>Friday</asp:ListItem>
	<asp:ListItem>Saturday</asp:ListItem>
	<asp:ListItem>Sunday</asp:ListItem>
</asp:DropDownList>
 at <asp:DropDownList id="BackupTime" runat="server">
	<asp:ListItem>0:00</asp:ListItem>
	<asp:ListItem>1:00</asp:ListItem>
	<asp:ListItem>2:00</asp:ListItem>
	<asp:ListItem>3:00</asp:ListItem>
	<asp:ListItem>4:00</asp:ListItem>
	<asp:ListItem>5:00</asp:ListItem>
	<asp:ListItem>6:00</asp:ListItem>
	<asp:ListItem>7:00</asp:ListItem>
	<asp:ListItem>8:00</asp:ListItem>
	<asp:ListItem>9:00</asp:ListItem>
	<asp:ListItem>10:00</asp:ListItem>
	<asp:ListItem>11:00</asp:ListItem>
	<asp:ListItem>12:00</asp:ListItem>
	<asp:ListItem>13:00</asp:ListItem>
	<asp:ListItem>14:00</asp:ListItem>
	<asp:ListItem>15:00</asp:ListItem>
	<asp:ListItem>16:00</asp:ListItem>
	<asp:ListItem>17:00</asp:ListItem>
	<asp:ListItem>18:00</asp:ListItem>
	<asp:ListItem>19:00</asp:ListItem>
	<asp:ListItem>20:00</asp:ListItem>
	<asp:ListItem>21:00</asp:ListItem>
	<asp:ListItem>22:00</asp:ListItem>
	<asp:ListItem>23:00</asp:ListItem>
</asp:DropDownList>
<bel:ConditionalPlaceHolder id="Help30" runat="server"><div class="help">When the tables are backed up.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Backup folder:</td><td><asp:TextBox id="BackupDir" runat="server" /><bel:ConditionalPlaceHolder id="Help31" runat="server"><div class="help">Where the backups go.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Trusted certificates:</td><td><asp:TextBox id="TrustedCertificates" runat="server" TextMode="MultiLine" Rows="5" Columns="60" ReadOnly="true" /><bel:ConditionalPlaceHolder id="Help15" runat="server"><div class="help">Certificates the server trusts.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Remember the login:</td><td><asp:RadioButtonList id="AllowRemeberLogin" runat="server">
	<asp:ListItem>The e-mail address</asp:ListItem>
	<asp:ListItem>The e-mail address and the password</asp:ListItem>
	<asp:ListItem>Never</asp:ListItem>
</asp:RadioButtonList>
</td></tr>
<tr><td>Lists on a member's subscription page:</td><td><asp:RadioButtonList id="DisplayedLists" runat="server">
	<asp:ListItem>The subscribed lists</asp:ListItem>
	<asp:ListItem>All lists</asp:ListItem>
</asp:RadioButtonList>
</td></tr>
</table>
<asp:Button id="Save" runat="server" Text="Save" />
<aml:Footer id="Footer1" runat="server" />
</form>
</body>
</html>
