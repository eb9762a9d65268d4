<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Citations.Citations" %>
<%@ Register TagPrefix="vp" TagName="Pager" Src="~/Controls/Pager.ascx" %>
<div class="citations">
<asp:PlaceHolder ID="citationsListPlaceholder" runat="server" />
<vp:Pager ID="citationListPager" runat="server" />
<img id="citationLogoImage" runat="server" alt="Powered by Scrazzl" />
</div>
