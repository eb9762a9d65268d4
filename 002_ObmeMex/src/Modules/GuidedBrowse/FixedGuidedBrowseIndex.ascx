<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.GuidedBrowse.FixedGuidedBrowseIndex" %>
<asp:Literal ID="ltlFixedGuidedBrowseIndex" runat="server" />
