<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Forum.ForumThreadPostList" %>
<%@ Register TagPrefix="vp" TagName="Pager" Src="~/Controls/Pager.ascx" %>
<div class="forumLinks"><asp:HyperLink ID="lnkTopicsPage" runat="server" Text="Topics" /> <asp:HyperLink ID="lnkThreadsPage" runat="server" Text="Threads" /> <asp:HyperLink ID="lnkNewPost" runat="server" Text="Reply" /></div>
<vp:Pager ID="PagerPostListTop" runat="server" />
<asp:Repeater ID="rptrForumThreadPost" runat="server" OnItemDataBound="rptrForumThreadPost_ItemDataBound">
    <ItemTemplate>
        <div class="forumPost">
            <div class="postAuthor">
                <div id="divUserName" runat="server" class="userName"><asp:HyperLink ID="lnkUserName" runat="server" /></div>
                <div id="divNickname" runat="server" class="nickname"></div>
                <div id="divNoOfPosts" runat="server" class="posts"></div>
                <div id="divRegisteredDate" runat="server" class="joined"></div>
                <asp:HyperLink ID="lnkViewProfile" runat="server" Text="View profile" />
            </div>
            <div id="divSubject" runat="server" class="subject"></div>
            <div id="divTimeStamp" runat="server" class="timeStamp"></div>
            <span id="spnPostId" runat="server" class="postId"></span>
            <div id="divPost" runat="server" class="post"></div>
            <div class="postLinks"><asp:HyperLink ID="lnkReply" runat="server" Text="Reply" /> <asp:HyperLink ID="lnkQuote" runat="server" Text="Quote" /> <asp:HyperLink ID="lnkReportAbuse" runat="server" Text="Report abuse" /> <asp:HyperLink ID="lnkDetail" runat="server" Text="Link" /></div>
        </div>
    </ItemTemplate>
</asp:Repeater>
<asp:Literal ID="noForumThreadPost" runat="server" Text="There are no posts in this thread yet." />
<vp:Pager ID="PagerPostListBottom" runat="server" />
<div class="forumLinks"><asp:HyperLink ID="lnkTopicsPage1" runat="server" Text="Topics" /> <asp:HyperLink ID="lnkThreadsPage1" runat="server" Text="Threads" /> <asp:HyperLink ID="lnkNewPost1" runat="server" Text="Reply" /></div>
