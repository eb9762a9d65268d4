<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.User.PasswordReset" %>
<div class="passwordReset">
    <ul class="formList">
        <li>
            <asp:Label runat="server" AssociatedControlID="txtEmail" Text="Email" />
            <asp:TextBox ID="txtEmail" runat="server" />
            <asp:RequiredFieldValidator ID="rfvEmail" runat="server" ControlToValidate="txtEmail" ErrorMessage="Please enter your email." Display="Dynamic" />
            <asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="txtEmail" ValidationExpression="[^@\s]+@[^@\s]+" ErrorMessage="Please enter a valid email." Display="Dynamic" />
        </li>
        <li><asp:Literal ID="LiteralPasswordMsg" runat="server" /></li>
        <li>
            <asp:Label runat="server" AssociatedControlID="txtPassword" Text="New password" />
            <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" />
            <asp:RequiredFieldValidator ID="rfvPassword" runat="server" ControlToValidate="txtPassword" ErrorMessage="Please enter a password." Display="Dynamic" />
        </li>
        <li>
            <asp:Label runat="server" AssociatedControlID="txtConfirmPass" Text="Confirm password" />
            <asp:TextBox ID="txtConfirmPass" runat="server" TextMode="Password" />
            <asp:RequiredFieldValidator ID="rfvConfirmPass" runat="server" ControlToValidate="txtConfirmPass" ErrorMessage="Please confirm the password." Display="Dynamic" />
            <asp:CompareValidator ID="cvConfirmPassword" runat="server" ControlToValidate="txtConfirmPass" ControlToCompare="txtPassword" ErrorMessage="The passwords do not match." Display="Dynamic" />
        </li>
    </ul>
    <p class="message"><asp:Literal ID="ltlMessage" runat="server" EnableViewState="false" /></p>
    <asp:Button ID="btnOk" runat="server" Text="Reset Password" OnClick="btnOk_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
</div>
