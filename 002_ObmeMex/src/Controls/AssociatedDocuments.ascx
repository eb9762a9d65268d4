<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Controls.AssociatedDocuments" %>
<asp:PlaceHolder ID="phContent" runat="server" />
