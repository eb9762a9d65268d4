<%@ Control Language="C#" AutoEventWireup="false" Inherits="MelraDex.Web.UI.TemplateBase" %>
<div class="template">
    <div id="HeaderPane" runat="server" class="headerPane"></div>
    <div class="columns">
        <div id="LeftPane" runat="server" class="leftPane"></div>
        <div id="ContentPane" runat="server" class="contentPane"></div>
        <div id="RightPane" runat="server" class="rightPane"></div>
    </div>
    <div id="FooterPane" runat="server" class="footerPane"></div>
</div>
