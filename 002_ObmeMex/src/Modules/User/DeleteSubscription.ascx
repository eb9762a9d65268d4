<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.User.DeleteSubscription" %>
<div class="deleteSubscription">
    <asp:CheckBox ID="chkDeleteNewsletter" runat="server" Text="Delete my newsletter subscriptions" />
    <asp:HiddenField ID="hdnDeleteNewsletter" runat="server" />
    <asp:CheckBox ID="chkDeleteOptIn" runat="server" Text="Delete my opt-in subscriptions" />
    <asp:HiddenField ID="hdnDeleteOptIn" runat="server" />
    <asp:CheckBox ID="chkDeleteTechnology" runat="server" Text="Delete my technology subscriptions" />
    <asp:HiddenField ID="hdnDeleteTechnology" runat="server" />
    <input type="button" class="deleteSubscriptions" value="Delete" />
    <div id="modalPopup" class="jqmWindow" style="display:none;">Are you sure you want to delete the selected subscriptions?</div>
</div>
