<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Articles.ContentArticleList" %>
<div id="divTitle" runat="server" class="contentArticleListTitle"><h3>Related Articles</h3></div>
<asp:PlaceHolder ID="phArticleList" runat="server" />
