<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.VendorDetail.VendorProductCategory" %>
<div id="vendorProductCategory" runat="server" class="vendorProductCategory"><asp:Literal ID="categoryContent" runat="server" /></div>
