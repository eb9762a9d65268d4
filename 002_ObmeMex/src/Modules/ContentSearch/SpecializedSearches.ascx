<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.ContentSearch.SpecializedSearches" %>
<asp:Literal ID="ltlSpecializedSearches" runat="server" />
