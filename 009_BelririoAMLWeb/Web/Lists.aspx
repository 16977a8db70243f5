<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belririo.AML.Web.Lists" %>
<%@ Register TagPrefix="aml" TagName="Header" Src="~/Header.ascx" %>
<%@ Register TagPrefix="aml" TagName="Footer" Src="~/Footer.ascx" %>
<%@ Register TagPrefix="bel" Namespace="Belririo.Web.UI.WebControls" Assembly="Belririo.Web.UI.WebControls" %>
<!DOCTYPE html>
<html>
<head><title>Lists</title></head>
<body>
<form id="Form1" runat="server">
<aml:Header id="Header1" runat="server" />
<h2>Lists</h2>
<bel:ConditionalPlaceHolder id="Help1" runat="server"><div class="help">Info shows a list; Subscribe subscribes you to it.</div></bel:ConditionalPlaceHolder>
<asp:PlaceHolder id="CreateNewList" runat="server" Visible="false"><p><a href="ListSettings.aspx">Create a new list</a></p></asp:PlaceHolder>
<asp:DataGrid id="ListsGrid" runat="server" AutoGenerateColumns="false" AllowPaging="true" AllowCustomPaging="true" PageSize="20" OnItemCommand="OnItemCommand" OnPageIndexChanged="ListsGrid_PageIndexChanged">
	<Columns>
		<asp:BoundColumn DataField="ID" HeaderText="ID" />
		<asp:BoundColumn DataField="Email" HeaderText="E-mail" />
		<asp:BoundColumn DataField="Name" HeaderText="Name" />
		<asp:BoundColumn DataField="ShortDescription" HeaderText="Description" />
		<asp:ButtonColumn CommandName="Info" Text="Info" />
		<asp:ButtonColumn CommandName="Subscribe" Text="Subscribe" />
	</Columns>
</asp:DataGrid>
<aml:Footer id="Footer1" runat="server" />
</form>
</body>
</html>
