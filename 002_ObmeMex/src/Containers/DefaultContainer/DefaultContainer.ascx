<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Containers.DefaultContainer.DefaultContainer" %>
<div id="divContainer" runat="server" class="DefaultContainer">
    <div id="divHeader" runat="server" class="containerHeader"><h2><asp:Literal ID="ltlTitle" runat="server" /></h2></div>
    <div id="contentPane" runat="server" class="containerContent"></div>
</div>
