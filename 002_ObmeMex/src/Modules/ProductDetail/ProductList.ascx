<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.ProductDetail.ProductList" %>
<%@ Register TagPrefix="vp" TagName="Pager" Src="~/Controls/Pager.ascx" %>
<div class="productListModule"><vp:Pager ID="pagerTop" runat="server" /><asp:Literal ID="ltlSortSectionTop" runat="server" /><asp:Literal ID="ltlProductList" runat="server" /><vp:Pager ID="pagerBottom" runat="server" /></div>
