<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Exhibition.ExhibitionVendorSpecial" %>
<div id="divExhibitionVendorSpecial" runat="server" class="exhibitionVendorSpecial"></div>
