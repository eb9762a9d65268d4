<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.ProductDetail.GroupedProducts" %>
<div id="divGroupedProducts" runat="server" class="groupedProducts"><asp:Literal ID="ltlGroupedProducts" runat="server" /></div>
