<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Directory.Directory" %>
<asp:Literal ID="ltlDescription" runat="server" />
<div class="directory"><asp:Literal ID="ltlList" runat="server" /></div>
