<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Header.HeaderTitle" %>
<asp:Literal ID="ltlHeaderTitle" runat="server" />
