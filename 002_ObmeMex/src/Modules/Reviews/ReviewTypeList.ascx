<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Reviews.ReviewTypeList" %>
<div class="reviewTypeList"><asp:Literal ID="ltlReviewTypeList" runat="server" /></div>
