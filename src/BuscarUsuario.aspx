<%@ Page Language="C#" AutoEventWireup="true" Inherits="BuscarUsuario" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <uc:Toolbar ID="ToolbarBusqueda" runat="server" OnBuscarClick="Buscar_Click" OnNuevoClick="Nuevo_Click" OnExcelClick="Excel_Click" OnSalirClick="Salir_Click" />
    <table class="filtro">
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Nombre %>" /></td>
            <td><uc:RalsaraTexto ID="txtNombre" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Apellidos %>" /></td>
            <td><uc:RalsaraTexto ID="txtApellidos" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Email %>" /></td>
            <td><uc:RalsaraTexto ID="txtEmail" runat="server" /></td>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Activo %>" /></td>
            <td><asp:CheckBox ID="chkActivo" runat="server" Checked="true" /></td>
        </tr>
    </table>
    <asp:Label ID="lblNumRegistros" runat="server" />
    <asp:GridView ID="grdBuscar" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="10" CssClass="rejilla"
        OnRowDataBound="grdBuscar_RowDataBound" OnPageIndexChanging="grdBuscar_PageIndexChanging">
        <Columns>
            <asp:TemplateField>
                <HeaderTemplate>
                    <asp:LinkButton ID="lnkDescripcion" runat="server" CommandName="Descripcion" OnClick="OrdenarPor" Text="<%$ Resources:Resource, Nombre %>" />
                </HeaderTemplate>
                <ItemTemplate>
                    <asp:TextBox ID="txtCodigo" runat="server" Text='<%# Eval("ID_USUARIO") %>' style="display:none" />
                    <%# Eval("Descripcion") %>
                </ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <HeaderTemplate>
                    <asp:LinkButton ID="lnkEmail" runat="server" CommandName="EMAIL" OnClick="OrdenarPor" Text="<%$ Resources:Resource, Email %>" />
                </HeaderTemplate>
                <ItemTemplate><%# Eval("EMAIL") %></ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Content>
