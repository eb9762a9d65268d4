<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Forum.ForumTopic" %>
<div class="forumTopics"><asp:Literal ID="ltlForumTopic" runat="server" /></div>
<asp:Panel ID="suggestForumTopicPanel" runat="server" CssClass="suggestTopic">
    <asp:TextBox ID="txtSuggestion" runat="server" />
    <asp:RequiredFieldValidator ID="rfvSuggestion" runat="server" ControlToValidate="txtSuggestion" ErrorMessage="Please enter a topic" ValidationGroup="suggestTopic" />
    <asp:Button ID="btnSuggest" runat="server" Text="Suggest" OnClick="btnSuggest_Click" ValidationGroup="suggestTopic" />
</asp:Panel>
