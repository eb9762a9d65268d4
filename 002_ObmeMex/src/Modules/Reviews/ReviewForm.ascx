<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Reviews.ReviewForm" %>
<div class="reviewForm"><asp:PlaceHolder ID="reviewForm" runat="server" /><asp:HiddenField ID="contentIdField" runat="server" /><asp:HiddenField ID="currentPageField" runat="server" /><asp:HiddenField ID="productIdField" runat="server" /><asp:HiddenField ID="vendorIdField" runat="server" /></div>
