<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALVAVEX_GRSalas.UI.Includes.BuscarUsuarioGesusu" MasterPageFile="~/MasterPageEmpty.master" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <uc:Toolbar ID="ToolbarBusqueda" runat="server" OnBuscarClick="Buscar_Click" OnExcelClick="Excel_Click" OnSalirClick="Salir_Click" />
    <table class="filtro">
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Nombre %>" /></td>
            <td><uc:RalsaraTexto ID="txtNombre" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Apellido1 %>" /></td>
            <td><uc:RalsaraTexto ID="txtApellido1" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Apellido2 %>" /></td>
            <td><uc:RalsaraTexto ID="txtApellido2" runat="server" /></td>
        </tr>
    </table>
    <asp:Label ID="lblNumRegistros" runat="server" />
    <asp:GridView ID="grdBuscar" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="10" CssClass="rejilla"
        OnRowDataBound="grdBuscar_RowDataBound" OnPageIndexChanging="grdBuscar_PageIndexChanging">
        <Columns>
            <asp:TemplateField HeaderText="<%$ Resources:Resource, Nombre %>">
                <ItemTemplate>
                    <asp:TextBox ID="txtCodigo" runat="server" Text='<%# Eval("ID_PERSONA") %>' style="display:none" />
                    <asp:TextBox ID="txtApellido1" runat="server" Text='<%# Eval("APELLIDO1") %>' style="display:none" />
                    <asp:TextBox ID="txtApellido2" runat="server" Text='<%# Eval("APELLIDO2") %>' style="display:none" />
                    <asp:TextBox ID="txtDescripcion" runat="server" Text='<%# Eval("NOMBRE") %>' ReadOnly="true" style="border:0;background:transparent;cursor:pointer" />
                </ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField HeaderText="<%$ Resources:Resource, Email %>">
                <ItemTemplate>
                    <asp:TextBox ID="txtEmail" runat="server" Text='<%# Eval("EMAIL") %>' ReadOnly="true" style="border:0;background:transparent;cursor:pointer" />
                </ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Content>
