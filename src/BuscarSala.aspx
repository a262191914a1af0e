<%@ Page Language="C#" AutoEventWireup="true" Inherits="BuscarSala" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <uc:Toolbar ID="ToolbarBusqueda" runat="server" OnBuscarClick="Buscar_Click" OnNuevoClick="Nuevo_Click" OnExcelClick="Excel_Click" OnSalirClick="Salir_Click" />
    <table class="filtro">
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Sala %>" /></td>
            <td><uc:RalsaraTexto ID="txtSala" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Pais %>" /></td>
            <td><asp:DropDownList ID="cboPais" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboPais_SelectedIndexChanged" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Edificio %>" /></td>
            <td><asp:DropDownList ID="cboEdificio" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboEdificio_SelectedIndexChanged" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, TipoSala %>" /></td>
            <td>
                <asp:DropDownList ID="cboTipoSala" runat="server">
                    <asp:ListItem Value="" Text="<%$ Resources:Resource, Todos %>" />
                    <asp:ListItem Value="N" Text="<%$ Resources:Resource, Normal %>" />
                    <asp:ListItem Value="F" Text="<%$ Resources:Resource, Formacion %>" />
                    <asp:ListItem Value="E" Text="<%$ Resources:Resource, Especial %>" />
                </asp:DropDownList>
            </td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, AudioVideo %>" /></td>
            <td>
                <asp:DropDownList ID="cboVideoAudio" runat="server">
                    <asp:ListItem Value="" Text="<%$ Resources:Resource, Todos %>" />
                    <asp:ListItem Value="A" Text="<%$ Resources:Resource, Audiovisual %>" />
                    <asp:ListItem Value="V" Text="<%$ Resources:Resource, Videoconferencia %>" />
                </asp:DropDownList>
            </td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, TipoRecurso %>" /></td>
            <td><asp:DropDownList ID="cboTipoRecurso" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Baja %>" /></td>
            <td><asp:CheckBox ID="chkBaja" runat="server" /></td>
        </tr>
    </table>
    <p><asp:Label ID="lblNumRegistros" runat="server" /></p>
    <asp:GridView ID="grdBuscar" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="10" CssClass="rejilla"
        OnRowDataBound="grdBuscar_RowDataBound" OnPageIndexChanging="grdBuscar_PageIndexChanging">
        <Columns>
            <asp:TemplateField>
                <HeaderTemplate> <asp:LinkButton ID="lnkCodigo" runat="server" CommandName="Codigo" OnClick="OrdenarPor" Text="<%$ Resources:Resource, Codigo %>" /></HeaderTemplate>
                <ItemTemplate><asp:TextBox ID="txtCodigo" runat="server" ReadOnly="true" CssClass="celda" Text='<%# Eval("Codigo") %>' /></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <HeaderTemplate> <asp:LinkButton ID="lnkDescripcion" runat="server" CommandName="Descripcion" OnClick="OrdenarPor" Text="<%$ Resources:Resource, Sala %>" /></HeaderTemplate>
                <ItemTemplate><%# Eval("Descripcion") %></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <HeaderTemplate> <asp:LinkButton ID="lnkEdificio" runat="server" CommandName="Edificio" OnClick="OrdenarPor" Text="<%$ Resources:Resource, Edificio %>" /></HeaderTemplate>
                <ItemTemplate><%# Eval("Edificio") %></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <HeaderTemplate> <asp:LinkButton ID="lnkIdPais" runat="server" CommandName="IdPais" OnClick="OrdenarPor" Text="<%$ Resources:Resource, Pais %>" /></HeaderTemplate>
                <ItemTemplate><asp:TextBox ID="txtIdPais" runat="server" Visible="false" Text='<%# Eval("IdPais") %>' /><asp:TextBox ID="txtDescPais" runat="server" ReadOnly="true" CssClass="celda" /></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <HeaderTemplate> <asp:LinkButton ID="lnkTipoSala" runat="server" CommandName="TipoSala" OnClick="OrdenarPor" Text="<%$ Resources:Resource, TipoSala %>" /></HeaderTemplate>
                <ItemTemplate><asp:TextBox ID="txtTipoSala" runat="server" ReadOnly="true" CssClass="celda" Text='<%# Eval("TipoSala") %>' /></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <HeaderTemplate> <asp:LinkButton ID="lnkCapacidad" runat="server" CommandName="Capacidad" OnClick="OrdenarPor" Text="<%$ Resources:Resource, Capacidad %>" /></HeaderTemplate>
                <ItemTemplate><%# Eval("Capacidad") %></ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Content>
