<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.VendorDetail.OfficeSetup" %>
<div id="divOfficeSetupModule" runat="server"><asp:PlaceHolder ID="phVendors" runat="server" /><asp:HyperLink ID="lnkSave" runat="server" /></div>
