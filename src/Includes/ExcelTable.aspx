<%@ Page Language="C#" AutoEventWireup="true" EnableViewState="false" Inherits="Includes_ExcelTable" %>
