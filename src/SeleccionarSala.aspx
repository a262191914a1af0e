<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/MasterPageEmpty.master" Inherits="SeleccionarSala" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <uc:Toolbar ID="ToolbarEdicion" runat="server" OnSalirClick="Salir_Click" />
    <table class="filtro">
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Pais %>" /></td>
            <td><asp:DropDownList ID="cboPais" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboPais_SelectedIndexChanged" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Edificio %>" /></td>
            <td><asp:DropDownList ID="cboEdificio" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboEdificio_SelectedIndexChanged" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Fecha %>" /></td>
            <td><uc:DatePickerJQ ID="dpFechaInicio" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, HoraInicio %>" /></td>
            <td><uc:RalsaraHora ID="txtHoraInicio" runat="server" />
                <asp:Literal runat="server" Text="<%$ Resources:Resource, HoraFin %>" /> <uc:RalsaraHora ID="txtHoraFin" runat="server" /></td>
        </tr>
    </table>
    <div class="leyenda">
        <asp:Label ID="lblLibre" runat="server" Text="<%$ Resources:Resource, Libre %>" />
        <asp:Label ID="lblOcupado" runat="server" Text="<%$ Resources:Resource, Ocupada %>" />
        <asp:Label ID="lblSeleccionada" runat="server" Text="<%$ Resources:Resource, Seleccionada %>" />
    </div>
    <div class="disponibilidad">
        <asp:GridView ID="grdSalas" runat="server" AutoGenerateColumns="false" OnRowDataBound="grdSalas_RowDataBound" OnSelectedIndexChanged="grdSalas_SelectedIndexChanged">
            <Columns>
                <asp:TemplateField HeaderText="<%$ Resources:Resource, Sala %>">
                    <ItemTemplate>
                        <asp:LinkButton ID="lnkSala" runat="server" CommandName="Select" Text='<%# Eval("Descripcion") %>' ToolTip="<%$ Resources:Resource, SeleccionarSala %>" />
                        <uc:RalsaraTexto ID="txtIdSala" runat="server" Visible="false" Text='<%# Eval("Codigo") %>' />
                        <uc:RalsaraTexto ID="txtSala" runat="server" Visible="false" Text='<%# Eval("Descripcion") %>' />
                        <uc:RalsaraTexto ID="txtHoraIni" runat="server" Visible="false" Text='<%# Eval("HoraIni") %>' />
                        <uc:RalsaraTexto ID="txtMinIni" runat="server" Visible="false" Text='<%# Eval("MinIni") %>' />
                        <uc:RalsaraTexto ID="txtHoraFin" runat="server" Visible="false" Text='<%# Eval("HoraFin") %>' />
                        <uc:RalsaraTexto ID="txtMinFin" runat="server" Visible="false" Text='<%# Eval("MinFin") %>' />
                        <input type="hidden" id="txtSolicitante" runat="server" value='<%# Eval("Solicitante") %>' />
                    </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:DataList ID="dtlHoras" runat="server" RepeatDirection="Horizontal">
                            <ItemTemplate><div style="width:56px"><%# Eval("hora") %></div></ItemTemplate>
                        </asp:DataList>
                    </HeaderTemplate>
                    <ItemTemplate>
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
</asp:Content>
