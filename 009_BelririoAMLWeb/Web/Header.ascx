<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belririo.AML.Web.Header" %>
<div class="header">
	<h1>Mailing list server</h1>
	<div class="user"><%= DisplayName %> <asp:LinkButton id="LinkButton1" runat="server" CausesValidation="false" OnClick="OnLogoutClicked">Log out</asp:LinkButton></div>
	<asp:PlaceHolder id="Submenu" runat="server">
	<div class="menu">
		<a href="/Lists.aspx">Lists</a> |
		<a href="/UserSubs.aspx">My subscriptions</a> |
		<a href="/MemberSettings.aspx">My settings</a> |
		<a href="/MemberPassword.aspx">My password</a> |
		<a href="/Mailer.aspx">Send a message</a>
		<asp:PlaceHolder id="Members" runat="server" Visible="false">| <a href="/AML/Members.aspx">Members</a></asp:PlaceHolder>
		<asp:PlaceHolder id="Server" runat="server" Visible="false">| <a href="/ServerSettings.aspx">Server</a></asp:PlaceHolder>
		| <asp:CheckBox id="Help" runat="server" Text="Show help" AutoPostBack="true" OnCheckedChanged="OnCheckedChanged" />
	</div>
	</asp:PlaceHolder>
	<asp:PlaceHolder id="ListsSubMenu" runat="server" Visible="false">
	<div class="submenu">
		List <b><%= HttpUtility.HtmlEncode(ListName) %></b>:
		<asp:PlaceHolder id="EditingDefaultList" runat="server">
		<a href="/ListInfo.aspx?ID=<%= HttpUtility.UrlEncode(Request["ID"]) %>">Info</a> |
		<a href="/ListMembers.aspx?ID=<%= HttpUtility.UrlEncode(Request["ID"]) %>">Members</a> |
		</asp:PlaceHolder>
		<asp:PlaceHolder id="ListSupervisor" runat="server" Visible="false">
		<a href="/ListSettings.aspx?ID=<%= HttpUtility.UrlEncode(Request["ID"]) %>">Settings</a> |
		<a href="/ListSubscriptionSettings.aspx?ID=<%= HttpUtility.UrlEncode(Request["ID"]) %>">Subscription settings</a> |
		<a href="/NewMember.aspx?ID=<%= HttpUtility.UrlEncode(Request["ID"]) %>">Add members</a>
		<asp:PlaceHolder id="DeleteList" runat="server">| <a href="/DeleteList.aspx?ID=<%= HttpUtility.UrlEncode(Request["ID"]) %>">Delete</a></asp:PlaceHolder>
		</asp:PlaceHolder>
	</div>
	</asp:PlaceHolder>
	<asp:PlaceHolder id="MembersSubMenu" runat="server" Visible="false">
	<div class="submenu">
		Member <b><%= HttpUtility.HtmlEncode(MemberName) %> &lt;<%= HttpUtility.HtmlEncode(MemberEmail) %>&gt;</b>:
		<a href="/MemberSettings.aspx?ID=<%= HttpUtility.UrlEncode(Request["ID"]) %>">Settings</a>
		<asp:PlaceHolder id="EditingDefaultMember" runat="server">|
		<a href="/UserSubs.aspx?ID=<%= HttpUtility.UrlEncode(Request["ID"]) %>">Subscriptions</a> |
		<a href="/MemberPassword.aspx?ID=<%= HttpUtility.UrlEncode(Request["ID"]) %>">Password</a> |
		<a href="/MergeMember.aspx?ID=<%= HttpUtility.UrlEncode(Request["ID"]) %>">Merge</a>
		</asp:PlaceHolder>
	</div>
	</asp:PlaceHolder>
	<asp:PlaceHolder id="ServerSubMenu" runat="server" Visible="false">
	<div class="submenu"><a href="/ServerSettings.aspx">Server settings</a> | <a href="/Lists.aspx?op=yes">Public lists</a></div>
	</asp:PlaceHolder>
</div>
