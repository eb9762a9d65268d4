<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.StaticHtml.StaticHtml" %>
<div id="staticHtml" runat="server" class="staticHtml"></div>
