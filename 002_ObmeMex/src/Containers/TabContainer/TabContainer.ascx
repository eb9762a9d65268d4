<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Containers.TabContainer.TabContainer" %>
<div id="divContainer" runat="server" class="TabContainer">
    <div id="stylesheet" runat="server" visible="false"></div>
    <h2><asp:Literal ID="ltlTitle" runat="server" /></h2>
    <div id="contentPane" runat="server" class="containerContent">
        <asp:Label ID="ltlTabQuote" runat="server" CssClass="tabQuote" />
        <ul id="tabHeaderList" runat="server" class="tabHeaderList"><asp:PlaceHolder ID="phTab" runat="server" /></ul>
        <div id="tabContentList" runat="server"><asp:PlaceHolder ID="phTabContent" runat="server" /></div>
    </div>
</div>
