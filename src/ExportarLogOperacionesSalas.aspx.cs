/*
 * Exports the room approval and denial log for a date range to Excel through a separate page.
 * Excel_Click takes the range from two date pickers, and GetLogOperacionesSalaExcel loads the
 * matching log rows. For each row it looks up the room, building, time zone and country and turns
 * them into display strings. The list is stored in session under "__dataToExportToExcel__"
 * together with a "Report" value, and a client script then opens Includes/ExcelTable.aspx. Session
 * is the only way this data reaches that page. PreInit chooses the theme and the master page from
 * the TipoBusqueda parameter, and Salir_Click either closes the parent modal or returns to
 * Default.aspx.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Linq;
using RALVAVEX.GRSalas.BC;
using Ralsara.LOG;
using System.Diagnostics;
using RALVAVEX.GRSalas.BC.WSRalvavexBuscador;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using RALVAVEX_GRSalas.UI;
using EnumReport = RALVAVEX_GRSalas.UI.EnumReport;

public partial class ExportarLogOperacionesSalas : PageBase
{
    #region Variables privadas

    /// <summary>
    /// This field is created and started only inside Excel_Click, and its elapsed time is used only
    /// for the improvements log entry.
    /// </summary>
    private Stopwatch stopwatch;

    #endregion  

    protected void Page_PreInit(object sender, EventArgs e)
    {
        Page.Theme = ConfigurationManager.AppSettings["theme"].ToString();

        //Tengo que poner esta instriccion para evitar el notabene.
        if (Request.UserAgent != null && ((Request.UserAgent.IndexOf("AppleWebKit") > 0) ||
            (Request.UserAgent.IndexOf("Unknown") > 0) ||
            (Request.UserAgent.IndexOf("Chrome") > 0)))
            Request.Browser.Adapters.Clear();

        // "lista" selects the empty master page for display inside a modal frame. A missing
        // parameter, or any other value, selects the full master page. Like the theme, the master
        // page can only be set during PreInit.
        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
                this.Page.MasterPageFile = "~/MasterPageEmpty.master";
            else
                this.Page.MasterPageFile = "~/MasterPage.master";
        }
        else
        {
            this.Page.MasterPageFile = "~/MasterPage.master";
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        //Control de timeout
        if (Session.IsNewSession)
        {
            // Response.Redirect with a single argument ends the response, so for a new session the
            // user check and the title code never run.
            Response.Redirect("SessionTimeOut.aspx");
        }

        // This check runs on every load, postbacks included, before the titles are set.
        this.CompruebaUsuario();

        EstablecerApariencia();
    }

    #region Métodos privados

    /// <summary>
    /// The page title and the toolbar title share one resource key, so changing that entry changes
    /// both.
    /// </summary>
    private void EstablecerApariencia()
    {
        //Muestro el título de la pantalla
        this.Page.Title = this.rmGlobal("ExportarLogAprobaciones");
        ToolbarBusqueda.Titulo = this.rmGlobal("ExportarLogAprobaciones");
    }

    #endregion

    #region Eventos

    protected void Salir_Click(object sender, EventArgs e)
    {
        // Any TipoBusqueda value, not only "lista", takes this path. It emits a script that closes
        // the parent window's jQuery modal; the script is registered as a startup script so that
        // it also runs after an asynchronous postback.
        if (Request.Params["TipoBusqueda"] != null)
        {
            StringBuilder sb = new System.Text.StringBuilder();
            StringWriter sw = new StringWriter(sb);
            sw.WriteLine("<script>");
            sw.WriteLine("window.parent.$.modal.close();");
            sw.WriteLine("</script>");

            if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTareas"))
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), this.ClientID + "ScriptActualizaTareas", sw.ToString(), false);
        }
        else
        {
            // On the full-page path the cached "ListadoUsuario" list is dropped before going home.
            Session.Remove("ListadoUsuario");
            Response.Redirect("Default.aspx");
        }
    }

    protected void Excel_Click(object sender, EventArgs e)
    {
        stopwatch = new Stopwatch();
        stopwatch.Start();
        
        // These defaults let an empty picker leave its end of the range open; with both pickers
        // empty, every log row is exported.
        DateTime fechaInicio = new DateTime(1900, 1, 1);
        DateTime fechaFin = DateTime.MaxValue;

        //Si tengo los valores seleccionados los asigno para tener el extra de las fechas
        if (dpFechaInicio.Fecha != null)
            fechaInicio = (DateTime)dpFechaInicio.Fecha;

        if (dpFechaFin.Fecha != null)
            fechaFin = (DateTime)dpFechaFin.Fecha;

        // The data and the report kind must be in session before the window opens, which is why
        // the script is only registered at the end of this method.
        GenerarExcelLogOperacionesSalas(fechaInicio, fechaFin);

        EnumReport.Report report = EnumReport.Report.LogOperacionesSalasExcel;
        this.Session.Add("Report", report);

        // The export page is opened in a tiny window placed far off-screen, using the session
        // values stored just above.
        string js = "window.open('Includes/ExcelTable.aspx', 'ExcelTable', 'titlebar=yes,status=yes, resizable=yes,scrollbars=yes,top=1000,left=1000, menubar=yes, height=50px,width=50px,target=_blank')";

        //Control de log de mejoras activado o no log de mejoras
        try
        {
            //Tiempo de ejecucion
            stopwatch.Stop();

            // A timing entry is written only when "ImprovementsLog" is true. A missing key makes
            // ToString throw, and the empty catch lets the export carry on.
            if (Convert.ToBoolean(ConfigurationManager.AppSettings["ImprovementsLog"].ToString()))
            {
                new LogEntry(LogType.AditionalInformation,
                 System.Configuration.ConfigurationManager.AppSettings["AplicacionNombre"].ToString(), MethodBase.GetCurrentMethod().ReflectedType.FullName,
                 MethodBase.GetCurrentMethod().Name, User.Identity.Name, "Exportar aprobaciones salas - Tiempo utilizado: " + stopwatch.Elapsed);
            }
        }
        catch
        {
            //No hago nada
        }

        // The last argument makes ASP.NET wrap js in script tags, and the fixed key "key1" keeps
        // the block from being registered twice on one page.
        ScriptManager.RegisterClientScriptBlock(Page, Page.GetType(), "key1", js, true);
    }

    #endregion

    #region Conexiones a BBDD

    /// <summary>
    /// Session.Add overwrites an existing key, so each export replaces the data left by the
    /// previous one.
    /// </summary>
    private void GenerarExcelLogOperacionesSalas(DateTime fechaInicio, DateTime fechaFin)
    {
        List<LogOperacionesSalaExcel> datosLogExcel = GetLogOperacionesSalaExcel(fechaInicio, fechaFin);
        Session.Add("__dataToExportToExcel__", datosLogExcel);

    }

    /// <summary>
    /// Runs one query for the log rows and then three single-row queries per row (room, building,
    /// time zone). The First calls throw InvalidOperationException when a referenced room, building
    /// or time zone no longer exists, and that aborts the whole export.
    /// </summary>
    private List<LogOperacionesSalaExcel> GetLogOperacionesSalaExcel(DateTime fechaInicio, DateTime fechaFin)
    {
        List<LogOperacionesSalaExcel> datosLogExcel = new List<LogOperacionesSalaExcel>();
        LogOperacionesSalaExcel logOperacionesSalaExcel = null;
        DataLinqDataContext obj = new DataLinqDataContext(ConfigurationManager.ConnectionStrings["conex"].ToString());

        // Both ends of the range are inclusive, and the filter uses FECHA (the booking date), not
        // FECHA_OPERACION.
        List<LOG_OPERACIONES_SALAS> listaLogOperacionesSalas = obj.LOG_OPERACIONES_SALAS.Where(x => x.FECHA >= fechaInicio && x.FECHA <= fechaFin).ToList();

        WsPais[] paises = null;

        // The country list comes from a session cache; without it every row shows "NO INDICADO".
        if (GetSessionObject("PAISES_SESION") != null)
        {
            paises = (WsPais[])GetSessionObject("PAISES_SESION");
        }

        foreach (LOG_OPERACIONES_SALAS registroLogOperacionesSalas in listaLogOperacionesSalas)
        {
            string UsuarioOperacion = registroLogOperacionesSalas.USUARIO_OPERACION;
            string FechaOperacion = registroLogOperacionesSalas.FECHA_OPERACION.ToString();
            // A true OPERACION means the room was approved, and false means it was denied.
            string Operacion = registroLogOperacionesSalas.OPERACION ? "Sala aprobada" : "Sala denegada";
            SALA registroSala = obj.SALA.First(x => x.ID_SALA == registroLogOperacionesSalas.ID_SALA);
            EDIFICIO registroEdificio = obj.EDIFICIO.First(x => x.ID_EDIFICIO == registroSala.ID_EDIFICIO);
            TIME_ZONE timeZone = obj.TIME_ZONE.First(x => x.ID_TIME_ZONE == registroEdificio.ID_TIME_ZONE);
            string Fecha = registroLogOperacionesSalas.FECHA.ToShortDateString();
            string HoraInicio = registroLogOperacionesSalas.HORA_INI.ToString();
            string HoraFin = registroLogOperacionesSalas.HORA_FIN.ToString();
            string Descripcion = registroLogOperacionesSalas.DESCRIPCION;
            string ObservacionesReserva = registroLogOperacionesSalas.OBSERVACIONES != null ? registroLogOperacionesSalas.OBSERVACIONES : string.Empty;
            // Line breaks are turned into spaces so each booking's observations stay on one line
            // in the export; other text fields keep their line breaks.
            ObservacionesReserva = ObservacionesReserva.Replace("\n", " ").Replace("\r", " ");
            string PaisEdificio = SacoPais(paises, registroEdificio.ID_PAIS);
            string Edificio = registroEdificio.DESC_EDIFICIO;
            string DireccionEdificio = registroEdificio.DIRECCION;
            string ZonaHorariaEdificio = timeZone.DESC_TIME_ZONE;
            string Sala = registroSala.DESC_SALA;
            string UbicacionSala = registroSala.UBICACION;
            string TipoSala = registroSala.TIPO_SALA.ToString();
            string EmailResponsable = registroSala.EMAIL_RESPONSABLE;
            string Videoconferencia = registroSala.VIDEOCONFERENCIA ? "Sí" : "No";
            string Audiovisual = registroSala.AUDIOVISUAL ? "Sí" : "No";
            string Capacidad = registroSala.CAPACIDAD.ToString();
            string ObservacionesSala = registroSala.OBSERVACIONES;
            string Convocados = registroLogOperacionesSalas.CONVOCADOS;
            string Recursos = registroLogOperacionesSalas.RECURSOS;
            string NombreSolicitante = registroLogOperacionesSalas.NOMBRE_SOLICITANTE;
            string MailSolicitante = registroLogOperacionesSalas.EMAIL_SOLICITANTE;
            string NombrePeticionario = registroLogOperacionesSalas.NOMBRE_PETICIONARIO;
            string MailPeticionario = registroLogOperacionesSalas.EMAIL_PETICIONARIO;
            string UsuarioCreadorReserva = registroLogOperacionesSalas.USUARIO_CREADOR;
            string UsuarioModificacionReserva = registroLogOperacionesSalas.USUARIO_MODIFICACION;
            string FechaCreacionReserva = registroLogOperacionesSalas.FECHA_CREACION.HasValue ? registroLogOperacionesSalas.FECHA_CREACION.Value.ToShortDateString() : "";
            string FechaModificacionReserva = registroLogOperacionesSalas.FECHA_MODIFICACION.HasValue ? registroLogOperacionesSalas.FECHA_MODIFICACION.Value.ToShortDateString() : "";
            
            // A value of 3 gives "Si" and "3"; a value of 1 gives "No" and "1". A null value gives
            // "No", and the nullable ToString yields an empty count.
            string ReservaCiclica = registroLogOperacionesSalas.REPETICIONES > 1 && registroLogOperacionesSalas.REPETICIONES.HasValue ? "Si" : "No";
            string NumeroRepeticiones = registroLogOperacionesSalas.REPETICIONES.ToString();


            // Null text fields become empty strings. The creator and modifier user names are
            // copied as they are and may still be null.
            logOperacionesSalaExcel = new LogOperacionesSalaExcel
            {
                UsuarioOperacion = UsuarioOperacion != null ? UsuarioOperacion : string.Empty,
                FechaOperacion = FechaOperacion != null ? FechaOperacion : string.Empty,
                Operacion = Operacion,
                Fecha = Fecha != null ? Fecha : string.Empty,
                HoraInicio = HoraInicio != null ? HoraInicio : string.Empty,
                HoraFin = HoraFin != null ? HoraFin : string.Empty,
                Descripcion = Descripcion != null ? Descripcion : string.Empty,
                Observaciones = ObservacionesReserva != null ? ObservacionesReserva : string.Empty,      
                Pais = PaisEdificio != null ? PaisEdificio : string.Empty,
                Edificio = Edificio != null ? Edificio : string.Empty,
                Direccion = DireccionEdificio != null ? DireccionEdificio : string.Empty,
                ZonaHoraria = ZonaHorariaEdificio != null ? ZonaHorariaEdificio : string.Empty,
                Sala = Sala != null ? Sala : string.Empty,
                Ubicacion = UbicacionSala != null ? UbicacionSala : string.Empty,
                Tipo = TipoSala != null ? TipoSala : string.Empty,
                EmailResponsable = EmailResponsable != null ? EmailResponsable : string.Empty,
                Videoconferencia = Videoconferencia,
                Audiovisual = Audiovisual,
                Capacidad = Capacidad,
                ObservacionesSala = ObservacionesSala != null ? ObservacionesSala : string.Empty,
                Convocados = Convocados != null ? Convocados : string.Empty,
                Recursos = Recursos != null ? Recursos : string.Empty,
                NombreSolicitante = NombreSolicitante != null ? NombreSolicitante : string.Empty,
                EmailSolicitante = MailSolicitante != null ? MailSolicitante : string.Empty,
                NombrePeticionario = NombrePeticionario != null ? NombrePeticionario : string.Empty,
                EmailPeticionario = MailPeticionario != null ? MailPeticionario : string.Empty,
                FechaCreacionReserva = FechaCreacionReserva,
                FechaModificacionReserva = FechaModificacionReserva,
                UsuarioCreadorReserva = UsuarioCreadorReserva,
                UsuarioModificadorReserva = UsuarioModificacionReserva,
                ReservaCiclica = ReservaCiclica,
                NumeroRepeticiones = NumeroRepeticiones
            };

            datosLogExcel.Add(logOperacionesSalaExcel);
        }

        return datosLogExcel;
    }

    /// <summary>
    /// Returns the description of the first country whose ID matches. It returns "NO INDICADO" when
    /// the list is missing, no country matches, or the matching description is null or empty.
    /// </summary>
    private string SacoPais(WsPais[] paises, int idPais)
    {
        string pais;

        if (paises == null)
            return "NO INDICADO";

        pais = paises.Where(r => r.ID_PAIS == idPais).Select(r => r.DESC_PAIS).FirstOrDefault();

        if (!String.IsNullOrEmpty(pais))
            return pais;

        return "NO INDICADO";
    }

    #endregion
}
