<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Header.NavigationMenu" %>
<asp:SiteMapDataSource ID="smdsMap" runat="server" ShowStartingNode="true" />
<asp:Menu ID="mnuNavigation" runat="server" DataSourceID="smdsMap" Orientation="Horizontal" StaticDisplayLevels="2" CssClass="navigationMenu" OnMenuItemDataBound="mnuNavigation_MenuItemDataBound" />
