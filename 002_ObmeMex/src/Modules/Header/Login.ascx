<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Header.Login" %>
<div class="login">
    <asp:Literal ID="ltlWelcome" runat="server" />
    <asp:HyperLink ID="lnkMyAccount" runat="server" CssClass="myaccount-link" Text="My Account" ToolTip="My Account" />
    <asp:HyperLink ID="lnkLoginPopup" runat="server" CssClass="login-link" Text="Sign In" ToolTip="Sign In" />
    <asp:HyperLink ID="lnkRegisterPopup" runat="server" CssClass="register-link" Text="Register" ToolTip="Register" />
</div>
