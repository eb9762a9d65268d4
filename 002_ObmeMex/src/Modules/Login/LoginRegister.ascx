<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Login.LoginRegister" %>
<div id="login" runat="server" class="loginRegister">
    <ul class="tabs">
        <li>Sign In</li>
        <li id="liRegister" runat="server">Register</li>
    </ul>
    <div id="loginForm" runat="server" class="loginForm" visible="false">
        <asp:Label ID="lblMessage" runat="server" CssClass="error" EnableViewState="false" />
        <ul class="formList">
            <li><asp:Label runat="server" AssociatedControlID="txtEmail" Text="Email" /><asp:TextBox ID="txtEmail" runat="server" /></li>
            <li><asp:Label runat="server" AssociatedControlID="txtPassword" Text="Password" /><asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></li>
        </ul>
        <asp:Button ID="btnLogin" runat="server" Text="Sign In" OnClick="btnLogin_Click" />
    </div>
    <div id="divPasswordReset" runat="server" class="passwordReset" visible="false">
        <h3>Forgot your password?</h3>
        <asp:Label ID="lblforgotPasswordText" runat="server" />
        <asp:TextBox ID="txtForgotPasswordEmail" runat="server" />
        <asp:Button ID="btnForgotPassword" runat="server" Text="Reset Password" OnClick="btnSubmit_Click" />
        <asp:Label ID="lblResetMessage" runat="server" EnableViewState="false" />
    </div>
    <div class="register">
        <asp:Label ID="lblRegisterMessage" runat="server" CssClass="error" EnableViewState="false" />
        <asp:PlaceHolder ID="phRegister" runat="server" />
        <asp:HiddenField ID="hdnCurrentPage" runat="server" />
    </div>
</div>
