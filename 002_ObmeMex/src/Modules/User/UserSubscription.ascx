<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.User.UserSubscription" %>
<div class="userSubscription">
    <asp:PlaceHolder ID="phSelect" runat="server" />
    <asp:PlaceHolder ID="phContent" runat="server" />
    <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
</div>
