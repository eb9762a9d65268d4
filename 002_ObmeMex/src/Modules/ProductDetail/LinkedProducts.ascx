<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.ProductDetail.LinkedProducts" %>
<div class="linkedProducts"><asp:Literal ID="ltlLinkedProductHeader" runat="server" /><asp:Table ID="tblLinkedProducts" runat="server" /></div>
