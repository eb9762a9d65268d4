<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Matrix.HorizontalMatrix" %>
<div class="horizontalMatrixModule">
<asp:HyperLink ID="lnkAllAction" runat="server" CssClass="requestInfoAll" />
<asp:PlaceHolder ID="phProducts" runat="server" />
<asp:PlaceHolder ID="phRelatedArticles" runat="server" />
</div>
