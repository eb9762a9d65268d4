<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.CategoryModules.CategoryDetail" %>
<div class="categoryDetail"><asp:Literal ID="categoryDescriptionLiteral" runat="server" /></div>
