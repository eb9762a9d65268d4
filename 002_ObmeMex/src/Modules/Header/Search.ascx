<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Header.Search" %>
<div class="headerSearch">
    <asp:Literal ID="ltlHiddenUrl" runat="server" />
    <input type="text" id="txtHeaderSearch" class="searchText" name="search" />
    <input type="button" id="btnHeaderSearch" class="searchButton" value="Search" />
    <span id="autoCompleteSpinner" runat="server" class="autoCompleteSpinner"></span>
    <div id="autoCompleteContainer" runat="server" class="autoCompleteContainer"></div>
</div>
