<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/MasterPage.master" Inherits="Sala" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <uc:Toolbar ID="ToolbarEdicion" runat="server" OnGuardarClick="Guardar_Click" OnEliminarClick="Eliminar_Click" OnSalirClick="Salir_Click" />
    <table class="filtro">
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Codigo %>" /></td>
            <td><uc:RalsaraTexto ID="txtCodigo" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Baja %>" /></td>
            <td><asp:CheckBox ID="chkBaja" runat="server" /></td>
            <td rowspan="6">
                <asp:Image ID="foto" runat="server" ImageUrl="~/App_Themes/img/UI/imagen_no_disponible.png" Width="200px" /><br />
                <asp:Button ID="imgAbrirSala" runat="server" Text="<%$ Resources:Resource, SubirFoto %>" OnClientClick="AbrirEmergente('SubirFichero.aspx', 180, 420); return false;" />
                <asp:Button ID="imgBorrarFoto" runat="server" Text="<%$ Resources:Resource, BorrarFoto %>" OnClick="imgBorrarFoto_Click" />
            </td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Nombre %>" /></td>
            <td><uc:RalsaraTexto ID="txtNombre" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Reservable %>" /></td>
            <td><asp:CheckBox ID="chkReservable" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Pais %>" /></td>
            <td><asp:DropDownList ID="cboPais" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboPais_SelectedIndexChanged" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Edificio %>" /></td>
            <td><asp:DropDownList ID="cboEdificio" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboEdificio_SelectedIndexChanged" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, TipoSala %>" /></td>
            <td>
                <asp:DropDownList ID="cboTipoSala" runat="server" AutoPostBack="true">
                    <asp:ListItem Value="" Text="<%$ Resources:Resource, Seleccione %>" />
                    <asp:ListItem Value="N" Text="<%$ Resources:Resource, Normal %>" />
                    <asp:ListItem Value="F" Text="<%$ Resources:Resource, Formacion %>" />
                    <asp:ListItem Value="E" Text="<%$ Resources:Resource, Especial %>" />
                </asp:DropDownList>
            </td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, EmailResponsable %>" /></td>
            <td><uc:RalsaraTexto ID="txtEmailAprobador" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Planta %>" /></td>
            <td><uc:RalsaraTexto ID="txtPlanta" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Capacidad %>" /></td>
            <td><uc:RalsaraNumerico ID="txtCapacidad" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Audiovisual %>" /></td>
            <td><asp:CheckBox ID="chkAudiovisual" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Videoconferencia %>" /></td>
            <td><asp:CheckBox ID="chkVideoConferencia" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, ReservableFinSemana %>" /></td>
            <td><asp:CheckBox ID="chkReservableFinSemana" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, RepeticionDias %>" /></td>
            <td><uc:RalsaraNumerico ID="txtRepeticionDias" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, RepeticionVeces %>" /></td>
            <td><uc:RalsaraNumerico ID="txtRepeticionVeces" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, CuentaOffice %>" /></td>
            <td><asp:TextBox ID="txtCuentaOffice" runat="server" CssClass="texto" AutoPostBack="true" OnTextChanged="txt_OnCuentaOfficeChanged" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, LoginCuenta %>" /></td>
            <td><uc:RalsaraTexto ID="txtLoginCuenta" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, PassCuenta %>" /></td>
            <td><uc:RalsaraTexto ID="txtPassCuenta" runat="server" TextMode="Password" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, PassCuenta2 %>" /></td>
            <td><uc:RalsaraTexto ID="txtPassCuenta2" runat="server" TextMode="Password" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Observaciones %>" /></td>
            <td colspan="3"><uc:RalsaraTexto ID="txtObservaciones" runat="server" /></td>
        </tr>
    </table>
    <h2><asp:Literal runat="server" Text="<%$ Resources:Resource, Recursos %>" />
        <asp:ImageButton ID="imgAdd" runat="server" ImageUrl="~/App_Themes/img/ico-16x16/add.png" AlternateText="<%$ Resources:Resource, AnadirRecurso %>" OnClick="imgAdd_Click" /></h2>
    <asp:GridView ID="grdRecursosSala" runat="server" AutoGenerateColumns="false" CssClass="rejilla" OnRowDataBound="grdRecursosSala_RowDataBound" OnRowDeleting="grdRecursosSala_RowDeleting">
        <Columns>
            <asp:TemplateField HeaderText="<%$ Resources:Resource, TipoRecurso %>">
                <ItemTemplate>
                    <asp:DropDownList ID="cboTipoRecurso" runat="server" />
                    <uc:RalsaraTexto ID="txtIdTipoRecurso" runat="server" Visible="false" Text='<%# (int)Eval("ID_TIPO_RECURSO") > 0 ? Eval("ID_TIPO_RECURSO").ToString() : "" %>' />
                </ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField HeaderText="<%$ Resources:Resource, EmailResponsable %>">
                <ItemTemplate><uc:RalsaraTexto ID="txtEmailResponsable" runat="server" Text='<%# Eval("EMAIL_RESPONSABLE") %>' /></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <ItemTemplate><asp:ImageButton ID="imgBorrarRecurso" runat="server" CommandName="Delete" ImageUrl="~/App_Themes/img/ico-16x16/delete.png" /></ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Content>
