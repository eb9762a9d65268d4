<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Matrix.Matrix" %>
<%@ Register TagPrefix="vp" TagName="Pager" Src="~/Controls/Pager.ascx" %>
<%@ Register TagPrefix="vp" TagName="Tags" Src="~/Controls/Tags.ascx" %>
<div id="divVerticalMatrixModule" runat="server" class="verticalMatrixModule">
<div id="divSearchCategoryMessage" runat="server" class="searchCategoryMessage"><asp:Literal ID="ltlSearchCategoryMessage" runat="server" /></div>
<div id="divToggleView" runat="server" class="toggleView"><asp:Literal ID="ltlToggleView" runat="server" /></div>
<div id="divSearchCategoryProductCountMessage" runat="server" class="searchCategoryProductCountMessage"><asp:Literal ID="ltlSearchCategoryProductCountMessage" runat="server" /></div>
<div id="divSearchResultMessage" runat="server" class="searchResultMessage"></div>
<div id="divContentSearchMessage" runat="server" class="contentSearchMessage"></div>
<div id="divContentSearchLink" runat="server" class="contentSearchLink"></div>
<div id="divMatrixContent" runat="server" class="matrixContent">
<asp:Literal ID="ltlHeader" runat="server" />
<vp:Pager ID="pagerTop" runat="server" />
<asp:Literal ID="ltlSortSectionTop" runat="server" />
<asp:PlaceHolder ID="phRequestInfoButton" runat="server" />
<div id="divFunctionPanelTop" runat="server" class="functionPanel"><asp:Literal ID="ltlFunctionPanelTop" runat="server" /></div>
<div id="productList" runat="server" class="productList"><asp:Literal ID="ltlProductList" runat="server" /></div>
<div id="divFunctionPanelBottom" runat="server" class="functionPanel"><asp:Literal ID="ltlFunctionPanelBottom" runat="server" /></div>
<asp:Literal ID="ltlOtherVendors" runat="server" />
<vp:Pager ID="pagerBottom" runat="server" />
</div>
<vp:Tags ID="tagCategory" runat="server" />
<div id="divFeedbackLink" runat="server" class="feedbackLink"></div>
<asp:PlaceHolder ID="phCategoryArticle" runat="server" />
</div>
