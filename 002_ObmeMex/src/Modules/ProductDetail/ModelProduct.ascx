<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.ProductDetail.ModelProduct" %>
<div id="divModelProduct" runat="server" class="modelProductModule"><asp:Literal ID="ltlModelProduct" runat="server" /><asp:Table ID="tblModelProducts" runat="server" /></div>
