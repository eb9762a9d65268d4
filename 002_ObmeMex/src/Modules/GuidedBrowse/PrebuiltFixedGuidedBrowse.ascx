<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.GuidedBrowse.PrebuiltFixedGuidedBrowse" %>
<div class="guidedBrowse fixedGuidedBrowse">
<div id="guidedBrowseAlphabeticalIndex" runat="server" class="alphabeticalIndex"><asp:Literal ID="alphabeticalIndex" runat="server" /></div>
<div id="guidedBrowseCurrentOptionSegmentsTitle" runat="server" class="currentOptionSegmentsTitle"><asp:Literal ID="currentOptionSegmentsTitle" runat="server" /></div>
<div id="guidedBrowseCurrentOptionsSegments" runat="server" class="currentOptionsSegments"><asp:Literal ID="currentOptionsSegments" runat="server" /></div>
<div id="guidedBrowseResults" runat="server" class="results"><asp:Literal ID="results" runat="server" /></div>
<div id="guidedBrowseNextLevelOptions" runat="server" class="nextLevelOptions"><asp:Literal ID="nextLevelOptions" runat="server" /></div>
</div>
