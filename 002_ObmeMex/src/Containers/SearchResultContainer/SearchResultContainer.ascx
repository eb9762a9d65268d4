<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Containers.SearchResultContainer.SearchResultContainer" %>
<div id="divContainer" runat="server" class="SearchResultContainer">
    <div id="divHeader" runat="server" class="containerHeader"><h2><asp:Literal ID="ltlTitle" runat="server" /></h2></div>
    <div id="contentPane" runat="server" class="containerContent"></div>
</div>
