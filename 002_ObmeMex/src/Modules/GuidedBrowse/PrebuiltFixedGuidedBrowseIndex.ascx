<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.GuidedBrowse.PrebuiltFixedGuidedBrowseIndex" %>
<asp:Literal ID="ltlFixedGuidedBrowseIndex" runat="server" />
