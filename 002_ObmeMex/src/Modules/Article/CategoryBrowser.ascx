<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Articles.CategoryBrowser" %>
<div class="categoryBrowser"><asp:PlaceHolder ID="phCategories" runat="server" /></div>
