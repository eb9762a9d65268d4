<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Forum.ForumThreadPost" %>
<script type="text/javascript" src="https://www.google.com/recaptcha/api.js" async defer></script>
<div class="forumThreadPost">
    <div id="divTopicRow" runat="server" class="row"><asp:Literal ID="ltlTopic" runat="server" /> <asp:DropDownList ID="ddlTopic" runat="server" AutoPostBack="false" OnSelectedIndexChanged="ddlTopic_SelectedIndexChanged" /></div>
    <div class="row"><asp:Literal ID="ltlSubject" runat="server" /> <asp:TextBox ID="txtSubject" runat="server" />
        <asp:RequiredFieldValidator ID="rfvSubject" runat="server" ControlToValidate="txtSubject" ErrorMessage="Please enter a subject" /></div>
    <div id="divPostRow" runat="server" class="row"><asp:TextBox ID="txtBody" runat="server" TextMode="MultiLine" /></div>
    <div id="receiveEmail" runat="server" class="row"><asp:CheckBox ID="chkReceiveEmail" runat="server" /> <asp:Literal ID="ltlReceiveEmail" runat="server" Text="E-mail me when someone replies" /></div>
    <div id="recaptchaControl" runat="server" class="g-recaptcha"></div>
    <asp:Label ID="lblCaptchaValidateMessage" runat="server" Visible="false" Text="Please confirm that you are not a robot." />
    <asp:Button ID="btnSave" runat="server" Text="Post" OnClick="btnSave_Click" />
    <asp:Button ID="btnSaveThreadPost" runat="server" Text="Save and add a post" OnClick="btnSaveThreadPost_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
</div>
