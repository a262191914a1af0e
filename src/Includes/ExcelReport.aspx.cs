using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;

/// <summary>
/// Exportación a Excel de las páginas de búsqueda: envía al navegador, como fichero de Excel, el listado que la página
/// ha dejado en la sesión "__dataToExportToExcel__", con una columna por cada propiedad pública de sus elementos.
/// </summary>
public class Includes_ExcelReport : PageBase
{
    #region Eventos
    protected virtual void Page_Load(object sender, EventArgs e)
    {
        IEnumerable datos = (IEnumerable)GetSessionObject("__dataToExportToExcel__");
        List<object> filas = datos.Cast<object>().ToList();
        EnviarExcel(filas, filas.Count > 0 ? filas[0].GetType() : null, "Listado.xls");
    }
    #endregion

    #region Métodos protegidos
    /// <summary>
    /// Envía las filas como el fichero de Excel indicado: una columna por cada propiedad pública del tipo de las filas
    /// (sin tipo, una hoja vacía).
    /// </summary>
    protected void EnviarExcel(IEnumerable filas, Type tipoFila, string fichero)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /></head><body><table border=\"1\">");
        if (tipoFila != null)
        {
            PropertyInfo[] columnas = tipoFila.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            sb.Append("<tr>");
            foreach (PropertyInfo columna in columnas)
                sb.Append("<th>" + HttpUtility.HtmlEncode(columna.Name) + "</th>");
            sb.Append("</tr>");
            foreach (object fila in filas)
            {
                sb.Append("<tr>");
                foreach (PropertyInfo columna in columnas)
                    sb.Append("<td>" + HttpUtility.HtmlEncode(Convert.ToString(columna.GetValue(fila, null))) + "</td>");
                sb.Append("</tr>");
            }
        }
        sb.Append("</table></body></html>");

        Response.Clear();
        Response.ContentType = "application/vnd.ms-excel";
        Response.ContentEncoding = Encoding.UTF8;
        Response.AddHeader("Content-Disposition", "attachment; filename=" + fichero);
        Response.Write(sb.ToString());
    }
    #endregion
}
