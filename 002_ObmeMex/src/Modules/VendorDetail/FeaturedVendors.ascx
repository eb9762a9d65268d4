<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.VendorDetail.FeaturedVendors" %>
<div id="FeaturedVendorsModuleHolder" runat="server" class="featuredVendors"><ul><asp:Literal ID="featuredVendors" runat="server" /></ul></div>
