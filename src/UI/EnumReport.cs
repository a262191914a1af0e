namespace RALVAVEX_GRSalas.UI.EnumReport
{
    /// <summary>
    /// Exportación que una página deja en la sesión "Report" para Includes/ExcelTable.aspx, con su listado en "__dataToExportToExcel__".
    /// </summary>
    public enum Report
    {
        /// <summary>Reservas de un rango de fechas (ExportarDatos.aspx): lista de ReservaExcel.</summary>
        ExportarDatos,
        /// <summary>Registro de aprobaciones de salas (ExportarLogOperacionesSalas.aspx): lista de LogOperacionesSalaExcel.</summary>
        LogOperacionesSalasExcel
    }
}
