<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.TagSearch.TagSearchResult" %>
<div id="categorySection" runat="server" class="tagSearchCategories"><h3>Categories</h3><div id="categoryResult" runat="server"></div></div>
<div id="productSection" runat="server" class="tagSearchProducts"><h3>Products</h3><div id="productResult" runat="server"></div></div>
