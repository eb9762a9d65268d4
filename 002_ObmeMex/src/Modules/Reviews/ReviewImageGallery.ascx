<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Reviews.ReviewImageGallery" %>
<div class="reviewImageGallery"><asp:Literal ID="reviewImageGalleryLiteral" runat="server" /></div>
