<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.CategoryModules.CategoryQuickLinks" %>
<div id="quickLinksHtml" runat="server" class="categoryQuickLinks"></div>
