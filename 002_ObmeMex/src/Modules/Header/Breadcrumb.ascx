<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Header.Breadcrumb" %>
<div class="breadcrumb"><asp:Literal ID="ltlContent" runat="server" /></div>
