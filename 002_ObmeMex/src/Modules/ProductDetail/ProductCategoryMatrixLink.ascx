<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.ProductDetail.ProductCategoryMatrixLink" %>
<% if (!string.IsNullOrEmpty(_matrixUrl)) { %><div class="productCategoryMatrixLink"><a href="<%= _matrixUrl %>"><%= _matrixUrlName %></a></div><% } %>
