<%@ Page Language="C#" AutoEventWireup="true" Inherits="Login" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>GRSalas</title>
</head>
<body>
    <form id="form1" runat="server">
        <div class="login">
            <h1><asp:Literal ID="litTitulo" runat="server" Text="<%$ Resources:Resource, AccesoGRSalas %>" /></h1>
            <p>
                <asp:Label ID="lblEmail" runat="server" AssociatedControlID="txtEmail" Text="<%$ Resources:Resource, Email %>" />
                <asp:TextBox ID="txtEmail" runat="server" CssClass="texto" />
                <asp:Button ID="btnEntrar" runat="server" Text="<%$ Resources:Resource, Entrar %>" OnClick="btnEntrar_Click" />
            </p>
            <p><asp:Label ID="lblMensaje" runat="server" CssClass="mensajeError" /></p>
        </div>
    </form>
</body>
</html>
