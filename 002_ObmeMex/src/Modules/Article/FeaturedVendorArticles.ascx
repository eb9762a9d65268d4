<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Article.FeaturedVendorArticles" %>
<%@ Register TagPrefix="vp" TagName="Pager" Src="~/Controls/Pager.ascx" %>
<div id="filteredVendorArticles" runat="server" class="featuredVendorArticlesModule">
<asp:Label ID="messageLabel" runat="server" />
<asp:PlaceHolder ID="featuredArticlesPlaceholder" runat="server" />
<vp:Pager ID="vendorArticleListPager" runat="server" />
</div>
