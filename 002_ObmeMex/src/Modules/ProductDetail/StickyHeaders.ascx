<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.ProductDetail.StickyHeaders" %>
<div id="divStickyHeader" runat="server" class="stickyHeader"><asp:Literal ID="ltlStickyHeader" runat="server" /></div>
