<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Forum.ForumThread" %>
<%@ Register TagPrefix="vp" TagName="Pager" Src="~/Controls/Pager.ascx" %>
<asp:Literal ID="ltlTopicDescription" runat="server" />
<asp:HyperLink ID="lnkNewThread" runat="server" CssClass="newThread" Text="Start a new thread" />
<vp:Pager ID="PagerPostListTop" runat="server" />
<asp:Repeater ID="rptrForumThread" runat="server" OnItemDataBound="rptrForumThread_ItemDataBound">
    <HeaderTemplate><table class="forumThreads"><tr>
        <th><asp:HyperLink ID="hlnkTitle" runat="server" Text="Thread" /></th>
        <th><asp:HyperLink ID="hlnkPosts" runat="server" Text="Posts" /></th>
        <th><asp:HyperLink ID="hlnkOwner" runat="server" Text="Started by" /></th>
        <th><asp:HyperLink ID="hlnkDate" runat="server" Text="Last post" /></th></tr>
    </HeaderTemplate>
    <ItemTemplate><tr>
        <td><asp:HyperLink ID="lnkTitle" runat="server" /></td>
        <td><div id="divNoOfPosts" runat="server" class="posts"></div></td>
        <td><div id="divOwner" runat="server" class="owner"></div></td>
        <td><asp:Literal ID="ltlLastPostTimeStamp" runat="server" /> <asp:Literal ID="ltlLastPostAuthor" runat="server" /></td></tr>
    </ItemTemplate>
    <FooterTemplate></table></FooterTemplate>
</asp:Repeater>
<vp:Pager ID="PagerPostListBottom" runat="server" />
<asp:HiddenField ID="hdnSortOrder" runat="server" />
