<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belririo.AML.Web.MemberPassword" %>
<%@ Register TagPrefix="aml" TagName="Header" Src="~/Header.ascx" %>
<%@ Register TagPrefix="aml" TagName="Footer" Src="~/Footer.ascx" %>
<%@ Register TagPrefix="bel" Namespace="Belririo.Web.UI.WebControls" Assembly="Belririo.Web.UI.WebControls" %>
<!DOCTYPE html>
<html>
<head><title>Password</title></head>
<body>
<form id="Form1" runat="server">
<aml:Header id="Header1" runat="server" />
<h2>Password</h2>
<p>Member: <b><%= HttpUtility.HtmlEncode(MN) %></b></p>
<bel:ConditionalPlaceHolder id="Help99" runat="server"><div class="help">Change the password used to log in to these pages.</div></bel:ConditionalPlaceHolder>

<table>
<tr><td>Old password:</td><td><asp:TextBox id="OldPasswd" runat="server" TextMode="Password" /></td></tr>
<tr><td colspan="2"><bel:ConditionalPlaceHolder id="Help1" runat="server"><div class="help">The administrator may leave the old password empty.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>New password:</td><td><asp:TextBox id="NewPasswd" runat="server" TextMode="Password" /></td></tr>
<tr><td colspan="2"><bel:ConditionalPlaceHolder id="Conditionalplaceholder1" runat="server"><div class="help">The new password.</div></bel:ConditionalPlaceHolder>
</td></tr>
<tr><td>New password again:</td><td><asp:TextBox id="NewPasswd2" runat="server" TextMode="Password" /></td></tr>
<tr><td colspan="2"><bel:ConditionalPlaceHolder id="Conditionalplaceholder2" runat="server"><div class="help">Type the new password once more.</div></bel:ConditionalPlaceHolder>
</td></tr>
</table>
<bel:ConditionalPlaceHolder id="Conditionalplaceholder3" runat="server"><div class="help">Save stores the new password.</div></bel:ConditionalPlaceHolder>
<asp:Button id="Save" runat="server" Text="Save" />
<bel:ConditionalPlaceHolder id="Conditionalplaceholder4" runat="server"><div class="help">A message below tells whether the password was changed.</div></bel:ConditionalPlaceHolder>
<asp:PlaceHolder id="ChangeOK" runat="server" Visible="false"><p>The password was changed.</p></asp:PlaceHolder>
<asp:PlaceHolder id="ChangeErr" runat="server" Visible="false"><p>The password was not changed: the old password is wrong or the new one is not allowed.</p></asp:PlaceHolder>
<asp:PlaceHolder id="ChangeNotSame" runat="server" Visible="false"><p>The two new passwords differ.</p></asp:PlaceHolder>
<bel:ConditionalPlaceHolder id="Conditionalplaceholder5" runat="server"><div class="help">A member who forgot the password asks the administrator for a new one.</div></bel:ConditionalPlaceHolder>
<aml:Footer id="Footer1" runat="server" />
</form>
</body>
</html>
