<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Articles.ArticleRating" %>
<div id="divArticleRating" runat="server" class="articleRatingModule"></div>
