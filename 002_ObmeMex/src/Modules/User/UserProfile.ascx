<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.User.UserProfile" %>
<div id="divUserProfile" runat="server" class="userProfile">
    <div id="nl" runat="server" visible="false" class="notLoggedIn">Please sign in to see your profile.</div>
    <div id="l" runat="server" class="loggedIn">
        <ul class="formList login">
            <li><span id="errLogin" class="error"></span></li>
            <li><asp:Label runat="server" AssociatedControlID="txtEmail" Text="Email" /><asp:TextBox ID="txtEmail" runat="server" /></li>
            <li><asp:Label runat="server" AssociatedControlID="txtOldPassword" Text="Current password" /><asp:TextBox ID="txtOldPassword" runat="server" TextMode="Password" /></li>
            <li><asp:Label runat="server" AssociatedControlID="txtNewPassword" Text="New password" /><asp:TextBox ID="txtNewPassword" runat="server" TextMode="Password" /></li>
            <li><asp:Label runat="server" AssociatedControlID="txtConfirmPassword" Text="Confirm password" /><asp:TextBox ID="txtConfirmPassword" runat="server" TextMode="Password" /></li>
        </ul>
        <asp:Button ID="btnChangeLogin" runat="server" Text="Change Login" OnClick="btnChangeLogin_Click" />
        <ul class="formList contactInfo">
            <li><asp:Label runat="server" AssociatedControlID="txtFirstName" Text="First name" /><asp:TextBox ID="txtFirstName" runat="server" /></li>
            <li><asp:Label runat="server" AssociatedControlID="txtLastName" Text="Last name" /><asp:TextBox ID="txtLastName" runat="server" /></li>
            <li><asp:Label runat="server" AssociatedControlID="txtInstitution" Text="Institution" /><asp:TextBox ID="txtInstitution" runat="server" /></li>
            <li><asp:Label runat="server" AssociatedControlID="txtAddressLine1" Text="Address" /><asp:TextBox ID="txtAddressLine1" runat="server" /></li>
            <li><asp:Label runat="server" AssociatedControlID="txtAddressLine2" Text="Address (continued)" /><asp:TextBox ID="txtAddressLine2" runat="server" /></li>
            <li><asp:Label runat="server" AssociatedControlID="txtCity" Text="City" /><asp:TextBox ID="txtCity" runat="server" /></li>
            <li><asp:Label runat="server" AssociatedControlID="txtState" Text="State" /><asp:TextBox ID="txtState" runat="server" /></li>
            <li><asp:Label runat="server" AssociatedControlID="txtPostal" Text="Postal code" /><asp:TextBox ID="txtPostal" runat="server" /></li>
            <li><asp:Label runat="server" AssociatedControlID="ddlCountry" Text="Country" /><asp:DropDownList ID="ddlCountry" runat="server" /></li>
            <li><asp:Label runat="server" AssociatedControlID="phoneNumberTextBox" Text="Phone" /><asp:TextBox ID="phoneNumberTextBox" runat="server" /></li>
        </ul>
        <asp:Button ID="btnUpdateContactInfo" runat="server" Text="Update" OnClick="btnUpdateContactInfoField_Click" />
        <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
        <ul class="formList nickname">
            <li><asp:Label runat="server" AssociatedControlID="txtNickname" Text="Nickname" /><asp:TextBox ID="txtNickname" runat="server" /></li>
        </ul>
        <asp:Button ID="btnSetNickname" runat="server" Text="Set Nickname" OnClick="btnSetNickname_Click" />
        <asp:PlaceHolder ID="phField" runat="server" />
        <asp:HyperLink ID="lnkLeadForm" runat="server" Text="Back to the lead form" />
    </div>
</div>
