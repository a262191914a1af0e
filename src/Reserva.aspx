<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/MasterPage.master" Inherits="Reserva" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <uc:Toolbar ID="ToolbarEdicion" runat="server" OnGuardarClick="Guardar_Click" OnEliminarClick="Eliminar_Click" OnSalirClick="Salir_Click" />
    <input type="hidden" id="hiddenFecha" runat="server" />
    <input type="hidden" id="hiddenIdSala" runat="server" />
    <input type="hidden" id="hiddenHoraInicio" runat="server" />
    <input type="hidden" id="hiddenHoraFin" runat="server" />
    <asp:HiddenField ID="hdnNombreSolicitante" runat="server" />
    <table class="filtro">
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Codigo %>" /></td>
            <td><uc:RalsaraTexto ID="txtCodigo" runat="server" /><uc:RalsaraTexto ID="txtIdRepeticion" runat="server" Visible="false" /></td>
            <td><asp:Label ID="lblEstado" runat="server" Text="<%$ Resources:Resource, Estado %>" /></td>
            <td>
                <asp:DropDownList ID="cboEstado" runat="server" Enabled="false">
                    <asp:ListItem Value="P" Text="<%$ Resources:Resource, Pendiente %>" />
                    <asp:ListItem Value="A" Text="<%$ Resources:Resource, Aceptado %>" />
                    <asp:ListItem Value="C" Text="<%$ Resources:Resource, Cancelado %>" />
                </asp:DropDownList>
            </td>
            <td rowspan="7"><asp:Image ID="foto" runat="server" Width="200px" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Peticionario %>" /></td>
            <td><uc:RalsaraTexto ID="txtPeticionario" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Solicitante %>" /></td>
            <td>
                <uc:RalsaraTexto ID="txtSolicitante" runat="server" />
                <asp:Button ID="btnSolicitante" runat="server" Text="<%$ Resources:Resource, Buscar %>" OnClick="btnSolicitante_Click" />
                <asp:Button ID="btnSolicitanteVaciar" runat="server" Text="<%$ Resources:Resource, Yo %>" OnClick="btnSolicitanteVaciar_Click" />
            </td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Descripcion %>" /></td>
            <td colspan="3"><uc:RalsaraTexto ID="txtDescripcion" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Pais %>" /></td>
            <td><asp:DropDownList ID="cboPais" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboPais_SelectedIndexChanged" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Edificio %>" /></td>
            <td>
                <asp:DropDownList ID="cboEdificio" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboEdificio_SelectedIndexChanged" />
                <asp:Label ID="lblZonaHoraria" runat="server" />
            </td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Sala %>" /></td>
            <td>
                <asp:DropDownList ID="cboSala" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboSala_SelectedIndexChanged" />
                <asp:ImageButton ID="imgSeleccionarSala" runat="server" ImageUrl="~/App_Themes/img/ico-16x16/find.png" AlternateText="<%$ Resources:Resource, SeleccionarSala %>"
                    ToolTip="<%$ Resources:Resource, SeleccionarSala %>" OnClick="imgSeleccionarSala_Click" />
            </td>
            <td><asp:Label ID="lblCapacidadSala" runat="server" Text="<%$ Resources:Resource, Capacidad %>" /></td>
            <td><asp:Label ID="lblValorCapacidadSala" runat="server" Text="-" /></td>
        </tr>
        <tr>
            <td><asp:Label ID="lblFiltrarPor" runat="server" Text="<%$ Resources:Resource, FiltrarPor %>" /></td>
            <td colspan="3">
                <asp:CheckBox ID="chkVideoconferencia" runat="server" Text="<%$ Resources:Resource, Videoconferencia %>" />
                <asp:CheckBox ID="chkAudiovisual" runat="server" Text="<%$ Resources:Resource, Audiovisual %>" />
            </td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Fecha %>" /></td>
            <td><uc:DatePickerJQ ID="dpFechaInicio" runat="server" /></td>
            <td><asp:Label ID="lblFechaFin" runat="server" Text="<%$ Resources:Resource, FechaFin %>" /></td>
            <td><uc:RalsaraTexto ID="txtFechaFin" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, HoraInicio %>" /></td>
            <td><uc:RalsaraHora ID="txtHoraInicio" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, HoraFin %>" /></td>
            <td><uc:RalsaraHora ID="txtHoraFin" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Observaciones %>" /></td>
            <td colspan="3"><uc:RalsaraTexto ID="txtObservaciones" runat="server" /></td>
        </tr>
    </table>
    <div id="divPeriodicidad" runat="server">
        <asp:Button ID="imgAgregarPeriodicidad" runat="server" Text="<%$ Resources:Resource, Periodicidad %>" OnClick="imgAgregarPeriodicidad_Click1" />
        <asp:Label ID="lblInformePeriodicidad" runat="server" />
    </div>
    <div id="divLeyenda" runat="server" class="leyenda" visible="false">
        <asp:Label ID="lblLibre" runat="server" Text="<%$ Resources:Resource, Libre %>" />
        <asp:Label ID="lblOcupado" runat="server" Text="<%$ Resources:Resource, Ocupada %>" />
        <asp:Label ID="lblSeleccionActual" runat="server" Text="<%$ Resources:Resource, SeleccionActual %>" />
        <asp:Label ID="lblSeleccionada" runat="server" Text="<%$ Resources:Resource, Seleccionada %>" />
    </div>
    <div class="disponibilidad">
        <asp:GridView ID="grdSalasNombre" runat="server" AutoGenerateColumns="false">
            <Columns>
                <asp:BoundField DataField="Descripcion" HeaderText="<%$ Resources:Resource, Sala %>" />
            </Columns>
        </asp:GridView>
        <asp:GridView ID="grdSalas" runat="server" AutoGenerateColumns="false" OnRowDataBound="grdSalas_RowDataBound">
            <Columns>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:DataList ID="dtlHoras" runat="server" RepeatDirection="Horizontal">
                            <ItemTemplate><div style="width:56px"><%# Eval("hora") %></div></ItemTemplate>
                        </asp:DataList>
                    </HeaderTemplate>
                    <ItemTemplate>
                        <uc:RalsaraTexto ID="txtSala" runat="server" Text='<%# Eval("Descripcion") %>' />
                        <input type="hidden" id="txtIdSala" runat="server" value='<%# Eval("Codigo") %>' />
                        <uc:RalsaraTexto ID="txtHoraIni" runat="server" Visible="false" />
                        <uc:RalsaraTexto ID="txtHoraFin" runat="server" Visible="false" />
                        <asp:DataList ID="rptHora" runat="server" RepeatDirection="Horizontal" OnItemDataBound="rptHoras_ItemDataBound">
                            <ItemTemplate>
                                <asp:Panel ID="pnl" runat="server" CssClass="celda-hora">
                                    <asp:Label ID="lbl" runat="server" Text="&nbsp;" ToolTip='<%# Eval("hora") %>' />
                                    <asp:Label ID="lblHora" runat="server" Text='<%# Eval("hora") %>' />
                                </asp:Panel>
                            </ItemTemplate>
                        </asp:DataList>
                    </ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
    </div>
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
            <asp:TemplateField>
                <ItemTemplate><asp:ImageButton ID="imgBorrarRecurso" runat="server" CommandName="Delete" ImageUrl="~/App_Themes/img/ico-16x16/delete.png" /></ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
    <h2><asp:Literal runat="server" Text="<%$ Resources:Resource, Asistentes %>" />
        <asp:ImageButton ID="imgAddAsistente" runat="server" ImageUrl="~/App_Themes/img/ico-16x16/add.png" AlternateText="<%$ Resources:Resource, AnadirAsistente %>" OnClick="imgAddAsistente_Click" /></h2>
    <div id="divConvocatoria" runat="server">
        <input type="hidden" id="hiddenIdConvocatoria" runat="server" />
        <asp:GridView ID="grdAsistentes" runat="server" AutoGenerateColumns="false" CssClass="rejilla" OnRowDataBound="grdAsistentes_RowDataBound" OnRowDeleting="grdAsistentes_RowDeleting">
            <Columns>
                <asp:TemplateField HeaderText="<%$ Resources:Resource, Email %>">
                    <ItemTemplate><asp:TextBox ID="txtEmail" runat="server" Text='<%# Eval("EMAIL_ASISTENTE") %>' autocomplete="off" /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="<%$ Resources:Resource, Nombre %>">
                    <ItemTemplate><asp:TextBox ID="txtNombreCompleto" runat="server" Text='<%# Eval("NOMBRE_ASISTENTE") %>' autocomplete="off" /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <ItemTemplate><asp:ImageButton ID="imgBorrarAsistente" runat="server" CommandName="Delete" ImageUrl="~/App_Themes/img/ico-16x16/delete.png" /></ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
        <div id="lstPersonas" runat="server" class="lista-personas"></div>
    </div>
</asp:Content>
