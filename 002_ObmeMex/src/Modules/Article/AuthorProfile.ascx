<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Articles.AuthorProfile" %>
<div class="authorProfile">
<div id="divProfileImg" runat="server" class="author-image" visible="false"><asp:Image ID="authorProfileImg" runat="server" /></div>
<asp:PlaceHolder ID="renderAuthorItems" runat="server" />
</div>
