<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.VendorDetail.VendorSearchBox" %>
<div class="vendorSearchBox"><input type="text" id="searchText" runat="server" /><asp:Literal ID="details" runat="server" /></div>
