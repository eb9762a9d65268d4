<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Controls.Footer" %>
<div id="divFooter" runat="server" class="footer"></div>
