<%@ Page Language="C#" AutoEventWireup="true" Inherits="BuscarTipoRecurso" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <uc:Toolbar ID="ToolbarBusqueda" runat="server" OnBuscarClick="Buscar_Click" OnNuevoClick="Nuevo_Click" OnExcelClick="Excel_Click" OnSalirClick="Salir_Click" />
    <table class="filtro">
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Descripcion %>" /></td>
            <td><uc:RalsaraTexto ID="txtDescripcion" runat="server" /></td>
            <td><asp:CheckBox ID="chkBaja" runat="server" Text="<%$ Resources:Resource, Baja %>" /></td>
        </tr>
    </table>
    <p><asp:Label ID="lblNumRegistros" runat="server" /></p>
    <asp:GridView ID="grdBuscar" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="10" CssClass="rejilla"
        OnRowDataBound="grdBuscar_RowDataBound" OnPageIndexChanging="grdBuscar_PageIndexChanging">
        <Columns>
            <asp:TemplateField>
                <HeaderTemplate>
                    <asp:LinkButton ID="lnkCodigo" runat="server" CommandName="Codigo" OnClick="OrdenarPor" Text="<%$ Resources:Resource, Codigo %>" />
                </HeaderTemplate>
                <ItemTemplate>
                    <asp:TextBox ID="txtCodigo" runat="server" Text='<%# Eval("Codigo") %>' style="display:none" /><%# Eval("Codigo") %>
                </ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <HeaderTemplate>
                    <asp:LinkButton ID="lnkDescripcion" runat="server" CommandName="Descripcion" OnClick="OrdenarPor" Text="<%$ Resources:Resource, Descripcion %>" />
                </HeaderTemplate>
                <ItemTemplate><%# Eval("Descripcion") %></ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Content>
