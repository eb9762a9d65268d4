<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.ProductDetail.RequestInformation" %>
<div class="requestInformationModule"><asp:Literal ID="ltlRequestInfoSection" runat="server" /></div>
