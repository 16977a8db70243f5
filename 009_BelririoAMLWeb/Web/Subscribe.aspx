<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belririo.AML.Web.Subscribe" %>
<%@ Register TagPrefix="aml" TagName="Header" Src="~/Header.ascx" %>
<%@ Register TagPrefix="aml" TagName="Footer" Src="~/Footer.ascx" %>
<%@ Register TagPrefix="bel" Namespace="Belririo.Web.UI.WebControls" Assembly="Belririo.Web.UI.WebControls" %>
<!DOCTYPE html>
<html>
<head><title>Subscribe</title></head>
<body>
<form id="Form1" runat="server">
<h2>Subscribe</h2>
<p>E-mail: <asp:TextBox id="Email" runat="server" /></p>
<asp:CheckBox id="List1" runat="server" /> <asp:TextBox id="List1Email" runat="server" /><br />
<asp:CheckBox id="List2" runat="server" /> <asp:TextBox id="List2Email" runat="server" /><br />
<asp:CheckBox id="List3" runat="server" /> <asp:TextBox id="List3Email" runat="server" /><br />
<asp:CheckBox id="List4" runat="server" /> <asp:TextBox id="List4Email" runat="server" /><br />
<asp:CheckBox id="List5" runat="server" /> <asp:TextBox id="List5Email" runat="server" /><br />
<asp:CheckBox id="List6" runat="server" /> <asp:TextBox id="List6Email" runat="server" /><br />
<asp:CheckBox id="List7" runat="server" /> <asp:TextBox id="List7Email" runat="server" /><br />
<asp:CheckBox id="List8" runat="server" /> <asp:TextBox id="List8Email" runat="server" /><br />
<asp:CheckBox id="List9" runat="server" /> <asp:TextBox id="List9Email" runat="server" /><br />
<asp:CheckBox id="List10" runat="server" /> <asp:TextBox id="List10Email" runat="server" /><br />
<asp:CheckBox id="List11" runat="server" /> <asp:TextBox id="List11Email" runat="server" /><br />
<asp:CheckBox id="List12" runat="server" /> <asp:TextBox id="List12Email" runat="server" /><br />
<asp:CheckBox id="List13" runat="server" /> <asp:TextBox id="List13Email" runat="server" /><br />
<asp:CheckBox id="List14" runat="server" /> <asp:TextBox id="List14Email" runat="server" /><br />
<asp:CheckBox id="List15" runat="server" /> <asp:TextBox id="List15Email" runat="server" /><br />
<asp:CheckBox id="List16" runat="server" /> <asp:TextBox id="List16Email" runat="server" /><br />
<asp:CheckBox id="List17" runat="server" /> <asp:TextBox id="List17Email" runat="server" /><br />
<asp:CheckBox id="List18" runat="server" /> <asp:TextBox id="List18Email" runat="server" /><br />
<asp:CheckBox id="List19" runat="server" /> <asp:TextBox id="List19Email" runat="server" /><br />
<asp:CheckBox id="List20" runat="server" /> <asp:TextBox id="List20Email" runat="server" /><br />
<asp:TextBox id="DefaultList" runat="server" Visible="false" />
<asp:TextBox id="DoneOK" runat="server" Visible="false" />
<asp:TextBox id="DoneError" runat="server" Visible="false" />
<asp:TextBox id="Send" runat="server" Visible="false" />
<asp:Button id="Submit" runat="server" Text="Subscribe" />
</form>
</body>
</html>
