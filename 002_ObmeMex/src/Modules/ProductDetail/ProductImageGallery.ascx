<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.ProductDetail.ProductImageGallery" %>
<div class="productImageGallery"><asp:Literal ID="productImageGalleryLiteral" runat="server" /></div>
