<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.VendorDetail.VendorSummary" %>
<div id="vendorSummary" runat="server" class="vendorSummary"></div>
