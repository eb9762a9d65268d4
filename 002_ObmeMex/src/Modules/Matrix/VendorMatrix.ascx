<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Matrix.VendorMatrix" %>
<asp:GridView ID="gvVendors" runat="server" AutoGenerateColumns="false" CssClass="vendorMatrix" OnRowDataBound="gvVendors_RowDataBound">
	<Columns>
		<asp:TemplateField>
			<HeaderTemplate><asp:HyperLink ID="lnkVendorName" runat="server" Text="Company" /></HeaderTemplate>
			<ItemTemplate><%# Server.HtmlEncode((string)Eval("Vendor.Name")) %></ItemTemplate>
		</asp:TemplateField>
		<asp:TemplateField HeaderText="Address">
			<ItemTemplate><asp:Literal ID="ltlVendorAddress" runat="server" /></ItemTemplate>
		</asp:TemplateField>
		<asp:TemplateField HeaderText="Phone">
			<ItemTemplate><asp:Literal ID="ltlVendorPhone" runat="server" /></ItemTemplate>
		</asp:TemplateField>
	</Columns>
</asp:GridView>
