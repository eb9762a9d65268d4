<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Exhibition.ExhibitionHeader" %>
<div class="exhibitionHeader">
    <asp:HyperLink ID="lnkHeaderLink" runat="server"><asp:Image ID="imgHeaderLogo" runat="server" /></asp:HyperLink>
    <h2><asp:Literal ID="ltlHeaderTitle" runat="server" /></h2>
    <p><asp:Literal ID="ltlHeaderInfo" runat="server" /></p>
</div>
