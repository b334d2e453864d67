<%@ Page Language="C#" AutoEventWireup="true" Inherits="dalroTo.Layouts.TreeViewSettings, jalneraNavigation" %>
<%@ Register TagPrefix="jalnera" TagName="TreeViewSettings" Src="~/_controltemplates/15/jalneraNav/TreeViewSettings.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><%= GetRes("btnSettings") %></title>
    <link rel="stylesheet" type="text/css" href="/_layouts/15/jalneraNav/TreeViewMain.css" />
</head>
<body class="jalneraNavSettings">
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <jalnera:TreeViewSettings ID="Settings" runat="server" />
        <div class="jalneraNavSettingsButtons">
            <input type="button" value="<%= GetRes("OKButton") %>" onclick="__doPostBack('<%= Settings.FindControl("UpdatePanel1").UniqueID %>', 'save');" />
        </div>
    </form>
    <script type="text/javascript" src="/_layouts/15/jalneraNav/TreeViewMain.js"></script>
</body>
</html>
