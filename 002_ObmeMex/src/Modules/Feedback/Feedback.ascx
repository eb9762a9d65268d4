<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Feedback.Feedback" %>
<div id="content" runat="server" class="feedback">
    <div id="dvContent" runat="server">
        <p><asp:Literal ID="ltlBodyMessage" runat="server" /></p>
        <div class="row"><label>Your e-mail</label> <asp:TextBox ID="txtFrom" runat="server" />
            <asp:RequiredFieldValidator ID="rfvFrom" runat="server" ControlToValidate="txtFrom" ErrorMessage="Please enter your e-mail address" ValidationGroup="feedback" />
            <asp:RegularExpressionValidator ID="revEmail" runat="server" ControlToValidate="txtFrom" ValidationExpression="^[^@\s]+@[^@\s]+\.[^@\s]+$" ErrorMessage="Please enter a valid e-mail address" ValidationGroup="feedback" /></div>
        <div class="row"><label>Subject</label> <asp:TextBox ID="txtSubject" runat="server" />
            <asp:RequiredFieldValidator ID="rfvSubject" runat="server" ControlToValidate="txtSubject" ErrorMessage="Please enter a subject" ValidationGroup="feedback" /></div>
        <div class="row"><label>Message</label> <asp:TextBox ID="txtMessage" runat="server" TextMode="MultiLine" />
            <asp:RequiredFieldValidator ID="rfvMessage" runat="server" ControlToValidate="txtMessage" ErrorMessage="Please enter a message" ValidationGroup="feedback" /></div>
        <asp:Panel ID="requestErrorCodePanel" runat="server" Visible="false" CssClass="row"><label>Request error code</label> <asp:TextBox ID="requestErrorCodeTextBox" runat="server" />
            <asp:HiddenField ID="requestErrorCodeHMACHiddenField" runat="server" /></asp:Panel>
        <asp:Label ID="lblError" runat="server" Visible="false" CssClass="error" />
        <asp:Button ID="btnSend" runat="server" Text="Send" OnClick="btnSend_Click" ValidationGroup="feedback" />
    </div>
    <div id="dvMessage" runat="server" visible="false">
        <div id="msgContent" runat="server" class="message"><asp:Literal ID="ltlThankYouMessage" runat="server" /></div>
        <asp:Button ID="btnOk" runat="server" Text="OK" OnClick="btnOK_Click" CausesValidation="false" />
    </div>
</div>
