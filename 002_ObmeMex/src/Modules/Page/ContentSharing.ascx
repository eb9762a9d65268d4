<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Page.ContentSharing" %>
<div id="divContentSharing" runat="server" class="contentSharing"><asp:Literal ID="ltlContentSharing" runat="server" /></div>
<asp:HiddenField ID="hdnContentId" runat="server" />
<asp:HiddenField ID="hdnPrivacyPolicy" runat="server" />
<asp:HiddenField ID="hdnUserInfo" runat="server" />
<asp:HiddenField ID="hdnContentUrl" runat="server" />
<asp:HiddenField ID="hdnContentType" runat="server" />
