<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Exhibition.ExhibitionVendorList" %>
<ul class="exhibitionVendorList"><asp:Literal ID="ltlVendorList" runat="server" /></ul>
