<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Containers.AnchorLinkContainer.AnchorLinkContainer" %>
<div id="divContainer" runat="server" class="AnchorLinkContainer">
    <div id="divHeader" runat="server" class="containerHeader"><h2><asp:Literal ID="ltlTitle" runat="server" /></h2></div>
    <div id="contentPane" runat="server" class="containerContent">
        <ul class="anchor-links"><asp:PlaceHolder ID="AnchorLinkParentContainer" runat="server" /></ul>
        <asp:PlaceHolder ID="AnchorLinkContent" runat="server" />
    </div>
</div>
