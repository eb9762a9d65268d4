<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Matrix.CategoryMatrix" %>
<asp:GridView ID="gvCategories" runat="server" AutoGenerateColumns="false" CssClass="categoryMatrix" OnRowDataBound="gvCategories_RowDataBound">
	<Columns>
		<asp:BoundField DataField="Information" HeaderText="Element" />
		<asp:TemplateField>
			<ItemTemplate><asp:Literal ID="ltlInformation" runat="server" /></ItemTemplate>
		</asp:TemplateField>
	</Columns>
</asp:GridView>
