<%@ Page Language="C#" Theme="GRSalas" AutoEventWireup="true" MasterPageFile="~/MasterPage.master" Inherits="TipoRecurso" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <uc:Toolbar ID="ToolbarEdicion" runat="server" OnGuardarClick="Guardar_Click" OnEliminarClick="Eliminar_Click" OnSalirClick="Salir_Click" />
    <table class="filtro">
        <tr>
            <td><asp:Literal runat="server" Text="<%$ Resources:Resource, Codigo %>" /></td>
            <td><uc:RalsaraTexto ID="txtCodigo" runat="server" /></td>
            <td><asp:CheckBox ID="chkBaja" runat="server" Text="<%$ Resources:Resource, Baja %>" /></td>
        </tr>
    </table>
    <asp:GridView ID="grdDescripcion" runat="server" AutoGenerateColumns="false" CssClass="rejilla" OnRowDataBound="grdDescripcion_RowDataBound">
        <Columns>
            <asp:TemplateField HeaderText="<%$ Resources:Resource, Idioma %>">
                <ItemTemplate>
                    <asp:Image ID="BanderasImageButton" runat="server" ImageUrl='<%# "~/App_Themes/img/banderas/" + Eval("IDIOMA.IMAGEN") %>' />
                    <asp:Label ID="lblDescIdioma" runat="server" />
                    <asp:HiddenField ID="descIdioma" runat="server" Value='<%# Eval("IDIOMA.DESC_IDIOMA") %>' />
                    <asp:TextBox ID="txtID_IDIOMA" runat="server" Text='<%# Eval("ID_IDIOMA") %>' style="display:none" />
                </ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField HeaderText="<%$ Resources:Resource, Descripcion %>">
                <ItemTemplate>
                    <asp:TextBox ID="txtDescripcion" runat="server" Text='<%# Eval("DESC_TIPO_RECURSO") %>' CssClass="texto" Width="400px" />
                </ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Content>
