<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Containers.ProviderContainer.ProviderContainer" %>
<div id="divContainer" runat="server" class="ProviderContainer">
    <div id="divHeader" runat="server" class="containerHeader"><h2><asp:Literal ID="ltlTitle" runat="server" /></h2></div>
</div>
