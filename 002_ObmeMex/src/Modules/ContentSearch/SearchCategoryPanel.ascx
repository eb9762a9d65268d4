<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.ContentSearch.SearchCategoryPanel" %>
<div class="searchCategoryPanel">
    <h3><asp:Literal ID="ltlSearchCategoryTitle" runat="server" /></h3>
    <input id="txtSearch" runat="server" type="text" class="searchText" />
    <input id="btnProductSearch" runat="server" type="button" class="button" value="Search" />
    <asp:Literal ID="ltlCategoryInfo" runat="server" />
    <asp:Literal ID="ltlSearchAspects" runat="server" />
    <asp:Literal ID="ltlAppliedFilters" runat="server" />
    <asp:Literal ID="ltlSearchOptions" runat="server" />
    <asp:Literal ID="ltlVendorFilter" runat="server" />
    <input id="btnProductSearchBottom" runat="server" type="button" class="button" value="Search" />
    <a id="btnReset" runat="server" href="#" class="reset">Reset</a>
</div>
