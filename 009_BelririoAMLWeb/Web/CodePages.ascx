<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belririo.AML.Web.CodePages" %>
<div class="codepages">
	Current: <asp:Label id="CharsetText" runat="server" /><br />
	<asp:RadioButton id="UTF" runat="server" GroupName="CodePage" Text="UTF-8" />
	<asp:RadioButton id="ASCII" runat="server" GroupName="CodePage" Text="US-ASCII" />
	<asp:RadioButton id="OtherRadio" runat="server" GroupName="CodePage" Text="Other:" />
	<asp:DropDownList id="Other" runat="server">
		<asp:ListItem Value="iso-8859-1">iso-8859-1</asp:ListItem>
		<asp:ListItem Value="iso-8859-2">iso-8859-2</asp:ListItem>
		<asp:ListItem Value="windows-1250">windows-1250</asp:ListItem>
		<asp:ListItem Value="windows-1252">windows-1252</asp:ListItem>
	</asp:DropDownList>
</div>
