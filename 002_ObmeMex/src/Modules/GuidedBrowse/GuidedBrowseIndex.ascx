<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.GuidedBrowse.GuidedBrowseIndex" %>
<asp:Literal ID="ltlGuidedBrowseIndex" runat="server" />
