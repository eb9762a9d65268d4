<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Articles.ArticleTools" %>
<ul class="articleTools">
<li id="liEmailButton" runat="server" class="email"><a href="javascript:void(0);" onclick="VP.ArticleTools.EmailToFriend(this);">Email</a></li>
<li id="liPrintButton" runat="server" class="print"><a href="javascript:window.print();">Print</a></li>
<li id="Bookmark" runat="server" class="bookmark"><a href="javascript:void(0);" onclick="VP.ArticleTools.Bookmark();">Bookmark</a></li>
<li id="ShareThisPage" runat="server" class="shareThis"><a id="ck_sharethis" href="javascript:void(0);">Share</a> <a id="ck_facebook"></a><a id="ck_digg"></a><a id="ck_twitter"></a></li>
</ul>
<asp:HiddenField ID="hdnArticleId" runat="server" />
<asp:HiddenField ID="hdnPrivacyPolicy" runat="server" />
<asp:HiddenField ID="hdnUserInfo" runat="server" />
