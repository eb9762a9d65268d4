<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.ProductDetail.ServiceDetail" %>
<div class="serviceDetail">
    <asp:Literal ID="ltlVendorImage" runat="server" />
    <asp:HyperLink ID="lnkContactPartnerTop" runat="server" />
    <asp:Literal ID="ltlDescription" runat="server" />
    <asp:Literal ID="ltlGallery" runat="server" />
    <asp:Literal ID="ltlVendorSpecification" runat="server" />
    <asp:Literal ID="ltlCategorySpecification" runat="server" />
    <asp:Literal ID="ltlVendorAddress" runat="server" />
    <asp:HyperLink ID="lnkContactVendor" runat="server" />
    <div id="relatedContent" runat="server"><asp:Literal ID="ltlRelatedContent" runat="server" /></div>
    <asp:Literal ID="ltlRelatedProducts" runat="server" />
    <asp:HyperLink ID="lnkContactPartnerBottom" runat="server" />
</div>
