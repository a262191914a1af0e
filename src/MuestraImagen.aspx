<%@ Page Language="C#" AutoEventWireup="true" Inherits="MuestraImagen" %>
