<%@ Page Language="C#" AutoEventWireup="true" Inherits="ExportarLogOperacionesSalas" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <uc:Toolbar ID="ToolbarBusqueda" runat="server" OnExcelClick="Excel_Click" OnSalirClick="Salir_Click" />
    <table class="filtro">
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, FechaInicio %>" /></td>
            <td><uc:DatePickerJQ ID="dpFechaInicio" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, FechaFin %>" /></td>
            <td><uc:DatePickerJQ ID="dpFechaFin" runat="server" /></td>
        </tr>
    </table>
</asp:Content>
