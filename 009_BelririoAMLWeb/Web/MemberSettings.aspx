<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belririo.AML.Web.MemberSettings" %>
<%@ Register TagPrefix="aml" TagName="Header" Src="~/Header.ascx" %>
<%@ Register TagPrefix="aml" TagName="Footer" Src="~/Footer.ascx" %>
<%@ Register TagPrefix="bel" Namespace="Belririo.Web.UI.WebControls" Assembly="Belririo.Web.UI.WebControls" %>
<!DOCTYPE html>
<html>
<head><title>Member settings</title></head>
<body>
<form id="Form1" runat="server">
<aml:Header id="Header1" runat="server" />
<h2>Member settings</h2>
<bel:ConditionalPlaceHolder id="Red" runat="server"><div class="help"><p>These are your own settings.</p></div></bel:ConditionalPlaceHolder>
<bel:ConditionalPlaceHolder id="Brown" runat="server"><div class="help"><p>These are the settings of <b><%= HttpUtility.HtmlEncode(MN) %></b>.</p></div></bel:ConditionalPlaceHolder>
<bel:ConditionalPlaceHolder id="Help99" runat="server"><div class="help">Settings that apply to every list the member is subscribed to.</div></bel:ConditionalPlaceHolder>
<table>
<tr><td>Main e-mail:</td><td><asp:TextBox id="PrimaryEmail" runat="server" /> <asp:PlaceHolder id="ErrorPriMail" runat="server" Visible="false">Failures: <asp:Label id="FailPri" runat="server" />, last on <asp:Label id="DatePri" runat="server" /></asp:PlaceHolder></td></tr>
<tr><td colspan="2"><bel:ConditionalPlaceHolder id="Help1" runat="server"><div class="help">The address that receives the messages and is used to log in.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Other e-mail 1:</td><td><asp:TextBox id="SecondaryEmail1" runat="server" /> <asp:PlaceHolder id="ErrorSecMail1" runat="server" Visible="false">Failures: <asp:Label id="Fail1" runat="server" />, last on <asp:Label id="Date1" runat="server" /></asp:PlaceHolder></td></tr>
<tr><td>Other e-mail 2:</td><td><asp:TextBox id="SecondaryEmail2" runat="server" /> <asp:PlaceHolder id="ErrorSecMail2" runat="server" Visible="false">Failures: <asp:Label id="Fail2" runat="server" />, last on <asp:Label id="Date2" runat="server" /></asp:PlaceHolder></td></tr>
<tr><td>Other e-mail 3:</td><td><asp:TextBox id="SecondaryEmail3" runat="server" /> <asp:PlaceHolder id="ErrorSecMail3" runat="server" Visible="false">Failures: <asp:Label id="Fail3" runat="server" />, last on <asp:Label id="Date3" runat="server" /></asp:PlaceHolder></td></tr>
<tr><td>Other e-mail 4:</td><td><asp:TextBox id="SecondaryEmail4" runat="server" /> <asp:PlaceHolder id="ErrorSecMail4" runat="server" Visible="false">Failures: <asp:Label id="Fail4" runat="server" />, last on <asp:Label id="Date4" runat="server" /></asp:PlaceHolder></td></tr>
<tr><td>Other e-mail 5:</td><td><asp:TextBox id="SecondaryEmail5" runat="server" /> <asp:PlaceHolder id="ErrorSecMail5" runat="server" Visible="false">Failures: <asp:Label id="Fail5" runat="server" />, last on <asp:Label id="Date5" runat="server" /></asp:PlaceHolder></td></tr>
<tr><td colspan="2"><bel:ConditionalPlaceHolder id="Help2" runat="server"><div class="help">Other addresses the member may post from.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Full name:</td><td><asp:TextBox id="FullName" runat="server" /></td></tr>
<tr><td colspan="2"><bel:ConditionalPlaceHolder id="Conditionalplaceholder1" runat="server"><div class="help">The name shown with the member's messages.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Aggregated messages:</td><td><asp:RadioButtonList id="MsgAggrMod" runat="server">
	<asp:ListItem>Continuous text</asp:ListItem>
	<asp:ListItem>MIME parts</asp:ListItem>
	<asp:ListItem>Both</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help3" runat="server"><div class="help">How several messages are put into one mail.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Adaptive frequency:</td><td><asp:DropDownList id="AdaptiveFrequency" runat="server">
	<asp:ListItem>1 minute</asp:ListItem>
	<asp:ListItem>2 minutes</asp:ListItem>
	<asp:ListItem>5 minutes</asp:ListItem>
	<asp:ListItem>10 minutes</asp:ListItem>
	<asp:ListItem>20 minutes</asp:ListItem>
	<asp:ListItem>1 hour</asp:ListItem>
	<asp:ListItem>2 hours</asp:ListItem>
	<asp:ListItem>6 hours</asp:ListItem>
	<asp:ListItem>12 hours</asp:ListItem>
	<asp:ListItem>1 day</asp:ListItem>
	<asp:ListItem>2 days</asp:ListItem>
	<asp:ListItem>3 days</asp:ListItem>
	<asp:ListItem>4 days</asp:ListItem>
	<asp:ListItem>1 week</asp:ListItem>
	<asp:ListItem>2 weeks</asp:ListItem>
