<%@ Page Language="C#" %>
<%@ Register TagPrefix="WebPartPages" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="jalnera" Namespace="dalroTo" Assembly="jalneraNavigation" %>
<!DOCTYPE html>
<%-- A web part page of the example: the jalnera Navigation web part in a web part zone --%>
<html>
<head runat="server">
    <title>jalnera Navigation</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <WebPartPages:SPWebPartManager ID="WebPartManager" runat="server">
            <jalnera:jalnera_Navigation_WebPart ID="g_e2c5a467_7e70_4718_9b06_26c16e2c7ef4" runat="server" Title="jalnera Navigation" />
        </WebPartPages:SPWebPartManager>
    </form>
</body>
</html>
