<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Containers.SliderContainer.SliderContainer" %>
<div id="divContainer" runat="server" class="SliderContainer">
    <div id="divHeader" runat="server" class="containerHeader"><h2><asp:Literal ID="ltlTitle" runat="server" /></h2></div>
    <div id="contentPane" runat="server" class="containerContent">
        <asp:Panel ID="pnlSlides" runat="server" CssClass="slides" />
    </div>
</div>
