<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Exhibition.ExhibitionCategoryList" %>
<div id="exhibitionCategoryList" runat="server" class="exhibitionCategoryList"></div>
