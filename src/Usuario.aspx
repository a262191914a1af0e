<%@ Page Language="C#" Theme="GRSalas" AutoEventWireup="true" Inherits="Usuario" MasterPageFile="~/MasterPage.master" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <uc:Toolbar ID="ToolbarEdicion" runat="server" OnGuardarClick="Guardar_Click" OnEliminarClick="Eliminar_Click" OnSalirClick="Salir_Click" />
    <table class="filtro">
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Codigo %>" /></td>
            <td><uc:RalsaraTexto ID="txtCodigo" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Activo %>" /></td>
            <td><asp:CheckBox ID="chkActivo" runat="server" Checked="true" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Nombre %>" /></td>
            <td><uc:RalsaraTexto ID="txtNombre" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Email %>" /></td>
            <td><uc:RalsaraTexto ID="txtEmail" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Apellido1 %>" /></td>
            <td><uc:RalsaraTexto ID="txtApellido1" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Apellido2 %>" /></td>
            <td><uc:RalsaraTexto ID="txtApellido2" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Observaciones %>" /></td>
            <td colspan="3"><uc:RalsaraTexto ID="txtObservaciones" runat="server" /></td>
        </tr>
    </table>
</asp:Content>
