<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Article.RelatedArticle" %>
<div id="mainDiv" runat="server" class="relatedArticleModule">
<asp:PlaceHolder ID="phErrorMessage" runat="server" />
<asp:PlaceHolder ID="phArticle" runat="server" />
<asp:PlaceHolder ID="phDownloadLinks" runat="server" />
</div>
