<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belririo.AML.Web.ListMembers" %>
<%@ Register TagPrefix="aml" TagName="Header" Src="~/Header.ascx" %>
<%@ Register TagPrefix="aml" TagName="Footer" Src="~/Footer.ascx" %>
<%@ Register TagPrefix="bel" Namespace="Belririo.Web.UI.WebControls" Assembly="Belririo.Web.UI.WebControls" %>
<%@ Import Namespace="Belririo.AML.Engine" %>
<!DOCTYPE html>
<html>
<head><title>List members</title></head>
<body>
<form id="Form1" runat="server">
<aml:Header id="Header1" runat="server" />
<h2>List members</h2>
<p>List <b><%= HttpUtility.HtmlEncode(Ln) %></b> (<asp:Label id="Email" runat="server" />): <asp:Label id="Count" runat="server" /> members. <asp:HyperLink id="EditList" runat="server">Settings</asp:HyperLink></p>
<bel:ConditionalPlaceHolder id="Help1" runat="server"><div class="help">Edit changes how one member gets the list's messages; Unsubscribe removes the member.</div></bel:ConditionalPlaceHolder>
<asp:DataGrid id="UserSubsGrid" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="20" OnItemCommand="OnItemCommand" OnPageIndexChanged="OnNewPage">
	<Columns>
		<asp:BoundColumn DataField="ID" HeaderText="ID" ReadOnly="true" />
		<asp:TemplateColumn HeaderText="Member">
			<ItemTemplate><%# HttpUtility.HtmlEncode((string)DataBinder.Eval(Container.DataItem, "Member.MainEmailAddress")) %></ItemTemplate>
		</asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Delivery">
			<ItemTemplate><%# GetDeliveryModeText((SubscribeMethod)DataBinder.Eval(Container.DataItem, "SubscriptionMethod")) %></ItemTemplate>
			<EditItemTemplate>
<asp:DropDownList runat="server" SelectedIndex='<%# GetDeliveryModeIndex((SubscribeMethod)DataBinder.Eval(Container.DataItem, "SubscriptionMethod")) %>' OnSelectedIndexChanged="OnDMChange">
	<asp:ListItem>Direct</asp:ListItem>
	<asp:ListItem>Adaptive</asp:ListItem>
	<asp:ListItem>Digest</asp:ListItem>
	<asp:ListItem>Pause</asp:ListItem>
</asp:DropDownList>
			</EditItemTemplate>
		</asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Digest day">
			<ItemTemplate><%# GetDigestDayText((DigestFrequency)DataBinder.Eval(Container.DataItem, "DigestFrequency")) %></ItemTemplate>
			<EditItemTemplate>
<asp:DropDownList runat="server" SelectedIndex='<%# GetDigestSettDayIndex((DigestFrequency)DataBinder.Eval(Container.DataItem, "DigestFrequency")) %>' OnSelectedIndexChanged="OnDigestSettDayChange">
	<asp:ListItem>daily</asp:ListItem>
	<asp:ListItem>weekdays</asp:ListItem>
	<asp:ListItem>Monday</asp:ListItem>
	<asp:ListItem>Tuesday</asp:ListItem>
	<asp:ListItem>Wednesday</asp:ListItem>
	<asp:ListItem>Thursday</asp:ListItem>
	<asp:ListItem>Friday</asp:ListItem>
	<asp:ListItem>Saturday</asp:ListItem>
	<asp:ListItem>Sunday</asp:ListItem>
</asp:DropDownList>
			</EditItemTemplate>
		</asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Digest time">
			<ItemTemplate><%# GetDigestTimeText((int)DataBinder.Eval(Container.DataItem, "DigestShift")) %></ItemTemplate>
			<EditItemTemplate>
<asp:DropDownList runat="server" SelectedIndex='<%# GetDigestShiftIndex((int)DataBinder.Eval(Container.DataItem, "DigestShift")) %>' OnSelectedIndexChanged="OnDigestSettTimeChange">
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
			</EditItemTemplate>
		</asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Permission">
			<ItemTemplate><%# GetPermissionText((ListPermission)DataBinder.Eval(Container.DataItem, "Permission")) %></ItemTemplate>
			<EditItemTemplate>
<asp:DropDownList runat="server" SelectedIndex='<%# GetPermissionIndex((ListPermission)DataBinder.Eval(Container.DataItem, "Permission")) %>' OnSelectedIndexChanged="OnPermissionChange">
	<asp:ListItem>Forbidden</asp:ListItem>
	<asp:ListItem>Always moderated</asp:ListItem>
	<asp:ListItem>May post</asp:ListItem>
	<asp:ListItem>Never moderated</asp:ListItem>
	<asp:ListItem>Moderator</asp:ListItem>
</asp:DropDownList>
			</EditItemTemplate>
		</asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Subscribed">
			<ItemTemplate><%# GetSubscribedText((DateTime)DataBinder.Eval(Container.DataItem, "Subscribed")) %></ItemTemplate>
		</asp:TemplateColumn>
		<asp:EditCommandColumn EditText="Edit" UpdateText="Update" CancelText="Cancel" />
		<asp:ButtonColumn CommandName="Unsubscribe" Text="Unsubscribe" />
	</Columns>
</asp:DataGrid>
<bel:ConditionalPlaceHolder id="ShowNestedList" runat="server" Visible="false">
<p>Nested lists:</p>
<asp:DataGrid id="NestedGrid" runat="server" AutoGenerateColumns="false">
	<Columns>
		<asp:BoundColumn DataField="Email" HeaderText="E-mail" />
		<asp:BoundColumn DataField="Name" HeaderText="Name" />
	</Columns>
</asp:DataGrid>
</bel:ConditionalPlaceHolder>
<aml:Footer id="Footer1" runat="server" />
</form>
</body>
</html>
