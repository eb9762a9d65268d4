<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Articles.ContextualArticle" %>
<div id="contextualArticleModule" runat="server" class="contextualArticle"></div>
