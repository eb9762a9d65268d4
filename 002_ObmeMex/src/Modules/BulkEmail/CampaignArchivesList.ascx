<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.BulkEmail.CampaignArchivesList" %>
<%@ Register TagPrefix="vp" TagName="Pager" Src="~/Controls/Pager.ascx" %>
<div class="campaignArchivesList">
    <a id="lnkScrollPosition" runat="server"></a>
    <div id="divCampaignFilter" runat="server" class="campaignFilter">
        <asp:TextBox ID="campaignNameTxt" runat="server" />
        <asp:DropDownList ID="ddlCampaignType" runat="server" />
        <asp:DropDownList ID="ddlyear" runat="server" />
        <asp:DropDownList ID="ddlMonth" runat="server" />
    </div>
    <div id="divCampaignSorting" runat="server" class="campaignSorting">
        Sort by: <asp:HyperLink ID="lnkSortByDateDeployed" runat="server" Text="Date" /> <asp:HyperLink ID="lnkSortByCampaign" runat="server" Text="Campaign" />
    </div>
    <asp:Literal ID="ltlCampaignList" runat="server" />
    <vp:Pager ID="pagerCampaignArchiveList" runat="server" />
</div>
