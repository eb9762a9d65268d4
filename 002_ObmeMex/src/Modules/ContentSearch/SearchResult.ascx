<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.ContentSearch.SearchResult" %>
<asp:Literal ID="bookmarkLink" runat="server" />
<div class="searchResults"><asp:Literal ID="ltlSearchResults" runat="server" /></div>
<input id="btnViewAll" runat="server" type="button" class="button viewAll" value="More..." visible="false" />
<div id="moreResultContent" runat="server" style="display:none"><asp:Literal ID="ltlMoreSearchResult" runat="server" /></div>
