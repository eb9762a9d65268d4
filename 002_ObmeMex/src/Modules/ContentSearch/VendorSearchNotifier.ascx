<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.ContentSearch.VendorSearchNotifier" %>
<div class="vendorSearchNotifier"><asp:Literal ID="notifier" runat="server" /></div>
