<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belririo.AML.Web.MemberUploadPicture" %>
<%@ Register TagPrefix="aml" TagName="Header" Src="~/Header.ascx" %>
<%@ Register TagPrefix="aml" TagName="Footer" Src="~/Footer.ascx" %>
<%@ Register TagPrefix="bel" Namespace="Belririo.Web.UI.WebControls" Assembly="Belririo.Web.UI.WebControls" %>
<!DOCTYPE html>
<html>
<head><title>Upload a picture</title></head>
<body>
<form id="Form1" runat="server" enctype="multipart/form-data">
<h2>Upload a picture</h2>
<asp:PlaceHolder id="Red" runat="server"><p>Your own <%= PS %>.</p></asp:PlaceHolder>
<asp:PlaceHolder id="Brown" runat="server"><p>The member's <%= PS %>.</p></asp:PlaceHolder>
<p>File (a picture): <input type="file" id="Picture" runat="server" /></p>
<asp:Button id="Save" runat="server" Text="Upload" />
<asp:PlaceHolder id="DoneOK" runat="server" Visible="false"><p>The <%= PS %> was saved.</p></asp:PlaceHolder>
<asp:PlaceHolder id="DoneErr" runat="server" Visible="false"><p>The <%= PS %> could not be saved.</p></asp:PlaceHolder>
</form>
</body>
</html>
