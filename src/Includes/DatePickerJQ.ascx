<%@ Control Language="C#" AutoEventWireup="true" Inherits="Includes_DatePickerJQ" %>
<asp:TextBox ID="TextBoxResultado" runat="server" CssClass="fecha" MaxLength="10"></asp:TextBox>
