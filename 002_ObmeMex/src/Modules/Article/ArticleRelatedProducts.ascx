<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Articles.ArticleRelatedProducts" %>
<div id="divTitle" runat="server" class="articleRelatedProducts"><asp:PlaceHolder ID="phRelatedProducts" runat="server" /></div>
