<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Header.HeaderImage" %>
<asp:HyperLink ID="lnkHeader" runat="server" CssClass="headerImage">
    <asp:Image ID="imgHeader" runat="server" />
    <asp:Label ID="lblHeaderText" runat="server" CssClass="headerText" />
</asp:HyperLink>
