<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.ContentSearch.HorizontalSearchCategoryPanel" %>
<div class="horizontalSearchCategoryPanel">
    <h3><asp:Literal ID="ltlSearchCategoryTitle" runat="server" /></h3>
    <asp:Literal ID="ltlCategoryInfo" runat="server" />
    <asp:Literal ID="ltlSearchAspects" runat="server" />
    <asp:Literal ID="ltlSearchOptions" runat="server" />
    <asp:Literal ID="ltlVendorFilter" runat="server" />
</div>
