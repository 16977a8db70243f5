<%@ Page Language="C#" AutoEventWireup="false" Inherits="AML.Members" %>
<%@ Register TagPrefix="aml" TagName="Header" Src="~/Header.ascx" %>
<%@ Register TagPrefix="aml" TagName="Footer" Src="~/Footer.ascx" %>
<%@ Register TagPrefix="bel" Namespace="Belririo.Web.UI.WebControls" Assembly="Belririo.Web.UI.WebControls" %>
<!DOCTYPE html>
<html>
<head><title>Members</title></head>
<body>
<form id="Form1" runat="server">
<aml:Header id="Header1" runat="server" />
<h2>Members</h2>
<bel:ConditionalPlaceHolder id="Help1" runat="server"><div class="help">Info opens a member's settings.</div></bel:ConditionalPlaceHolder>
<asp:DataGrid id="MembersGrid" runat="server" AutoGenerateColumns="false" AllowPaging="true" AllowCustomPaging="true" PageSize="20" OnPageIndexChanged="MembersGrid_PageIndexChanged">
	<Columns>
		<asp:BoundColumn DataField="ID" HeaderText="ID" />
		<asp:BoundColumn DataField="MainEmailAddress" HeaderText="E-mail" />
		<asp:BoundColumn DataField="FullName" HeaderText="Name" />
		<asp:TemplateColumn HeaderText="Adaptive frequency">
			<ItemTemplate><%# GetAdaptiveText((int)DataBinder.Eval(Container.DataItem, "AdaptiveFrequency")) %></ItemTemplate>
		</asp:TemplateColumn>
		<asp:ButtonColumn CommandName="Info" Text="Info" />
	</Columns>
</asp:DataGrid>
<aml:Footer id="Footer1" runat="server" />
</form>
</body>
</html>
