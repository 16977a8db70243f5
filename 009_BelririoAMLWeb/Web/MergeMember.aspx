<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belririo.AML.Web.MergeMember" %>
<%@ Register TagPrefix="aml" TagName="Header" Src="~/Header.ascx" %>
<%@ Register TagPrefix="aml" TagName="Footer" Src="~/Footer.ascx" %>
<%@ Register TagPrefix="bel" Namespace="Belririo.Web.UI.WebControls" Assembly="Belririo.Web.UI.WebControls" %>
<!DOCTYPE html>
<html>
<head><title>Merge accounts</title></head>
<body>
<form id="Form1" runat="server">
<aml:Header id="Header1" runat="server" />
<h2>Merge accounts</h2>
<asp:PlaceHolder id="Red" runat="server"><p>Your own account.</p></asp:PlaceHolder>
<asp:PlaceHolder id="Brown" runat="server"><p>The account of <b><%= HttpUtility.HtmlEncode(MN) %></b>.</p></asp:PlaceHolder>
<bel:ConditionalPlaceHolder id="Help99" runat="server"><div class="help">Merging moves another account's addresses and subscriptions into this one.</div></bel:ConditionalPlaceHolder>
<p>This account: <asp:Label id="email1" runat="server" /></p>
<table>
<tr><td>E-mail of the other account:</td><td><asp:TextBox id="Mail" runat="server" /></td></tr>
<tr><td colspan="2"><bel:ConditionalPlaceHolder id="Conditionalplaceholder1" runat="server"><div class="help">Main e-mail address of the account to merge into <asp:Label id="email2" runat="server" />.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>Its password:</td><td><asp:TextBox id="Password" runat="server" TextMode="Password" /></td></tr>
<tr><td colspan="2"><bel:ConditionalPlaceHolder id="Conditionalplaceholder2" runat="server"><div class="help">The password of the other account.</div></bel:ConditionalPlaceHolder>
</td></tr>
</table>
<asp:Button id="Save" runat="server" Text="Merge" />
<bel:ConditionalPlaceHolder id="Help8" runat="server"><div class="help">The other account is removed after the merge.</div></bel:ConditionalPlaceHolder>
<asp:PlaceHolder id="DoneOk" runat="server" Visible="false"><p>The accounts were merged.</p></asp:PlaceHolder>
<bel:ConditionalPlaceHolder id="Help9" runat="server"><div class="help">Nothing is changed when the merge fails.</div></bel:ConditionalPlaceHolder>
<asp:PlaceHolder id="DoneErr" runat="server" Visible="false"><p>The accounts could not be merged: check the e-mail and the password.</p></asp:PlaceHolder>
<aml:Footer id="Footer1" runat="server" />
</form>
</body>
</html>
