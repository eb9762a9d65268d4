<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Controls.Tags" %>
<asp:Panel ID="pnlTagNames" runat="server" CssClass="tagNames" />
<asp:Panel ID="pnlTagAdd" runat="server" CssClass="tagAdd">
    <input type="text" id="txtTagName" class="tagName" />
    <input type="button" id="btnAddTag" class="addTag" value="Add Tag" />
</asp:Panel>
<asp:Panel ID="pnlMessage" runat="server" CssClass="tagMessage" />
