<%@ Page Language="C#" AutoEventWireup="true" Inherits="Error" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>GRSalas - Error</title>
</head>
<body>
    <form id="form1" runat="server">
        <div class="error">
            <h1><asp:Literal runat="server" Text="<%$ Resources:Resource, ErrorAplicacion %>" /></h1>
            <pre><asp:Label ID="lblDescError" runat="server" /></pre>
            <p><a href="Default.aspx"><asp:Literal runat="server" Text="<%$ Resources:Resource, Inicio %>" /></a></p>
        </div>
    </form>
</body>
</html>
