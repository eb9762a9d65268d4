<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Articles.ArticleList" %>
<%@ Register TagPrefix="vp" TagName="Pager" Src="~/Controls/Pager.ascx" %>
<div id="divArticleModule" runat="server" class="articleListModule">
<a id="lnkScrollPosition" runat="server"></a>
<div id="divArticleFilter" runat="server" class="articleFilter">
<div id="categoryFilterDiv" runat="server" class="categoryFilter"><asp:DropDownList ID="ddlCategory" runat="server" /></div>
<div id="vendorFilterDiv" runat="server" class="vendorFilter"><asp:DropDownList ID="ddlVendors" runat="server" /></div>
<div id="divCustomPropertyFilter" runat="server" class="customPropertyFilter"></div>
</div>
<div id="divArticleSorting" runat="server" class="articleSorting"></div>
<vp:Pager ID="PagerArticleListTop" runat="server" />
<asp:Label ID="lblMessage" runat="server" />
<asp:PlaceHolder ID="phArticle" runat="server" />
<vp:Pager ID="PagerArticleList" runat="server" />
<div id="divViewMoreLink" runat="server" class="viewMore"></div>
</div>
