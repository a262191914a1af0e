<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/MasterPage.master" Inherits="Preferencia" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <uc:Toolbar ID="ToolbarEdicion" runat="server" OnGuardarClick="Guardar_Click" OnEliminarClick="Eliminar_Click" OnSalirClick="Salir_Click" />
    <table class="filtro">
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Usuario %>" /></td>
            <td colspan="3"><uc:RalsaraTexto ID="txtUsuario" runat="server" Enabled="false" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Pais %>" /></td>
            <td><asp:DropDownList ID="cboPais" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboPais_SelectedIndexChanged" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Edificio %>" /></td>
            <td><asp:DropDownList ID="cboEdificio" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboEdificio_SelectedIndexChanged" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Sala %>" /></td>
            <td><asp:DropDownList ID="cboSala" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, ZonaHoraria %>" /></td>
            <td><asp:DropDownList ID="cboZonaHoraria" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Idioma %>" /></td>
            <td><asp:DropDownList ID="cboIdioma" runat="server" /></td>
        </tr>
    </table>
</asp:Content>
