/*
 * Exports room reservations between two picked dates to Excel. Page_PreInit picks a bare master
 * page when TipoBusqueda is "lista" and the full one otherwise. Salir_Click also depends on that
 * parameter: when TipoBusqueda is present it closes the parent modal, otherwise it clears
 * ListadoUsuario and returns to Default.aspx. Excel_Click puts the reservation list under
 * __dataToExportToExcel__ and Report.ExportarDatos under Report, then opens ExcelTable.aspx in a
 * tiny window.
 */
using RALVAVEX_GRSalas.UI.Includes;
using RALVAVEX.GRSalas.BC;
using RALVAVEX_GRSalas.UI.EnumReport;
using RALVAVEX.GRSalas.BC.WSRalvavexBuscador;
using RALVAVEX_GRSalas.UI;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using RALVAVEX_GRSalas.UI.Helpers;
using RALVAVEX.GraphService;


namespace RALVAVEX_GRSalas.UI.Includes
{
    public partial class ExportarDatos : PageBase
    {
        protected Includes_Toolbar ToolbarBusqueda;
        protected Includes_DatePickerJQ dpFechaInicio;
        protected Includes_DatePickerJQ dpFechaFin;

        #region Metodos y funciones de eventos de página

        protected void Page_PreInit(object sender, EventArgs e)
        {
            // Theme must be set here because ASP.NET accepts Page.Theme only up to PreInit.
            this.Theme = ConfigurationManager.AppSettings["theme"].ToString();
            if (Request.UserAgent != null && (Request.UserAgent.IndexOf("AppleWebKit") > 0 || Request.UserAgent.IndexOf("Unknown") > 0 || Request.UserAgent.IndexOf("Chrome") > 0))
            {
                Request.Browser.Adapters.Clear();
            }
            // The master page can be set only during PreInit, so the choice is made here. A
            // missing TipoBusqueda, or any value other than "lista", gets the full master page.
            if (Request.Params["TipoBusqueda"] != null)
            {
                if (Request.Params["TipoBusqueda"].ToString() == "lista")
                {
                    this.Page.MasterPageFile = "~/MasterPageEmpty.master";

                }
                else
                {
                    this.Page.MasterPageFile = "~/MasterPage.master";

                }

            }
            else
            {
                this.Page.MasterPageFile = "~/MasterPage.master";
            }

        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session.IsNewSession)
                Response.Redirect("SessionTimeOut.aspx");

            // Empty pickers default to the current date and time on every request, before any
            // click handler runs.
            if (!dpFechaInicio.Fecha.HasValue)
                dpFechaInicio.Fecha = DateTime.Now;

            if (!dpFechaFin.Fecha.HasValue)
                dpFechaFin.Fecha = DateTime.Now;

            this.CompruebaUsuario();
            // asignar apariencia a la página
            this.EstablecerApariencia();
        }
        #endregion

        #region Apariencia y control de componentes
        private void EstablecerApariencia()
        {
            this.Page.Title = this.rmGlobal("Exportar");
            this.ToolbarBusqueda.Titulo = this.rmGlobal("Exportar");
        }
        #endregion

        #region Eventos click botones

        protected void Salir_Click(object sender, EventArgs e)
        {
            if (Request.Params["TipoBusqueda"] != null)
            {
                StringBuilder sb = new StringBuilder();
                System.IO.StringWriter sw = new System.IO.StringWriter(sb);
                sw.WriteLine("<script>");
                sw.WriteLine("window.parent.$.modal.close();");
                sw.WriteLine("</script>");

                if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTareas"))
                    ScriptManager.RegisterStartupScript(this.Page, Page.GetType(), this.ClientID + "ScriptActualizaTareas", sw.ToString(), false);
            }
            
            else
            {
                // Outside a popup, the last user search is dropped from session before leaving.
                Session.Remove("ListadoUsuario");
                Response.Redirect("Default.aspx");
            }

        }

        protected void Excel_Click(object sender, EventArgs e)
        {
            // Fallbacks used when a picker has no date run from 1 Jan 1900 up to
            // DateTime.MaxValue.
            DateTime dtmFechaInicio = new DateTime(1900, 1, 1);
            DateTime dtmFechaFin = DateTime.MaxValue;

            if (dpFechaInicio.Fecha != null)
            {
                dtmFechaInicio = (DateTime)dpFechaInicio.Fecha;
            }

            if (dpFechaFin.Fecha != null)
            {
                dtmFechaFin = (DateTime)dpFechaFin.Fecha;
            }

            // Generar excel de reservas por rango de fechas
            GenerarExcelReservas(dtmFechaInicio, dtmFechaFin);

            // report solo necesario para excel de exportardatos
            Report report = Report.ExportarDatos;
            // Session.Add replaces an earlier Report value, so each export overwrites the previous
            // marker.
            Session.Add("Report", report);
            // Opens a 50x50 window placed at 1000,1000. Passing true to RegisterClientScriptBlock
            // wraps the string in script tags.
            string fullOpenWinStr = "window.open('Includes/ExcelTable.aspx', 'ExcelTable', 'titlebar=yes,status=yes, resizable=yes,scrollbars=yes,top=1000,left=1000, menubar=yes, height=50px,width=50px,target=_blank')";
            System.Web.UI.ScriptManager.RegisterClientScriptBlock(this.Page, this.Page.GetType(), "key1", fullOpenWinStr, true);
        }

        /// <summary>
        /// Generar excel de reservas de salas del rango de fechas indicado
        /// </summary>
        /// <param name="fechaInicio"></param>
        /// <param name="fechaFin"></param>
        private void GenerarExcelReservas(DateTime fechaInicio, DateTime fechaFin)
        {
            // Creo los datos para el excel
            var listaReservasExcel = GetReservasExcel(fechaInicio, fechaFin);
            // Relleno los items seleccionados
            this.Session.Add("__dataToExportToExcel__", listaReservasExcel);
        }

        private List<ReservaExcel> GetReservasExcel2(DateTime fechaInicio, DateTime fechaFin)
        {
            var configGraphDTO = new RALVAVEX.DTO.ConfiguracionGraphDTO();
            configGraphDTO.tenantId = ConfigurationManager.AppSettings["GraphTenantId"];
            configGraphDTO.clientId = ConfigurationManager.AppSettings["GraphClientId"];
            configGraphDTO.clientSecret = ConfigurationManager.AppSettings["GraphClientSecret"];
            configGraphDTO.ZonaHoraria = ConfigurationManager.AppSettings["GraphZonaHoraria"];

            var clienteGraph = new ClienteGraph(configGraphDTO);

            var Salas365 = SALA.ListarEmailSalas365();

            clienteGraph.ListarReservasParaInformeExcel(fechaInicio, fechaFin, Salas365).GetAwaiter().GetResult();
            return null;
        }

        private string SacoPais(WsPais[] paises, int idPais)
        {
            if (paises == null)
                return "NO INDICADO";
            string _Resultado = paises.Where(r => r.ID_PAIS == idPais).FirstOrDefault()?.DESC_PAIS;
            if (!string.IsNullOrEmpty(_Resultado))
                return _Resultado;
            return "NO INDICADO";

        }

        #endregion
    }
}
