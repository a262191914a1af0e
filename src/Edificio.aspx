<%@ Page Language="C#" Theme="GRSalas" AutoEventWireup="true" MasterPageFile="~/MasterPage.master" Inherits="Edificio" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <uc:Toolbar ID="ToolbarEdicion" runat="server" OnGuardarClick="Guardar_Click" OnEliminarClick="Eliminar_Click" OnSalirClick="Salir_Click" />
    <table class="filtro">
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Codigo %>" /></td>
            <td><uc:RalsaraTexto ID="txtCodigo" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Baja %>" /></td>
            <td><asp:CheckBox ID="chkBaja" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Nombre %>" /></td>
            <td><uc:RalsaraTexto ID="txtNombre" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Direccion %>" /></td>
            <td><uc:RalsaraTexto ID="txtDireccion" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Pais %>" /></td>
            <td><asp:DropDownList ID="cboPais" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, ZonaHoraria %>" /></td>
            <td><asp:DropDownList ID="cboZonaHoraria" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, RepeticionDias %>" /></td>
            <td><uc:RalsaraNumerico ID="txtRepeticionDias" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, RepeticionVeces %>" /></td>
            <td><uc:RalsaraNumerico ID="txtRepeticionVeces" runat="server" /></td>
        </tr>
    </table>
</asp:Content>
