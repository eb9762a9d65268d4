<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.VendorDetail.VendorTopContent" %>
<div id="vendorTopContent" runat="server" class="vendorTopContent"><asp:Literal ID="vendorTopContentLiteral" runat="server" /></div>
