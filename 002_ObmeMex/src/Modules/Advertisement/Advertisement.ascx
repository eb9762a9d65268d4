<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Advertisement.Advertisement" %>
<iframe id="ifrmAds" runat="server" frameborder="0" scrolling="no"></iframe>
