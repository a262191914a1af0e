<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/MasterPage.master" Inherits="_Default" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <script type="text/javascript">
        // Pestaña que se muestra: su posición entre las visibles (0 Mis reservas); el servidor la cambia tras paginar, ordenar o aprobar.
        var idTabSeleccionado = 0;

        function MostrarPestana(indice) {
            var pestanas = $('ul.pestanas li');
            indice = Math.min(indice, pestanas.length - 1);
            pestanas.removeClass('activa');
            $('div.pestana').hide();
            if (indice < 0) {
                $('[id$=divMisReservas]').show();
                return;
            }
            pestanas.eq(indice).addClass('activa');
            $('[id$=' + pestanas.eq(indice).attr('data-div') + ']').show();
        }

        // Fila pulsada de Mis reservas o de Mis salas: el servidor abre la reserva (o pregunta si toda la serie o solo la repetición).
        function FilaSeleccionadaMisReservas(indice) {
            LanzarEvento('filaSeleccionadaMisReservas', indice);
        }

        function FilaSeleccionadaMisSalas(indice) {
            LanzarEvento('filaSeleccionadaMisSalas', indice);
        }

        $(function () { MostrarPestana(idTabSeleccionado); });
    </script>
    <div id="paginaPrincipal" runat="server">
        <ul class="pestanas">
            <li id="liMisReservas" runat="server" visible="false" data-div="divMisReservas" onclick="MostrarPestana($(this).index());"><asp:Literal ID="litInfoMisReservas" runat="server" /></li>
            <li id="liMisSalas" runat="server" visible="false" data-div="divMisSalas" onclick="MostrarPestana($(this).index());"><asp:Literal ID="litInfoMisSalas" runat="server" /></li>
            <li id="liMisRecursos" runat="server" visible="false" data-div="divMisRecursos" onclick="MostrarPestana($(this).index());"><asp:Literal ID="litInfoMisRecursos" runat="server" /></li>
        </ul>
        <div id="divMesanjeSinDatos" runat="server" visible="false" class="sinDatos">
            <asp:Label ID="lblMensajeInformativo" runat="server" Text="<%$ Resources:Resource, SinReservasPendientes %>" />
        </div>

        <div id="divMisReservas" runat="server" class="pestana">
            <p><asp:Button ID="btnNuevo" runat="server" OnClick="btnNuevo_Click" /></p>
            <asp:GridView ID="grdMisReservas" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="10" CssClass="rejilla inicio"
                OnRowDataBound="grdMisReservas_RowDataBound" OnPageIndexChanging="grdMisReservas_PageIndexChanging">
                <Columns>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:LinkButton ID="lnkFecha" runat="server" CommandName="Fecha" OnClick="OrdenarPor" Text="<%$ Resources:Resource, Fecha %>" /></HeaderTemplate>
                        <ItemTemplate>
                            <uc:RalsaraTexto ID="txtFecha" runat="server" Text='<%# Eval("Fecha") %>' />
                            <span class="oculto"><uc:RalsaraTexto ID="txtReserva" runat="server" Text='<%# Eval("IdReserva") %>' /><uc:RalsaraTexto ID="txtRepeticion" runat="server" Text='<%# Eval("IdRepeticion") %>' /></span>
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:LinkButton ID="lnkHoraInicio" runat="server" CommandName="HoraInicio" OnClick="OrdenarPor" Text="<%$ Resources:Resource, HoraInicio %>" /></HeaderTemplate>
                        <ItemTemplate><uc:RalsaraTexto ID="txtHoraInicio" runat="server" Text='<%# Eval("HoraInicio") %>' /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:LinkButton ID="lnkHoraFin" runat="server" CommandName="HoraFin" OnClick="OrdenarPor" Text="<%$ Resources:Resource, HoraFin %>" /></HeaderTemplate>
                        <ItemTemplate><uc:RalsaraTexto ID="txtHoraFin" runat="server" Text='<%# Eval("HoraFin") %>' /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:LinkButton ID="lnkNombreSala" runat="server" CommandName="NombreSala" OnClick="OrdenarPor" Text="<%$ Resources:Resource, Sala %>" /></HeaderTemplate>
                        <ItemTemplate><%# Eval("NombreSala") %></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:LinkButton ID="lnkIdPais" runat="server" CommandName="IdPais" OnClick="OrdenarPor" Text="<%$ Resources:Resource, Pais %>" /></HeaderTemplate>
                        <ItemTemplate><span class="oculto"><uc:RalsaraTexto ID="txtIdPais" runat="server" Text='<%# Eval("IdPais") %>' /></span><uc:RalsaraTexto ID="txtDescPais" runat="server" /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:LinkButton ID="lnkDescripcion" runat="server" CommandName="Descripcion" OnClick="OrdenarPor" Text="<%$ Resources:Resource, Descripcion %>" /></HeaderTemplate>
                        <ItemTemplate><%# Eval("Descripcion") %></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:LinkButton ID="lnkEstado" runat="server" CommandName="Estado" OnClick="OrdenarPor" Text="<%$ Resources:Resource, Estado %>" /></HeaderTemplate>
                        <ItemTemplate><uc:RalsaraTexto ID="txtEstado" runat="server" Text='<%# Eval("Estado") %>' /><span class="oculto"><uc:RalsaraTexto ID="txtResponsableSala" runat="server" /></span></ItemTemplate>
                    </asp:TemplateField>
                </Columns>
            </asp:GridView>
        </div>

        <div id="divMisSalas" runat="server" class="pestana">
            <p>
                <input type="button" id="btnAprobarMisSalas" runat="server" value="<%$ Resources:Resource, Aprobar %>" onclick="LanzarEvento('AprobarMisReservasSalas');" />
                <input type="button" id="btnRechazarMisSalas" runat="server" value="<%$ Resources:Resource, Rechazar %>" onclick="LanzarEvento('RechazarMisReservasSalas');" />
            </p>
            <asp:GridView ID="grdMisSalas" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="10" CssClass="rejilla inicio"
                OnRowDataBound="grdMisSalas_RowDataBound" OnPageIndexChanging="grdMisSalas_PageIndexChanging">
                <Columns>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:LinkButton ID="lnkFecha" runat="server" CommandName="Fecha" OnClick="MisSalasOrdenarPor" Text="<%$ Resources:Resource, Fecha %>" /></HeaderTemplate>
                        <ItemTemplate>
                            <uc:RalsaraTexto ID="txtFecha" runat="server" Text='<%# Eval("Fecha") %>' />
                            <span class="oculto"><uc:RalsaraTexto ID="txtReserva" runat="server" Text='<%# Eval("IdReserva") %>' /><uc:RalsaraTexto ID="txtRepeticion" runat="server" Text='<%# Eval("IdRepeticion") %>' /></span>
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:LinkButton ID="lnkHoraInicio" runat="server" CommandName="HoraInicio" OnClick="MisSalasOrdenarPor" Text="<%$ Resources:Resource, HoraInicio %>" /></HeaderTemplate>
                        <ItemTemplate><uc:RalsaraTexto ID="txtHoraInicio" runat="server" Text='<%# Eval("HoraInicio") %>' /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:LinkButton ID="lnkHoraFin" runat="server" CommandName="HoraFin" OnClick="MisSalasOrdenarPor" Text="<%$ Resources:Resource, HoraFin %>" /></HeaderTemplate>
                        <ItemTemplate><uc:RalsaraTexto ID="txtHoraFin" runat="server" Text='<%# Eval("HoraFin") %>' /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:LinkButton ID="lnkSala" runat="server" CommandName="Sala" OnClick="MisSalasOrdenarPor" Text="<%$ Resources:Resource, Sala %>" /></HeaderTemplate>
                        <ItemTemplate><%# Eval("Sala") %></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:LinkButton ID="lnkIdPais" runat="server" CommandName="IdPais" OnClick="MisSalasOrdenarPor" Text="<%$ Resources:Resource, Pais %>" /></HeaderTemplate>
                        <ItemTemplate><span class="oculto"><uc:RalsaraTexto ID="txtIdPais" runat="server" Text='<%# Eval("IdPais") %>' /></span><uc:RalsaraTexto ID="txtDescPais" runat="server" /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:LinkButton ID="lnkDescripcion" runat="server" CommandName="Descripcion" OnClick="MisSalasOrdenarPor" Text="<%$ Resources:Resource, Descripcion %>" /></HeaderTemplate>
                        <ItemTemplate><%# Eval("Descripcion") %></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:LinkButton ID="lnkSolicitante" runat="server" CommandName="Solicitante" OnClick="MisSalasOrdenarPor" Text="<%$ Resources:Resource, Solicitante %>" /></HeaderTemplate>
                        <ItemTemplate><%# Eval("Solicitante") %></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:Literal runat="server" Text="<%$ Resources:Resource, Seleccionar %>" /></HeaderTemplate>
                        <ItemTemplate><asp:CheckBox ID="chkSeleccionar" runat="server" /></ItemTemplate>
                    </asp:TemplateField>
                </Columns>
            </asp:GridView>
        </div>

        <div id="divMisRecursos" runat="server" class="pestana">
            <p><input type="button" id="btnAprobarMisRecursos" runat="server" value="<%$ Resources:Resource, Aprobar %>" onclick="LanzarEvento('AprobarMisReservasRecursos');" /></p>
            <asp:GridView ID="grdMisRecursos" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="10" CssClass="rejilla inicio"
                OnRowDataBound="grdMisRecursos_RowDataBound" OnPageIndexChanging="grdMisRecursos_PageIndexChanging">
                <Columns>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:LinkButton ID="lnkFecha" runat="server" CommandName="Fecha" OnClick="MisRecursosOrdenarPor" Text="<%$ Resources:Resource, Fecha %>" /></HeaderTemplate>
                        <ItemTemplate>
                            <uc:RalsaraTexto ID="txtFecha" runat="server" Text='<%# Eval("Fecha") %>' />
                            <span class="oculto"><uc:RalsaraTexto ID="txtReserva" runat="server" Text='<%# Eval("IdReserva") %>' /><uc:RalsaraTexto ID="txtRepeticion" runat="server" Text='<%# Eval("IdRepeticion") %>' /><uc:RalsaraTexto ID="txtIdTipoRecurso" runat="server" Text='<%# Eval("IdTipoRecurso") %>' /></span>
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:LinkButton ID="lnkHoraInicio" runat="server" CommandName="HoraInicio" OnClick="MisRecursosOrdenarPor" Text="<%$ Resources:Resource, HoraInicio %>" /></HeaderTemplate>
                        <ItemTemplate><uc:RalsaraTexto ID="txtHoraInicio" runat="server" Text='<%# Eval("HoraInicio") %>' /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:LinkButton ID="lnkHoraFin" runat="server" CommandName="HoraFin" OnClick="MisRecursosOrdenarPor" Text="<%$ Resources:Resource, HoraFin %>" /></HeaderTemplate>
                        <ItemTemplate><uc:RalsaraTexto ID="txtHoraFin" runat="server" Text='<%# Eval("HoraFin") %>' /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:LinkButton ID="lnkSala" runat="server" CommandName="Sala" OnClick="MisRecursosOrdenarPor" Text="<%$ Resources:Resource, Sala %>" /></HeaderTemplate>
                        <ItemTemplate><%# Eval("Sala") %></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:LinkButton ID="lnkTipoRecurso" runat="server" CommandName="TipoRecurso" OnClick="MisRecursosOrdenarPor" Text="<%$ Resources:Resource, TipoRecurso %>" /></HeaderTemplate>
                        <ItemTemplate><%# Eval("TipoRecurso") %></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:LinkButton ID="lnkDescripcion" runat="server" CommandName="Descripcion" OnClick="MisRecursosOrdenarPor" Text="<%$ Resources:Resource, Descripcion %>" /></HeaderTemplate>
                        <ItemTemplate><%# Eval("Descripcion") %></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:LinkButton ID="lnkSolicitante" runat="server" CommandName="Solicitante" OnClick="MisRecursosOrdenarPor" Text="<%$ Resources:Resource, Solicitante %>" /></HeaderTemplate>
                        <ItemTemplate><%# Eval("Solicitante") %></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <HeaderTemplate> <asp:Literal runat="server" Text="<%$ Resources:Resource, Seleccionar %>" /></HeaderTemplate>
                        <ItemTemplate><asp:CheckBox ID="chkSeleccionar" runat="server" /></ItemTemplate>
                    </asp:TemplateField>
                </Columns>
            </asp:GridView>
        </div>
    </div>

    <div id="divAbrirSerie" runat="server" visible="false">
        <p><asp:Label ID="lblAbrirReserva" runat="server" Text="<%$ Resources:Resource, AbrirReservaSerie %>" /></p>
        <asp:RadioButtonList ID="rdbAbrirReserva" runat="server">
            <asp:ListItem Value="1" Text="<%$ Resources:Resource, AbrirSerieCompleta %>" Selected="True" />
            <asp:ListItem Value="2" Text="<%$ Resources:Resource, AbrirSoloRepeticion %>" />
        </asp:RadioButtonList>
        <asp:Button ID="btnAceptar" runat="server" Text="<%$ Resources:Resource, Aceptar %>" OnClick="btnAceptar_Click" />
        <asp:Button ID="btnCancelar" runat="server" Text="<%$ Resources:Resource, Cancelar %>" OnClick="btnCancelar_Click" />
    </div>
</asp:Content>
