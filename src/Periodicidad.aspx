<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/MasterPageEmpty.master" Inherits="Periodicidad" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <uc:Toolbar ID="ToolbarEdicion" runat="server" OnGuardarClick="Guardar_Click" OnSalirClick="Salir_Click" />
    <table class="filtro">
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, HoraInicio %>" /></td>
            <td><uc:RalsaraHora ID="txtHoraInicio" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, HoraFin %>" /></td>
            <td><uc:RalsaraHora ID="txtHoraFin" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Frecuencia %>" /></td>
            <td colspan="3">
                <asp:DropDownList ID="cboFrecuencia" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboFrecuencia_SelectedIndexChanged">
                    <asp:ListItem Value="D" Text="<%$ Resources:Resource, Diaria %>" />
                    <asp:ListItem Value="S" Text="<%$ Resources:Resource, Semanal %>" />
                    <asp:ListItem Value="M" Text="<%$ Resources:Resource, Mensual %>" />
                </asp:DropDownList>
            </td>
        </tr>
    </table>
    <div id="divDiario" runat="server">
        <asp:Literal runat="server" Text="<%$ Resources:Resource, Cada %>" /> <uc:RalsaraNumerico ID="txtIntervaloDias" runat="server" Numero="1" />
        <asp:Literal runat="server" Text="<%$ Resources:Resource, Dias %>" />
    </div>
    <div id="divSemanal" runat="server" visible="false">
        <asp:Literal runat="server" Text="<%$ Resources:Resource, Cada %>" /> <uc:RalsaraNumerico ID="txtIntervaloSemanas" runat="server" Numero="1" />
        <asp:Literal runat="server" Text="<%$ Resources:Resource, Semanas %>" />:
        <asp:CheckBox ID="chkLunes" runat="server" Text="<%$ Resources:Resource, Lunes %>" />
        <asp:CheckBox ID="chkMartes" runat="server" Text="<%$ Resources:Resource, Martes %>" />
        <asp:CheckBox ID="chkMiercoles" runat="server" Text="<%$ Resources:Resource, Miercoles %>" />
        <asp:CheckBox ID="chkJueves" runat="server" Text="<%$ Resources:Resource, Jueves %>" />
        <asp:CheckBox ID="chkViernes" runat="server" Text="<%$ Resources:Resource, Viernes %>" />
        <asp:CheckBox ID="chkSabado" runat="server" Text="<%$ Resources:Resource, Sabado %>" />
        <asp:CheckBox ID="chkDomingo" runat="server" Text="<%$ Resources:Resource, Domingo %>" />
    </div>
    <div id="divMensual" runat="server" visible="false">
        <p>
            <asp:RadioButton ID="rdbMensualOpcion1" runat="server" GroupName="Mensual" Checked="true" Text="<%$ Resources:Resource, ElDia %>" />
            <uc:RalsaraNumerico ID="txtDiaMes" runat="server" Numero="1" />
            <asp:Literal runat="server" Text="<%$ Resources:Resource, Cada %>" /> <uc:RalsaraNumerico ID="txtIntervaloMesesElDia" runat="server" Numero="1" />
            <asp:Literal runat="server" Text="<%$ Resources:Resource, Meses %>" />
        </p>
        <p>
            <asp:RadioButton ID="rdbMensualOpcion2" runat="server" GroupName="Mensual" Text="<%$ Resources:Resource, El %>" />
            <asp:DropDownList ID="cboOrdenMes" runat="server">
                <asp:ListItem Value="1" Text="<%$ Resources:Resource, Primer %>" />
                <asp:ListItem Value="2" Text="<%$ Resources:Resource, Segundo %>" />
                <asp:ListItem Value="3" Text="<%$ Resources:Resource, Tercero %>" />
                <asp:ListItem Value="4" Text="<%$ Resources:Resource, Cuarto %>" />
                <asp:ListItem Value="-1" Text="<%$ Resources:Resource, Ultimo %>" />
            </asp:DropDownList>
            <asp:DropDownList ID="cboDiasSemana" runat="server">
                <asp:ListItem Value="1" Text="<%$ Resources:Resource, Lunes %>" />
                <asp:ListItem Value="2" Text="<%$ Resources:Resource, Martes %>" />
                <asp:ListItem Value="3" Text="<%$ Resources:Resource, Miercoles %>" />
                <asp:ListItem Value="4" Text="<%$ Resources:Resource, Jueves %>" />
                <asp:ListItem Value="5" Text="<%$ Resources:Resource, Viernes %>" />
                <asp:ListItem Value="6" Text="<%$ Resources:Resource, Sabado %>" />
                <asp:ListItem Value="7" Text="<%$ Resources:Resource, Domingo %>" />
            </asp:DropDownList>
            <asp:Literal runat="server" Text="<%$ Resources:Resource, Cada %>" /> <uc:RalsaraNumerico ID="txtInteravaloMeses" runat="server" Numero="1" />
            <asp:Literal runat="server" Text="<%$ Resources:Resource, Meses %>" />
        </p>
    </div>
    <table class="filtro">
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Fecha %>" /></td>
            <td><uc:DatePickerJQ ID="dpFechaInicio" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, NumeroRepeticiones %>" /></td>
            <td><uc:RalsaraNumerico ID="txtNumeroRepeticiones" runat="server" Numero="1" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, FechaFin %>" /></td>
            <td><uc:RalsaraTexto ID="txtFechaFin" runat="server" /></td>
        </tr>
    </table>
</asp:Content>
