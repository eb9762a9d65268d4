<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Article.ArticleReviewConfirmation" %>
<div id="articleReviewMessage" runat="server" class="articleReviewConfirmation"><asp:Literal ID="ltlArticleReviewMessage" runat="server" /></div>
