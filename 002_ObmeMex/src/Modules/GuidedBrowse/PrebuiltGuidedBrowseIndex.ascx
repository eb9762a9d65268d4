<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.GuidedBrowse.PrebuiltGuidedBrowseIndex" %>
<asp:Literal ID="ltlGuidedBrowseIndex" runat="server" />
