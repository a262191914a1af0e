<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALVAVEX_GRSalas.UI.Includes.SessionTimeOut" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>GRSalas</title>
</head>
<body>
    <form id="form1" runat="server">
        <div class="sesionCaducada">
            <h1><asp:Literal runat="server" Text="<%$ Resources:Resource, SesionCaducada %>" /></h1>
            <asp:Button ID="btnConectar" runat="server" Text="<%$ Resources:Resource, Conectar %>" OnClick="btnConectar_Click" />
        </div>
    </form>
</body>
</html>
