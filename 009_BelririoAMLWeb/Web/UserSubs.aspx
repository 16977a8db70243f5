<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belririo.AML.Web.UserSubs" %>
<%@ Register TagPrefix="aml" TagName="Header" Src="~/Header.ascx" %>
<%@ Register TagPrefix="aml" TagName="Footer" Src="~/Footer.ascx" %>
<%@ Register TagPrefix="bel" Namespace="Belririo.Web.UI.WebControls" Assembly="Belririo.Web.UI.WebControls" %>
<%@ Import Namespace="Belririo.AML.Engine" %>
<!DOCTYPE html>
<html>
<head><title>Subscriptions</title></head>
<body>
<form id="Form1" runat="server">
<aml:Header id="Header1" runat="server" />
<h2>Subscriptions</h2>
<asp:PlaceHolder id="Green" runat="server"><p>Your own subscriptions.</p></asp:PlaceHolder>
<asp:PlaceHolder id="Brown" runat="server"><p>The subscriptions of <b><%= HttpUtility.HtmlEncode(MN) %></b>.</p></asp:PlaceHolder>
<bel:ConditionalPlaceHolder id="Help1" runat="server"><div class="help">Edit changes how the messages of a list are delivered; Unsubscribe leaves the list.</div></bel:ConditionalPlaceHolder>
<p><asp:Label id="Email" runat="server" /> on <asp:Label id="HostName" runat="server" />: <asp:Label id="Count" runat="server" /> subscriptions</p>
<asp:DataGrid id="UserSubsGrid" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="20" OnItemCommand="OnItemCommand" OnPageIndexChanged="UserSubsGrid_PageIndexChanged">
	<Columns>
		<asp:BoundColumn DataField="ID" HeaderText="ID" ReadOnly="true" />
		<asp:TemplateColumn HeaderText="List">
			<ItemTemplate><asp:LinkButton runat="server" CommandName="DisplayList" CommandArgument='<%# DataBinder.Eval(Container.DataItem, "ID") %>' OnCommand="OnDisplayListCommand" Text='<%# HttpUtility.HtmlEncode((string)DataBinder.Eval(Container.DataItem, "List.Email")) %>' /></ItemTemplate>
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
		<asp:TemplateColumn HeaderText="Text limit">
			<ItemTemplate><%# GetLimitText((int)DataBinder.Eval(Container.DataItem, "TextLimit")) %></ItemTemplate>
			<EditItemTemplate>
<asp:DropDownList runat="server" SelectedIndex='<%# GetLimitIndex((int)DataBinder.Eval(Container.DataItem, "TextLimit"), new int[]{0,1024,10240,102400,1048576,10485760}) %>' OnSelectedIndexChanged="OnTextLimitChange">
	<asp:ListItem Value="0">none</asp:ListItem>
	<asp:ListItem Value="1024">1k</asp:ListItem>
	<asp:ListItem Value="10240">10k</asp:ListItem>
	<asp:ListItem Value="102400">100k</asp:ListItem>
	<asp:ListItem Value="1048576">1M</asp:ListItem>
	<asp:ListItem Value="10485760">10M</asp:ListItem>
</asp:DropDownList>
			</EditItemTemplate>
		</asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Attachments limit">
			<ItemTemplate><%# GetLimitText((int)DataBinder.Eval(Container.DataItem, "AttachmentsLimit")) %></ItemTemplate>
			<EditItemTemplate>
<asp:DropDownList runat="server" SelectedIndex='<%# GetLimitIndex((int)DataBinder.Eval(Container.DataItem, "AttachmentsLimit"), new int[]{0,1024,10240,102400,1048576,10485760}) %>' OnSelectedIndexChanged="OnAttLimitChange">
	<asp:ListItem Value="0">none</asp:ListItem>
	<asp:ListItem Value="1024">1k</asp:ListItem>
	<asp:ListItem Value="10240">10k</asp:ListItem>
	<asp:ListItem Value="102400">100k</asp:ListItem>
	<asp:ListItem Value="1048576">1M</asp:ListItem>
	<asp:ListItem Value="10485760">10M</asp:ListItem>
</asp:DropDownList>
			</EditItemTemplate>
		</asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Subscribed">
			<ItemTemplate><%# GetSubscribedText((DateTime)DataBinder.Eval(Container.DataItem, "Subscribed")) %></ItemTemplate>
		</asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Permission">
			<ItemTemplate><%# GetPermissionText((ListPermission)DataBinder.Eval(Container.DataItem, "Permission")) %></ItemTemplate>
		</asp:TemplateColumn>
		<asp:EditCommandColumn EditText="Edit" UpdateText="Update" CancelText="Cancel" />
		<asp:ButtonColumn CommandName="Unsubscribe" Text="Unsubscribe" />
	</Columns>
</asp:DataGrid>
<p>Adaptive frequency: <asp:DropDownList id="AdaptiveFrequency" runat="server">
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
</asp:DropDownList> <asp:Button id="Save" runat="server" Text="Save" OnClick="Save_Click" /></p>
<aml:Footer id="Footer1" runat="server" />
</form>
</body>
</html>
