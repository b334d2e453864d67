<%@ Control Language="C#" AutoEventWireup="true" Inherits="dalroTo.ControlTemplates.TreeViewToolbar, jalneraNavigation" %>
<asp:Panel ID="Panel1" runat="server" CssClass="jalneraNavTVTB" EnableViewState="false" />
