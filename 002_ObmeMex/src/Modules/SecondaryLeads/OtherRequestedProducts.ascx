<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.SecondaryLeads.OtherRequestedProducts" %>
<div id="mainDiv" runat="server" class="otherRequestedProducts"><asp:PlaceHolder ID="phProduct" runat="server" /><asp:HyperLink ID="lnkContinue" runat="server" Text="Continue" /></div>
