<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Advertisement.OasAdvertisement" %>
<asp:PlaceHolder ID="phAdvertisement" runat="server" />
