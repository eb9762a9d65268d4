<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.ProductDetail.ProductDetailSpecification" %>
<div class="productDetailSpecificationModule"><asp:Literal ID="productDetailSpecificationLiteral" runat="server" /></div>
