<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belririo.AML.Web.Footer" %>
<div class="footer">Affiliation code: <%= HttpUtility.HtmlEncode(AffCode) %></div>
