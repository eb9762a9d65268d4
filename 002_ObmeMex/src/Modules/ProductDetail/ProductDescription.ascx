<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.ProductDetail.ProductDescription" %>
<div class="productDescription"><asp:Literal ID="ltlDescription" runat="server" /></div>
