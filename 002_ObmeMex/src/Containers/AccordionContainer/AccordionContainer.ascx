<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Containers.AccordionContainer.AccordionContainer" %>
<div id="divContainer" runat="server" class="AccordionContainer">
    <div id="divHeader" runat="server" class="containerHeader"><h2><asp:Literal ID="ltlTitle" runat="server" /></h2></div>
    <div id="contentPane" runat="server" class="containerContent"></div>
</div>
