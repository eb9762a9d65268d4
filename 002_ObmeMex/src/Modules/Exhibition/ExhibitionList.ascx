<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Exhibition.ExhibitionList" %>
<%@ Register TagPrefix="vp" TagName="Pager" Src="~/Controls/Pager.ascx" %>
<div id="exhibitionListDiv" runat="server" class="exhibitionList"></div>
<vp:Pager ID="PagerExhibitionList" runat="server" />
