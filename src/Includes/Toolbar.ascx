<%@ Control Language="C#" AutoEventWireup="true" Inherits="Includes_Toolbar" %>
<div class="toolbar">
    <h1 class="titulo"><asp:Literal ID="litTitulo" runat="server" /></h1>
    <ul class="botones">
        <li runat="server" id="liBuscar"><asp:ImageButton ID="BotonBuscar" runat="server" ImageUrl="~/App_Themes/img/ico-16x16/find.png" OnClick="Boton_Click" CommandName="Buscar" /><asp:LinkButton ID="LinkBuscar" runat="server" Text="Buscar" OnClick="Boton_Click" CommandName="Buscar" /></li>
        <li runat="server" id="liNuevo"><asp:ImageButton ID="BotonNuevo" runat="server" ImageUrl="~/App_Themes/img/ico-16x16/add.png" OnClick="Boton_Click" CommandName="Nuevo" /><asp:LinkButton ID="LinkNuevo" runat="server" Text="Nuevo" OnClick="Boton_Click" CommandName="Nuevo" /></li>
        <li runat="server" id="liGuardar"><asp:ImageButton ID="BotonGuardar" runat="server" ImageUrl="~/App_Themes/img/ico-16x16/disk.png" OnClick="Boton_Click" CommandName="Guardar" /><asp:LinkButton ID="LinkGuardar" runat="server" Text="Guardar" OnClick="Boton_Click" CommandName="Guardar" /></li>
        <li runat="server" id="liReservar"><asp:ImageButton ID="BotonReservar" runat="server" ImageUrl="~/App_Themes/img/ico-16x16/door_in.png" OnClick="Boton_Click" CommandName="Reservar" /><asp:LinkButton ID="LinkReservar" runat="server" Text="Reservar" OnClick="Boton_Click" CommandName="Reservar" /></li>
        <li runat="server" id="liEliminar"><asp:ImageButton ID="BotonEliminar" runat="server" ImageUrl="~/App_Themes/img/ico-16x16/delete.png" OnClick="Boton_Click" CommandName="Eliminar" /><asp:LinkButton ID="LinkEliminar" runat="server" Text="Eliminar" OnClick="Boton_Click" CommandName="Eliminar" /></li>
        <li runat="server" id="liExcel"><asp:ImageButton ID="BotonExcel" runat="server" ImageUrl="~/App_Themes/img/ico-16x16/excel.png" OnClick="Boton_Click" CommandName="Excel" /><asp:LinkButton ID="LinkExcel" runat="server" Text="Excel" OnClick="Boton_Click" CommandName="Excel" /></li>
        <li runat="server" id="liSalir"><asp:ImageButton ID="BotonSalir" runat="server" ImageUrl="~/App_Themes/img/ico-16x16/door_out.png" OnClick="Boton_Click" CommandName="Salir" /><asp:LinkButton ID="LinkSalir" runat="server" Text="Salir" OnClick="Boton_Click" CommandName="Salir" /></li>
    </ul>
</div>
