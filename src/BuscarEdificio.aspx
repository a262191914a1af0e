<%@ Page Language="C#" AutoEventWireup="true" Inherits="BuscarEdificio" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <uc:Toolbar ID="ToolbarBusqueda" runat="server" OnBuscarClick="Buscar_Click" OnNuevoClick="Nuevo_Click" OnExcelClick="Excel_Click" OnSalirClick="Salir_Click" />
    <table class="filtro">
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Nombre %>" /></td>
            <td><uc:RalsaraTexto ID="txtNombre" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Pais %>" /></td>
            <td><asp:DropDownList ID="cboPais" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, ZonaHoraria %>" /></td>
            <td><asp:DropDownList ID="cboZonaHoraria" runat="server" /></td>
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
                <HeaderTemplate> <asp:LinkButton ID="lnkDescripcion" runat="server" CommandName="Descripcion" OnClick="OrdenarPor" Text="<%$ Resources:Resource, Nombre %>" /></HeaderTemplate>
                <ItemTemplate><%# Eval("Descripcion") %></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <HeaderTemplate> <asp:LinkButton ID="lnkDireccion" runat="server" CommandName="Direccion" OnClick="OrdenarPor" Text="<%$ Resources:Resource, Direccion %>" /></HeaderTemplate>
                <ItemTemplate><%# Eval("Direccion") %></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <HeaderTemplate> <asp:LinkButton ID="lnkIdPais" runat="server" CommandName="IdPais" OnClick="OrdenarPor" Text="<%$ Resources:Resource, Pais %>" /></HeaderTemplate>
                <ItemTemplate><asp:TextBox ID="txtIdPais" runat="server" Visible="false" Text='<%# Eval("IdPais") %>' /><asp:TextBox ID="txtDescPais" runat="server" ReadOnly="true" CssClass="celda" /></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <HeaderTemplate> <asp:LinkButton ID="lnkZonaHoraria" runat="server" CommandName="ZonaHoraria" OnClick="OrdenarPor" Text="<%$ Resources:Resource, ZonaHoraria %>" /></HeaderTemplate>
                <ItemTemplate><%# Eval("ZonaHoraria") %></ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Content>
