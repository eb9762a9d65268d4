<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Article.DisqusComment" %>
<asp:Literal ID="disqusComment" runat="server" />
