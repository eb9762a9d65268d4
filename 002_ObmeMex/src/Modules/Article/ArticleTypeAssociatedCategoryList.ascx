<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Article.ArticleTypeAssociatedCategoryList" %>
<%@ Register TagPrefix="vp" TagName="Pager" Src="~/Controls/Pager.ascx" %>
<div class="articleTypeAssociatedCategoryList">
<vp:Pager ID="pagerTop" runat="server" />
<asp:Literal ID="sortSectionTopLiteral" runat="server" />
<asp:Literal ID="categoryListLiteral" runat="server" />
<vp:Pager ID="pagerBottom" runat="server" />
</div>
