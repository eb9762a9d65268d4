<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Article.VideoPlayList" %>
<asp:Literal ID="VideoPlayListLtl" runat="server" />
