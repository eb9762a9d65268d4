<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.LeadForm.LeadFormThankYou" %>
<div class="leadFormThankYou">
    <asp:PlaceHolder ID="phThankYou" runat="server" />
    <asp:PlaceHolder ID="phAssociatedDocuments" runat="server" />
</div>
