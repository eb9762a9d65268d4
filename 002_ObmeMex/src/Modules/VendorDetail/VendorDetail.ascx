<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.VendorDetail.VendorDetail" %>
<div id="VendorDeatailModuleHolder" runat="server" class="VendorDeatailModule">
    <asp:HyperLink ID="lnkVendor" runat="server"><asp:Image ID="imgVendor" runat="server" /></asp:HyperLink>
    <div class="contactInfoFirstColumn"><asp:Literal ID="ltlContactInfoFirstColumn" runat="server" /></div>
    <div class="contactInfoSecondColumn"><asp:Literal ID="ltlContactInfoSecondColumn" runat="server" /></div>
    <asp:Literal ID="vendorDescriptionLiteral" runat="server" />
    <asp:Literal ID="ltlCategoryContent" runat="server" />
</div>
