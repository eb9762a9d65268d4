<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Articles.ArticleDetail" %>
<%@ Register TagPrefix="vp" TagName="Pager" Src="~/Controls/Pager.ascx" %>
<div id="divArticleDetail" runat="server" class="articleDetail">
<div id="schemaData" runat="server" visible="false"></div>
<asp:PlaceHolder ID="phSchemaDataHolder" runat="server" />
<div id="divArticleModule" runat="server" class="articleModule"></div>
</div>
<div id="divPaging" runat="server" class="articlePaging"><vp:Pager ID="PagerArticleDetail" runat="server" /></div>
<div id="divComments" runat="server" class="articleComments"></div>
