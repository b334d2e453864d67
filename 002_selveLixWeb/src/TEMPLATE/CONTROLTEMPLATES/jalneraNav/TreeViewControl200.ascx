<%@ Control Language="C#" AutoEventWireup="true" Inherits="dalroTo.ControlTemplates.TreeViewControl200, jalneraNavigation" %>
<asp:Literal ID="Styles" runat="server" EnableViewState="false" />
<div id="TV<%= GetContext() %>" class="jalneraNavTV" data-init="<%= GetInitData() %>"></div>
<%= GetOverrideLeftNavReg() %>
