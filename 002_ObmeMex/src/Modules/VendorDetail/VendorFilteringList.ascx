<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.VendorDetail.VendorFilteringList" %>
<div id="divParentVendors" runat="server" class="vendorFilteringList"></div>
