<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Articles.ArticleCommentList" %>
<div class="articleCommentList">
<div id="divArticleTools" runat="server"></div>
<asp:PlaceHolder ID="phComments" runat="server" />
</div>
