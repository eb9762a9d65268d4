<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Header.SubHomes" %>
<asp:Literal ID="ltlSubHomeMenu" runat="server" />
