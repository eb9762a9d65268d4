<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Forum.ForumThreadList" %>
<%@ Register TagPrefix="vp" TagName="Pager" Src="~/Controls/Pager.ascx" %>
<div id="forumThreadListSortingDiv" runat="server" class="forumThreadListSorting"></div>
<asp:Label ID="lblMessage" runat="server" />
<asp:PlaceHolder ID="forumThreadListPlaceHolder" runat="server" />
<vp:Pager ID="forumThreadListPager" runat="server" Visible="false" />
