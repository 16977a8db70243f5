<%@ Application Language="C#" Inherits="Belririo.AML.Web.Global" %>