</asp:DropDownList>
<bel:ConditionalPlaceHolder id="Help4" runat="server"><div class="help">The shortest time between two mails in adaptive delivery.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Self moderation:</td><td><asp:CheckBox id="RequiredSelfModeratedMessages" runat="server" Text="Confirm my own messages before they go out" /><bel:ConditionalPlaceHolder id="Help5" runat="server"><div class="help">Each message must be confirmed by its sender.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Successful posts:</td><td><asp:TextBox id="Succesfull" runat="server" ReadOnly="true" /><asp:RangeValidator id="RangeValidator1" runat="server" ControlToValidate="Succesfull" Type="Integer" MinimumValue="0" MaximumValue="2147483647" ErrorMessage="Not a number" /><bel:ConditionalPlaceHolder id="Help6" runat="server"><div class="help">Messages of this member that were delivered.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Format:</td><td><asp:RadioButtonList id="SendFormat" runat="server">
	<asp:ListItem>Text</asp:ListItem>
	<asp:ListItem>HTML</asp:ListItem>
	<asp:ListItem>Both (text and HTML)</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help7" runat="server"><div class="help">The format of the mails sent to the member.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Images:</td><td><asp:RadioButtonList id="SendImageOption" runat="server">
	<asp:ListItem>Embedded</asp:ListItem>
	<asp:ListItem>No images</asp:ListItem>
	<asp:ListItem>As links</asp:ListItem>
	<asp:ListItem>Any</asp:ListItem>
</asp:RadioButtonList>
<bel:ConditionalPlaceHolder id="Help8" runat="server"><div class="help">How images of HTML messages are sent.</div></bel:ConditionalPlaceHolder>
</td></tr>
</table>
<bel:ConditionalPlaceHolder id="DM1" runat="server"><div class="picture"><p>Picture: <asp:PlaceHolder id="MembersPictureExist" runat="server"><asp:Image id="MembersPicture" runat="server" /></asp:PlaceHolder> <a href="MemberUploadPicture.aspx?ID=<%= HttpUtility.UrlEncode(Request["ID"]) %>">Upload a picture</a></p></div></bel:ConditionalPlaceHolder>
<bel:ConditionalPlaceHolder id="DM2" runat="server"><div class="picture"><p>Signature: <asp:PlaceHolder id="MembersSignatureExist" runat="server"><asp:Image id="MembersSignature" runat="server" /></asp:PlaceHolder> <a href="MemberUploadPicture.aspx?imgtype=sign&amp;ID=<%= HttpUtility.UrlEncode(Request["ID"]) %>">Upload a signature</a></p></div></bel:ConditionalPlaceHolder>
<bel:ConditionalPlaceHolder id="Help9" runat="server"><div class="help">Save stores the settings.</div></bel:ConditionalPlaceHolder>
<bel:ConditionalPlaceHolder id="Conditionalplaceholder2" runat="server"><div class="help">Empty other e-mail fields remove those addresses.</div></bel:ConditionalPlaceHolder>
<asp:Button id="Save" runat="server" Text="Save" />
<aml:Footer id="Footer1" runat="server" />
</form>
</body>
</html>
