<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Forum.ForumThreadPostDetail" %>
<div id="divPost" runat="server" class="post"></div>
<asp:HyperLink ID="lnkBack" runat="server" Text="Back to the thread" />
