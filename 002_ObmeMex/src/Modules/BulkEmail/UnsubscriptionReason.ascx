<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.BulkEmail.UnsubscriptionReason" %>
<div class="unsubscriptionReason">
    <asp:Literal ID="ltlUnsubscriptionReasons" runat="server" />
</div>
