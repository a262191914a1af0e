using System;
using System.Collections;
using RALVAVEX_GRSalas.UI;
using RALVAVEX_GRSalas.UI.EnumReport;
using RALVAVEX_GRSalas.UI.Helpers;

/// <summary>
/// Exportación a Excel de las páginas de exportación (ExportarDatos, ExportarLogOperacionesSalas): envía al navegador, como
/// fichero de Excel, el listado de la sesión "__dataToExportToExcel__" con las columnas de la exportación de la sesión "Report".
/// </summary>
public class Includes_ExcelTable : Includes_ExcelReport
{
    #region Eventos
    protected override void Page_Load(object sender, EventArgs e)
    {
        IEnumerable datos = (IEnumerable)GetSessionObject("__dataToExportToExcel__");

        if ((Report)GetSessionObject("Report") == Report.ExportarDatos)
            EnviarExcel(datos, typeof(ReservaExcel), "Reservas.xls");
        else
            EnviarExcel(datos, typeof(LogOperacionesSalaExcel), "LogAprobaciones.xls");
    }
    #endregion
}
