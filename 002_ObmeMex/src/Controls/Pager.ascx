<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Controls.Pager" %>
<asp:Literal ID="ltlPager1" runat="server" />
