<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.ProductDetail.ProductRating" %>
<div id="divProductRating" runat="server" class="productRating"><asp:Literal ID="ltlRating" runat="server" /></div>
