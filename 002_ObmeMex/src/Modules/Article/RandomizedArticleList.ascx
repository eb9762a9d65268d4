<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Article.RandomizedArticleList" %>
<div class="randomizedArticleList">
<asp:Label ID="mes" runat="server" />
<asp:Label ID="lblErrorMessage" runat="server" />
<asp:Literal ID="ltlArticle" runat="server" />
<asp:PlaceHolder ID="phArticle" runat="server" />
</div>
