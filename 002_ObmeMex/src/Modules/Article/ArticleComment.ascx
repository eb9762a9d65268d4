<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Articles.ArticleComment" %>
<div class="articleComment">
<asp:Label ID="lblError" runat="server" CssClass="error" />
<div><label>Name</label> <asp:TextBox ID="txtCmtUserName" runat="server" /></div>
<div><label>E-mail</label> <asp:TextBox ID="txtCmtEmail" runat="server" /></div>
<div><label>Comment</label> <asp:TextBox ID="txtCmtComment" runat="server" TextMode="MultiLine" /></div>
<asp:Button ID="btnPostComment" runat="server" Text="Post Comment" OnClick="btnPostComment_Click" />
<asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
</div>
