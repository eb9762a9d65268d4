<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Login.PasswordProtected" %>
<div class="passwordProtected">
    <h3><asp:Literal ID="ltlTitle" runat="server" /></h3>
    <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" />
    <asp:HiddenField ID="hdnFixedUrlId" runat="server" />
    <asp:HiddenField ID="hdnMessage" runat="server" />
</div>
