<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.ProductDetail.ProductDetail" %>
<%@ Register TagPrefix="vp" TagName="Tags" Src="~/Controls/Tags.ascx" %>
<%@ Register TagPrefix="vp" TagName="ContentArticleList" Src="~/Modules/Article/ContentArticleList.ascx" %>
<div class="productDetail">
    <span id="spanProductDetailHeaderImage" runat="server"><asp:Image ID="imgProduct" runat="server" /></span>
    <asp:Literal ID="ltlRating" runat="server" />
    <div id="requestInfoTop" runat="server"></div>
    <asp:Table ID="tblSpecification" runat="server" CssClass="productSpecification" />
    <asp:HyperLink ID="lnkCompanyProductPage" runat="server" />
    <vp:Tags ID="tagProduct" runat="server" />
    <div id="relatedContent" runat="server"><asp:Literal ID="ltlRelatedContent" runat="server" /></div>
    <vp:ContentArticleList ID="productArticleList" runat="server" />
</div>
