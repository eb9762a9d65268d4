<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.User.UserMaintenance" %>
<div id="divUserMaintenance" runat="server" class="userMaintenance">
    <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="Manage your account" />
    <asp:Label ID="lblDescription" runat="server" CssClass="description" Text="Change your details, your subscriptions or delete them." />
    <ul>
        <li><asp:HyperLink ID="lnkEditUserInformation" runat="server" NavigateUrl="#" Text="Edit user information" /></li>
        <li><asp:HyperLink ID="lnkEditSubscriptions" runat="server" NavigateUrl="#" Text="Edit subscriptions" /></li>
        <li><asp:HyperLink ID="lnkDeleteSubscriptions" runat="server" NavigateUrl="#" Text="Delete subscriptions" /></li>
    </ul>
</div>
