<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.ContentSearch.SearchHeader" %>
<asp:PlaceHolder ID="subHeadingPlaceHolder" runat="server" />
<div id="searchHeaderDiv" runat="server" class="searchHeader"><asp:PlaceHolder ID="headerPlaceHolder" runat="server" /></div>
