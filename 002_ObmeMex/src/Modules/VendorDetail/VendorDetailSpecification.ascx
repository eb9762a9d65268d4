<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.VendorDetail.VendorDetailSpecification" %>
<asp:Literal ID="vendorDetailSpecificationModuleLiteral" runat="server" />
