<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.CategoryModules.RelatedCategories" %>
<asp:Literal ID="relatedCategoryLiteral" runat="server" />
