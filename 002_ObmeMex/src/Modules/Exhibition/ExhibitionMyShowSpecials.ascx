<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Exhibition.ExhibitionMyShowSpecials" %>
<asp:HyperLink ID="lnkSpecialsPopup" runat="server" CssClass="mySpecials" NavigateUrl="javascript:void(0)" />
