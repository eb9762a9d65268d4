<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.GuidedBrowse.PrebuiltGuidedBrowse" %>
<div class="guidedBrowse">
<div id="guidedBrowseAlphabeticalIndex" runat="server" class="alphabeticalIndex"><asp:Literal ID="ltlAlphabeticalIndex" runat="server" /></div>
<div id="guidedBrowseCurrentOptionSegmentsTitle" runat="server" class="currentOptionSegmentsTitle"><asp:Literal ID="ltlCurrentOptionSegmentsTitle" runat="server" /></div>
<div id="guidedBrowseCurrentOptionsSegments" runat="server" class="currentOptionsSegments"><asp:Literal ID="ltlCurrentOptionsSegments" runat="server" /></div>
<div id="guidedBrowseResults" runat="server" class="results"><asp:Literal ID="ltlResults" runat="server" /></div>
<div id="guidedBrowseNextLevelOptions" runat="server" class="nextLevelOptions"><asp:Literal ID="ltlNextLevelOptions" runat="server" /></div>
</div>
