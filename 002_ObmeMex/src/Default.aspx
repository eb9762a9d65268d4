<%@ Page Language="C#" AutoEventWireup="false" Inherits="ObmeMex._Default" %>
<%@ Register TagPrefix="vp" Namespace="MelraDex.Web.UI" Assembly="VerticalPlatform" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <asp:PlaceHolder ID="phShortcutIcon" runat="server" />
    <asp:PlaceHolder ID="phCanonicalTag" runat="server" />
    <asp:PlaceHolder ID="phMetaDescription" runat="server" />
    <asp:PlaceHolder ID="phMetaKeywords" runat="server" />
    <asp:PlaceHolder ID="phMetaRobots" runat="server" />
    <asp:PlaceHolder ID="openGraphMetaTags" runat="server" />
    <vp:StyleSheetCombiner ID="VpStyles" runat="server"><link rel="stylesheet" type="text/css" href="/Handlers/CommonStyleSheet.ashx" /></vp:StyleSheetCombiner>
    <script type="text/javascript" src="/Handlers/AllSitesCommonJavaScript.ashx"></script>
    <script type="text/javascript" src="/Handlers/CommonJavaScript.ashx"></script>
    <script type="text/javascript" src="/Handlers/SiteSpecificHeaderScript.ashx"></script>
    <asp:PlaceHolder ID="PlaceHolderPageSpecificStyles" runat="server" />
    <asp:PlaceHolder ID="phIESpecific" runat="server" />
    <asp:PlaceHolder ID="phHeaderScript" runat="server" />
    <asp:PlaceHolder ID="phMetaReferrer" runat="server" />
    <asp:PlaceHolder ID="phSchemaAttributes" runat="server" />
    <asp:PlaceHolder ID="phCustomAdCode" runat="server" />
    <asp:PlaceHolder ID="phWebAnalyticsTop" runat="server" />
</head>
<body>
    <vp:VPForm ID="frmMain" runat="server">
        <asp:PlaceHolder ID="phTemplate" runat="server" />
    </vp:VPForm>
    <asp:PlaceHolder ID="phWebAnalyticsBottom" runat="server" />
    <script type="text/javascript" src="/Handlers/AllSitesCommonFooterJavaScript.ashx"></script>
    <asp:PlaceHolder ID="phBody" runat="server" />
</body>
</html>
