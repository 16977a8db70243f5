<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belririo.AML.Web.LoginInfo" %>
<div class="logininfo"><%= HttpUtility.HtmlEncode(DisplayName) %> <asp:LinkButton id="LinkButton1" runat="server" CausesValidation="false" OnClick="OnLogoutClicked">Log out</asp:LinkButton></div>
