<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.RelatedProduct.RelatedProduct" %>
<%@ Register TagPrefix="vp" TagName="Pager" Src="~/Controls/Pager.ascx" %>
<div id="divRelatedProduct" runat="server" class="relatedProduct"><asp:Literal ID="ltlRelatedProduct" runat="server" /><vp:Pager ID="pgrRelatedProduct" runat="server" /></div>
