<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.LeadForm.LeadForm" %>
<div class="leadForm">
    <asp:Label ID="lblMessage" runat="server" CssClass="message" />
    <asp:PlaceHolder ID="phContent" runat="server" />
    <asp:PlaceHolder ID="phDownloadContent" runat="server" />
    <asp:HiddenField ID="hdnLeadIds" runat="server" />
    <asp:HiddenField ID="hdnUserId" runat="server" />
    <asp:HiddenField ID="hdnLeadForm" runat="server" />
    <asp:HiddenField ID="hdnCurrentPage" runat="server" Value="0" />
    <asp:HiddenField ID="hdnIsNewUser" runat="server" />
    <asp:Button ID="btnHiddenLeadSubmit" runat="server" OnClick="btnHiddenLeadSubmit_Click" style="display:none;" />
</div>
