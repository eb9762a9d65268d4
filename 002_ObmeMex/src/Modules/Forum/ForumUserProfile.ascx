<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Forum.ForumUserProfile" %>
<%@ Register TagPrefix="vp" TagName="Pager" Src="~/Controls/Pager.ascx" %>
<div class="forumUserProfile">
    <div class="userName"><asp:Literal ID="ltlUserName" runat="server" /></div>
    <span id="spanNickname" runat="server" class="nickname"><asp:Literal ID="ltlNickName" runat="server" /></span>
    <div class="posts"><asp:Literal ID="ltlPostCount" runat="server" /></div>
    <div class="joined"><asp:Literal ID="ltlJoined" runat="server" /></div>
</div>
<vp:Pager ID="PagerPostListTop" runat="server" />
<asp:PlaceHolder ID="phPostList" runat="server" />
<vp:Pager ID="PagerPostListBottom" runat="server" />
