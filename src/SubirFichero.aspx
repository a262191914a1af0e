<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/MasterPageEmpty.master" Inherits="SubirFichero" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h1 class="titulo"><asp:Literal runat="server" Text="<%$ Resources:Resource, SubirFoto %>" /></h1>
    <p><asp:FileUpload ID="fupFichero" runat="server" accept="image/*" /></p>
    <p><asp:Button ID="btnSubir" runat="server" Text="<%$ Resources:Resource, Subir %>" OnClick="btnSubir_Click" /></p>
</asp:Content>
