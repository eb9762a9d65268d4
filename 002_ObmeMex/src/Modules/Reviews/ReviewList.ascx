<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Reviews.ReviewList" %>
<%@ Register TagPrefix="vp" TagName="Pager" Src="~/Controls/Pager.ascx" %>
<div class="reviewListModule"><asp:PlaceHolder ID="phReviewList" runat="server" /><vp:Pager ID="pgReviewList" runat="server" /></div>
