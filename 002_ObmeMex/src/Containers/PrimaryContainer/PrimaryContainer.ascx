<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Containers.PrimaryContainer.PrimaryContainer" %>
<div id="divContainer" runat="server" class="PrimaryContainer">
    <h1><asp:Literal ID="ltlTitle" runat="server" /></h1>
    <asp:PlaceHolder ID="phDescription" runat="server" />
    <div id="contentPane" runat="server" class="containerContent"></div>
</div>
