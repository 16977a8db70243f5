<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belririo.AML.Web.NewMember" %>
<%@ Register TagPrefix="aml" TagName="Header" Src="~/Header.ascx" %>
<%@ Register TagPrefix="aml" TagName="Footer" Src="~/Footer.ascx" %>
<%@ Register TagPrefix="bel" Namespace="Belririo.Web.UI.WebControls" Assembly="Belririo.Web.UI.WebControls" %>
<!DOCTYPE html>
<html>
<head><title>Add members</title></head>
<body>
<form id="Form1" runat="server">
<aml:Header id="Header1" runat="server" />
<h2>Add members</h2>
<p>List: <b><%= HttpUtility.HtmlEncode(Ln) %></b></p>
<bel:ConditionalPlaceHolder id="Help1" runat="server"><div class="help">Enter one e-mail address a line. Each address is attached to the list.</div></bel:ConditionalPlaceHolder>

<asp:TextBox id="Emails" runat="server" TextMode="MultiLine" Rows="10" Columns="60" /><br />
<asp:CheckBox id="SendWelcome" runat="server" Text="Send the welcome message" Checked="true" /><br />
<asp:Button id="Save" runat="server" Text="Add" />
<bel:ConditionalPlaceHolder id="Result" runat="server" Visible="false">
<p>These addresses were not added:</p>
<asp:DataGrid id="Errs" runat="server" AutoGenerateColumns="false">
	<Columns>
		<asp:BoundColumn DataField="Email" HeaderText="E-mail" />
		<asp:BoundColumn DataField="Reason" HeaderText="Reason" />
	</Columns>
</asp:DataGrid>
</bel:ConditionalPlaceHolder>
<aml:Footer id="Footer1" runat="server" />
</form>
</body>
</html>
