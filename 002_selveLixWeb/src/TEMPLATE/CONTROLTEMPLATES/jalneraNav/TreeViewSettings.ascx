<%@ Control Language="C#" AutoEventWireup="true" Inherits="dalroTo.ControlTemplates.TreeViewSettings, jalneraNavigation" %>
<asp:UpdateProgress ID="UpdateProgress1" runat="server" AssociatedUpdatePanelID="UpdatePanel1">
    <ProgressTemplate><img src="/_layouts/15/images/jalneraNav/loader7.gif" alt="" /></ProgressTemplate>
</asp:UpdateProgress>
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
    <ContentTemplate>
        <ul class="jalneraNavSettingsTabs">
            <li><a href="#<%= Page1.ClientID %>">1</a></li>
            <li><a href="#<%= Page2.ClientID %>">2</a></li>
            <li><a href="#<%= Page3.ClientID %>">3</a></li>
            <li><a href="#<%= Page4.ClientID %>">4</a></li>
            <li><a href="#<%= Page5.ClientID %>">5</a></li>
        </ul>
        <asp:Panel ID="Page1" runat="server" CssClass="jalneraNavSettingsPage" />
        <asp:Panel ID="Page2" runat="server" CssClass="jalneraNavSettingsPage" />
        <asp:Panel ID="Page3" runat="server" CssClass="jalneraNavSettingsPage" />
        <asp:Panel ID="Page4" runat="server" CssClass="jalneraNavSettingsPage" />
        <asp:Panel ID="Page5" runat="server" CssClass="jalneraNavSettingsPage" />
    </ContentTemplate>
</asp:UpdatePanel>
