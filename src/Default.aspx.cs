/*
 * Code-behind for the start page, which shows the signed-in user's bookings in three grids. The
 * grids are the user's own reservations (local ones plus those read with the Graph settings),
 * reservations of rooms the user is responsible for, and resource requests the user manages.
 * Page_PreInit starts the stopwatch that every timing log reads and sets the theme. Page_Load then
 * shows queued session messages, sends users without USUARIO_SESION to Login.aspx and dispatches
 * client actions through ExecuteEvent; on the first request it also fills the grids, the no-data
 * message and the PERSONAS_SESION cache. Between requests, session holds the bound lists for
 * paging, the last sort column and direction for each grid, and the ID and ID_REPETICION keys set
 * before redirecting to Reserva.aspx. Approve and reject walk the checked grid rows, update each
 * resolvable repetition through RESERVA, and re-query all grids when at least one row changed.
 */
using Ralsara.LOG;
using Ralsara.ExceptionManagement;
using RALVAVEX.GRSalas.BC;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Configuration;
using RALVAVEX.GraphService.dto;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Resources;
using RALVAVEX.GRSalas.BC.WSRalvavexBuscador;
using System.Linq.Dynamic.Core;
using System.Web.SessionState;
using RALVAVEX.DTO;
using System.Diagnostics;

public partial class _Default : PageBase, IRequiresSessionState
{

    /// <summary>
    /// Cache for configuracionGraph; it stays null until the property is first read and is rebuilt
    /// for each page instance, since a page object serves a single request.
    /// </summary>
    private RALVAVEX.DTO.ConfiguracionGraphDTO _configuracionGraphDTO = null;

    #region Propiedades

    /// <summary>
    /// Obtenemos la información del perfil del usuario que accede a la web
    /// </summary>     
    protected new System.Web.Profile.DefaultProfile Profile
    {
        // Casts the context profile to DefaultProfile so page code sees the typed profile; the
        // cast throws if the configured profile is of another type.
        get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
    }
    /// <summary>         
    /// Esta propiedad intenta averigua que version de la clase el Global.asax se compilo         
    /// en tiempo de ejecución. <code/> añadido por el .Net (!).<remarks>Útil cuando se esta debuggando el        
    /// código de la clase Home que se encuentrar en /Code/Home.cs</remarks>      
    /// </summary>      
    /// <code>     protected Global ApplicationInstance     </code>     
    /// <example>Ver ejemplo en <a href="Home_PropApplicationInstance.htm">Home.ApplicationInstace</a></example> 
    protected new Global ApplicationInstance
    {
        // Hides the base ApplicationInstance with one typed as Global; an InvalidCastException
        // follows if the running application instance is not a Global.
        get { return (Global)this.Context.ApplicationInstance; }
    }

    /// <summary>
    /// Lazily builds the Graph settings from the GraphTenantId, GraphClientId, GraphClientSecret
    /// and GraphZonaHoraria app settings. A missing key leaves the matching field null rather than
    /// failing here; the object is only handed on to Listar_MisReservas365.
    /// </summary>
    private RALVAVEX.DTO.ConfiguracionGraphDTO configuracionGraph
    {
        get
        {
            if (_configuracionGraphDTO == null)
            {

                _configuracionGraphDTO = new RALVAVEX.DTO.ConfiguracionGraphDTO();
                _configuracionGraphDTO.tenantId = System.Configuration.ConfigurationManager.AppSettings["GraphTenantId"];
                _configuracionGraphDTO.clientId = System.Configuration.ConfigurationManager.AppSettings["GraphClientId"];
                _configuracionGraphDTO.clientSecret = System.Configuration.ConfigurationManager.AppSettings["GraphClientSecret"];
                _configuracionGraphDTO.ZonaHoraria = System.Configuration.ConfigurationManager.AppSettings["GraphZonaHoraria"];
            }
            return _configuracionGraphDTO;
        }
    }

    #endregion

    /// <summary>
    /// Started in Page_PreInit and read through Elapsed by every timing log, so any method that
    /// logs with it assumes PreInit has already run in this request.
    /// </summary>
    private Stopwatch stopwatch;

    /// <summary>
    /// Theme may only be assigned in PreInit or earlier, so it is set here from the 'theme' app
    /// setting; a missing setting makes ToString throw before the page loads. The stopwatch is
    /// started first so the logged times cover the whole lifecycle.
    /// </summary>
    protected void Page_PreInit(Object sender, EventArgs e)
    {
        stopwatch = new Stopwatch();
        stopwatch.Start();

        this.Theme = ConfigurationManager.AppSettings["theme"].ToString();
    }

    /// <summary>
    /// Método que controla la carga de la página, realizando diferentes operaciones en función de si se carga por primera vez o no.
    /// Comprueba si la sesión está activa o no.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Logs the user and the time elapsed since PreInit on every request, postbacks included.
        new LogEntry(LogType.Information, ConfigurationManager.AppSettings["AplicacionNombre"].ToString(), System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name,
            "USUARIO: " + Page.User.Identity.Name, "Default.asmx:Page_Load()" + stopwatch.Elapsed);

        // A message queued in session under MENSAJE_RESERVA is shown once and then removed, so a
        // refresh does not show it again.
        if (GetSessionObject("MENSAJE_RESERVA") != null)
        {
            string mensaje = GetSessionObject("MENSAJE_RESERVA").ToString();
            this.MostrarAviso(mensaje);

            HttpContext.Current.Session.Remove(("MENSAJE_RESERVA"));
        }

        // Called on every request and again after approve and reject, so an error list in
        // listadoErrores is shown and cleared at the next chance.
        this.controlErroresCorreo();

        // Without USUARIO_SESION the user is sent to Login.aspx. This single-argument Redirect
        // ends the response, so nothing below runs for that request; this matters because the
        // Buscar methods dereference the session user.
        if (GetSessionObject("USUARIO_SESION") == null)
        {
            new LogEntry(LogType.Warning, ConfigurationManager.AppSettings["AplicacionNombre"].ToString(), System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name,
            Page.User.Identity.Name, "Redicección a página Login.aspx, por el siguiente motivo: USUARIO_SESION == null");
            Response.Redirect("Login.aspx");
        }

        GetCookies(true);
        // The custom fields __EVENTTARGET_FNC and __EVENTARGUMENT_FNC carry the client action and
        // its argument. ExecuteEvent runs on every request before the first-load block; when the
        // fields are absent no case matches and nothing happens.
        this.ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);

        // Clears RESERVASDTO and RESERVADTO on every request, after ExecuteEvent has run, so later
        // pages find them empty unless they set them again.
        SetSessionObject("RESERVASDTO", null);
        SetSessionObject("RESERVADTO", null);

        // The grids, the no-data message and the people cache are loaded only on the first
        // request; on postbacks, only the handlers that need it (approve, reject, sort, page
        // change, cancel) rebind grids.
        if (!Page.IsPostBack)
        {
            // Order matters here: BuscarDatos sets the visibility of liMisReservas, liMisSalas and
            // liMisRecursos, and EstablecerApariencia then reads it to decide on the no-data
            // message.
            new LogEntry(LogType.Information, ConfigurationManager.AppSettings["AplicacionNombre"].ToString(), System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name,
                "USUARIO: " + Page.User.Identity.Name, "Default.asmx - Page_Load() - BuscarDatos()" + stopwatch.Elapsed);

            //Rellenamos el grid de la pantalla con la info de la mínima
            BuscarDatos();
            //Estableciendo estilo de visualización de las secciones en función de la cantidad de información mostrada
            EstablecerApariencia();

            // Builds the PERSONAS_SESION cache; the web service is skipped once the session
            // already holds a non-null array.
            RellenaUsuarios();
            new LogEntry(LogType.Information, ConfigurationManager.AppSettings["AplicacionNombre"].ToString(), System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name,
                "USUARIO: " + Page.User.Identity.Name, "Default.asmx - Page_Load() - RellenaUsuarios()" + stopwatch.Elapsed);
        }

        // The button text is set on every request, postbacks included, from the localized
        // resource.
        btnNuevo.Text = Resource.NuevaReserva;

        // Any failure in the final timing log is swallowed so it cannot break the page, such as a
        // missing ImprovementsLog setting (ToString on null) or a non-boolean one
        // (FormatException).
        try
        {
            stopwatch.Stop();

            if (Convert.ToBoolean(ConfigurationManager.AppSettings["ImprovementsLog"].ToString()))
            {
                new LogEntry(LogType.Warning, ConfigurationManager.AppSettings["AplicacionNombre"].ToString(), MethodBase.GetCurrentMethod().ReflectedType.FullName, MethodBase.GetCurrentMethod().Name,
                    Page.User.Identity.Name, "Mostrar Default - Tiempo utilizado: " + stopwatch.Elapsed);
            }
        }
        catch { }

    }

    /// <summary>
    /// Starts a new booking. Clearing ID, RESERVA and RESERVA_REPETICION before the redirect means
    /// no values left by an earlier selection are present when Reserva.aspx loads.
    /// RedirectPermanent answers with a 301 status.
    /// </summary>
    protected void btnNuevo_Click(object sender, EventArgs e)
    {
        SetSessionObject("ID", null);
        SetSessionObject("RESERVA", null);
        SetSessionObject("RESERVA_REPETICION", null);

        Response.RedirectPermanent("~/Reserva.aspx");
    }

    /// <summary>
    /// Metodo que controla la aparición de un aviso informado del error en el envío de correos o asignaciones.
    /// </summary>
    private void controlErroresCorreo()
    {
        // Nothing happens unless listadoErrores is set, and the cast assumes a List<String> was
        // stored under that key.
        if (HttpContext.Current.Session["listadoErrores"] != null)
        {
            List<String> errores = (List<String>)HttpContext.Current.Session["listadoErrores"];

            // Builds one alert listing every error, with the resource text and each item passed
            // through JavaScriptStringEncode so quotes and line breaks in them are escaped inside
            // the script string. The joiner is the two characters backslash and n, which the
            // browser reads as a line break: for errors a and b the script is
            // alert('<text>:\na\nb'). The list is cleared only when it has items; an empty list
            // stays in session.
            if (errores.Count > 0)
            {
                ScriptManager.RegisterStartupScript(this, GetType(), "ErrorEnCorreos", "alert ('" + HttpUtility.JavaScriptStringEncode(rmGlobal("ErrorEnvioCorreos")) + ":\\n" + string.Join("\\n", errores.Select(HttpUtility.JavaScriptStringEncode).ToArray()) + "');", true);
                HttpContext.Current.Session["listadoErrores"] = null;
            }
        }
    }

    /// <summary>
    /// Método que controla la llamada a diferentes eventos.
    /// </summary>
    /// <param name="eventTarget"></param>
    /// <param name="eventArg"></param>
    public void ExecuteEvent(string eventTarget, string eventArg)
    {
        // Dispatch table for client actions; targets not listed are ignored. eventArg is used only
        // by the two row-selection cases, where it is the index of the clicked row within the
        // current page of that grid.
        String selIdFila;
        // A null target, meaning no custom event was posted, passes this test but matches no case.
        if (eventTarget != string.Empty)
        {
            switch (eventTarget)
            {
                case "AprobarMisReservasSalas":
                    this.AprobarReservas(grdMisSalas);
                    break;
                case "RechazarMisReservasSalas":
                    this.RechazarReservas(grdMisSalas);
                    break;
                case "AprobarMisReservasRecursos":
                    this.AprobarRecursos();
                    break;
                case "filaSeleccionadaMisReservas":
                    selIdFila = eventArg;
                    this.SeleccionRegistroMisReservas(selIdFila);
                    break;
                case "filaSeleccionadaMisSalas":
                    selIdFila = eventArg;
                    this.SeleccionRegistroMisSalas(selIdFila);
                    break;
                case "AbrirReserva":
                    this.SeleccionarAbrirReserva();
                    break;
            }
        }
    }

    /// <summary>
    /// Approves every checked row of the given grid. Each row carries hidden txtReserva and
    /// txtRepeticion texts, and rows with either one empty are skipped. The reservation is loaded
    /// by id, the repetition is looked up inside it, and AceptaReserva runs only when that
    /// repetition exists. A non-numeric id makes int.Parse throw, which ends the loop with earlier
    /// rows already approved.
    /// </summary>
    private void AprobarReservas(GridView grd)
    {
        bool mostrarAviso = false;
        try
        {
            foreach (GridViewRow row in grd.Rows)
            {
                CheckBox cbox = (CheckBox)row.FindControl("chkSeleccionar");
                if (cbox.Checked)
                {
                    string selIdReserva = ((Includes_Controles_RalsaraTexto)row.FindControl("txtReserva")).Text;
                    string selIdRepeticion = ((Includes_Controles_RalsaraTexto)row.FindControl("txtRepeticion")).Text;
                    if (selIdReserva != string.Empty && selIdRepeticion != string.Empty)
                    {
                        RALVAVEX.GRSalas.BC.RESERVA reserva = new RALVAVEX.GRSalas.BC.RESERVA(int.Parse(selIdReserva));
                        if (reserva != null)
                        {
                            RALVAVEX.GRSalas.BC.RESERVA_REPETICION reservaRepeticion = reserva.ObtenerRepeticion(int.Parse(selIdRepeticion));
                            if (reservaRepeticion != null)
                            {
                                reserva.AceptaReserva(reservaRepeticion); mostrarAviso = true;
                            }
                        }
                    }
                }
            }
            //Slo mostraremos el aviso de correct solo en caso de que 
            //haya sido seleccionado algún registro.
            if (mostrarAviso)
            {
                //Rellenamos el grid de la pantalla con la info de la mínima
                BuscarDatos();
                // With at least one change, all three grids are re-queried before the confirmation
                // so approved rows show their new state; with none, only the selection prompt
                // appears and nothing is reloaded.
                this.MostrarAviso(Resource.ReservasAprobadas);
            }
            else
            {
                this.MostrarAviso(Resource.DebeSeleccionarAlgunRegistro);
            }

            // Checks listadoErrores again after the loop, since Page_Load checked it earlier in
            // this request, before the approvals ran.
            this.controlErroresCorreo();
        }
        catch (Exception ex)
        {
            // Rethrows as a plain Exception carrying only the original message.
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Counterpart of AprobarReservas that calls CancelaReserva on each checked, resolvable
    /// repetition. It skips empty ids the same way, re-queries only after a change, and shows the
    /// cancelled message or the selection prompt.
    /// </summary>
    private void RechazarReservas(GridView grd)
    {
        bool mostrarAviso = false;
        try
        {
            foreach (GridViewRow row in grd.Rows)
            {
                CheckBox cbox = (CheckBox)row.FindControl("chkSeleccionar");
                if (cbox.Checked)
                {
                    string selIdReserva = ((Includes_Controles_RalsaraTexto)row.FindControl("txtReserva")).Text;
                    string selIdRepeticion = ((Includes_Controles_RalsaraTexto)row.FindControl("txtRepeticion")).Text;
                    if (selIdReserva != string.Empty && selIdRepeticion != string.Empty)
                    {
                        RALVAVEX.GRSalas.BC.RESERVA reserva = new RALVAVEX.GRSalas.BC.RESERVA(int.Parse(selIdReserva));
                        if (reserva != null)
                        {
                            RALVAVEX.GRSalas.BC.RESERVA_REPETICION reservaRepeticion = reserva.ObtenerRepeticion(int.Parse(selIdRepeticion));
                            if (reservaRepeticion != null)
                            {
                                reserva.CancelaReserva(reservaRepeticion);
                                mostrarAviso = true;
                            }
                        }
                    }
                }
            }
            if (mostrarAviso)
            {
                BuscarDatos();
                this.MostrarAviso(Resource.ReservasCanceladas);
            }
            else
            {
                this.MostrarAviso(Resource.DebeSeleccionarAlgunRegistro);
            }

            this.controlErroresCorreo();
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Approves checked rows of grdMisRecursos. A row also needs txtIdTipoRecurso, and the
    /// reservation, repetition and resource-type ids together select the
    /// RESERVA_REPETICION_TIPO_RECURSO passed to GestionaRecurso. Unlike the room actions, nothing
    /// is shown when no row was selected.
    /// </summary>
    private void AprobarRecursos()
    {
        bool mostrarAviso = false;
        try
        {
            foreach (GridViewRow row in grdMisRecursos.Rows)
            {
                CheckBox cbox = (CheckBox)row.FindControl("chkSeleccionar");
                if (cbox.Checked)
                {
                    string selIdReserva = ((Includes_Controles_RalsaraTexto)row.FindControl("txtReserva")).Text;
                    string selIdRepeticion = ((Includes_Controles_RalsaraTexto)row.FindControl("txtRepeticion")).Text;
                    string selIdTipoRecurso = ((Includes_Controles_RalsaraTexto)row.FindControl("txtIdTipoRecurso")).Text;
                    if (selIdReserva != string.Empty && selIdRepeticion != string.Empty && selIdTipoRecurso != string.Empty)
                    {
                        RALVAVEX.GRSalas.BC.RESERVA reserva = new RALVAVEX.GRSalas.BC.RESERVA(int.Parse(selIdReserva));
                        if (reserva != null)
                        {
                            RALVAVEX.GRSalas.BC.RESERVA_REPETICION_TIPO_RECURSO reservaRepeticion_TipoRecurso = reserva.ObtenerRepeticionTipoRecurso(int.Parse(selIdRepeticion), int.Parse(selIdTipoRecurso));
                            if (reservaRepeticion_TipoRecurso != null)
                            {
                                reserva.GestionaRecurso(reservaRepeticion_TipoRecurso); mostrarAviso = true;
                            }
                        }
                    }
                }
            }

            //Rellenamos el grid de la pantalla con la info de la mínima
            if (mostrarAviso)
            {
                // Re-queries all grids and reuses the approved-reservations message for resources.
                BuscarDatos();
                this.MostrarAviso(Resource.ReservasAprobadas);
            }

            // Registers a script that sets the client variable idTabSeleccionado. The rooms
            // handlers use 1 for their own tab; here the value is 2 while the rooms grid is
            // visible and 1 when it is not.
            if (grdMisSalas.Visible)
            {
                ScriptManager.RegisterStartupScript(this, GetType(), "SeleccionTab", "idTabSeleccionado = 2;", true);
            }
            else
            {
                ScriptManager.RegisterStartupScript(this, GetType(), "SeleccionTab", "idTabSeleccionado = 1;", true);
            }

        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Shows divMesanjeSinDatos only when all three tab items are hidden. BuscarMisReservas only
    /// ever turns liMisReservas on, so that item is off only through its initial state; the Buscar
    /// methods for rooms and resources switch the other two either way.
    /// </summary>
    private void EstablecerApariencia()
    {

        if (!liMisReservas.Visible && !liMisSalas.Visible && !liMisRecursos.Visible)
        {
            divMesanjeSinDatos.Visible = true;
        }
        else
        {
            divMesanjeSinDatos.Visible = false;
        }

    }

    /// <summary>
    /// Loads the three grids with the sort expression 'Fecha' and no direction. BuscarMisReservas
    /// hands it to the dynamic OrderBy, where a missing direction means ascending; the other two
    /// pass it to their listing calls.
    /// </summary>
    private void BuscarDatos()
    {
        //Mis Reservas
        this.BuscarMisReservas("Fecha");

        //Mis Salas
        this.BuscarMisSalasReservas("Fecha");

        //Mis Recursos
        this.BuscarMisRecursos("Fecha");
    }

    //Metodo auxiliar para obtener los datos de los usuarios de una sala
    //al aprobar las reservas.
    private void RellenaUsuarios()
    {
        try
        {
            // Fills PERSONAS_SESION with everyone in the companies of the user's positions. It
            // runs only when a session user exists, no cache is present and a token is stored in
            // ID_TOKEN_SESION. With no token it stores nothing, so the next first load tries
            // again.
            RALVAVEX.GRSalas.BC.USUARIO usuarioBloqueo = (RALVAVEX.GRSalas.BC.USUARIO)GetSessionObject("USUARIO_SESION");
            if (usuarioBloqueo != null)//usuario de bloqueo si no lo recogemos de BD
            {
                if (GetSessionObject("PERSONAS_SESION") == null)
                {
                    //Obtenemos el token
                    string strIdToken = (GetSessionObject("ID_TOKEN_SESION") != null) ? GetSessionObject("ID_TOKEN_SESION").ToString() : string.Empty;
                    // Starting value that each position in the loop overwrites; it is never read
                    // when the person has no positions.
                    string empresaUsuario = "34";
                    if (strIdToken != string.Empty)
                    {
                        ServiceRalvavexMasterBD myService = new ServiceRalvavexMasterBD();
                        //La busqueda se realizara con nombre y apellidos
                        WsPersona[] myUsuario = myService.Persona_Lista(strIdToken, "", usuarioBloqueo.NOMBRE, usuarioBloqueo.APELLIDO1, usuarioBloqueo.APELLIDO2, "", "", "", "");
                        // The user is looked up by name and both surnames only, and the first
                        // match is taken as the user whose positions are read.
                        if (myUsuario != null)
                        {
                            WsPersona persona = myUsuario.FirstOrDefault();
                            WsPersona[] usuarios = null;
                            if (persona != null)
                            {
                                // Queries every person of each position's company and merges the
                                // arrays. Union drops items that the type's default equality
                                // treats as equal, so lists of 5 and 3 people yield at most 8
                                // entries.
                                foreach (WsPersonaPuesto x in persona.PERSONA_PUESTO)
                                {
                                    empresaUsuario = x.ID_EMPRESA.ToString();
                                    WsPersona[] personas = myService.Persona_Lista(strIdToken, empresaUsuario, "", "", "", "", "", "", "");
                                    if (usuarios != null)
                                    {
                                        usuarios = usuarios.Union(personas).ToArray();
                                    }
                                    else
                                    {
                                        usuarios = personas;
                                    }

                                }

                            }

                            // Stores null when nothing was found. That leaves the cache check
                            // above true, so the lookup repeats on the next first load.
                            if (usuarios != null)
                            {
                                if (usuarios.Count() > 0)
                                {
                                    Session.Add("PERSONAS_SESION", usuarios);
                                }
                                else
                                {
                                    Session.Add("PERSONAS_SESION", null);
                                }
                            }
                            else
                            {
                                Session.Add("PERSONAS_SESION", null);
                            }
                        }

                    }
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
    #region Metodos tabla Mis Reservas
    /// <summary>
    /// Builds the 'my reservations' grid from two sources: the local list from
    /// Listar_MisReservasV2, with the list from Listar_MisReservas365, read with the Graph
    /// settings, appended to it. The combined list is stored in ListadoMisReservas for paging and
    /// bound to grdMisReservas. ordenadoPor is a dynamic LINQ sort expression such as 'Fecha' or
    /// 'Fecha desc'.
    /// </summary>
    private void BuscarMisReservas(string ordenadoPor)
    {
        // Assumes the session user exists; Page_Load redirects before reaching here when it does
        // not.
        RALVAVEX.GRSalas.BC.USUARIO usuario = (RALVAVEX.GRSalas.BC.USUARIO)GetSessionObject("USUARIO_SESION");

        new LogEntry(LogType.Information, ConfigurationManager.AppSettings["AplicacionNombre"].ToString(), System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name,
            "USUARIO: " + usuario.EMAIL, "BuscarMisReservas() - Tiempo utilizado: " + stopwatch.Elapsed);

        //Cargamos las reservas del Fundador
        List<ReservasDTO> lstReservas = RALVAVEX.GRSalas.BC.RESERVA.Listar_MisReservasV2(usuario.EMAIL, ordenadoPor);

        string email = usuario.EMAIL;
        // A non-empty GraphMailSolicitanteDesarrollo replaces the user's address for the Graph
        // query only; the local list above always uses the user's email. The setting must exist,
        // since ToString on a missing key throws.
        string strDesarrollo = System.Configuration.ConfigurationManager.AppSettings["GraphMailSolicitanteDesarrollo"].ToString();
        //Cargamos las reservas 365
        if (strDesarrollo != "")
        {
            email = strDesarrollo;
        }

        new LogEntry(LogType.Warning, ConfigurationManager.AppSettings["AplicacionNombre"].ToString(), System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName, "BuscarMisReservas", "Usuario", email);
        // A failure while reading the Graph reservations is logged and ignored, so the grid still
        // shows the local list.
        try
        {
            base.SetSessionObject("RESERVASDTO", null);

            List<ReservasDTO> lstReservasO365 = RALVAVEX.GRSalas.BC.RESERVA.Listar_MisReservas365(email, ordenadoPor, configuracionGraph);
            lstReservas.AddRange(lstReservasO365);
        }
        catch (Exception e)
        {
            new LogEntry(LogType.Error, ConfigurationManager.AppSettings["AplicacionNombre"].ToString(), System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName, "BuscarMisReservas", "Usuario", e.Message);

        }


        //Listamos las reservas ordenadas por el campo fecha, y después por la columna y el sentido indicados
        ReservasComparator comparator = new ReservasComparator();
        // Ordering takes two steps. Sort with ReservasComparator puts rows in date and start-time
        // order, then the dynamic OrderBy sorts by the requested expression. LINQ OrderBy is
        // stable, so rows that tie on its key keep the comparator's order: with 'Fecha', two rows
        // with the same Fecha text stay ordered by HoraInicio. Fecha is compared as text in that
        // second step.
        lstReservas.Sort(comparator);
        lstReservas = lstReservas.AsQueryable().OrderBy(ordenadoPor).ToList();


        grdMisReservas.DataSource = lstReservas;
        // Kept in session so page changes can rebind without querying again.
        Session["ListadoMisReservas"] = lstReservas;
        grdMisReservas.DataBind();

        // With rows, the tab title gets the count, so 4 rows give '<MisReservas text> (4)'. With
        // none, only the plain title is set and the tab's visibility is left as it was.
        if (lstReservas.Count > 0)
        {
            liMisReservas.Visible = true;
            litInfoMisReservas.Text = Resource.MisReservas + " (" +
                                             lstReservas.Count + ")";
            liMisReservas.Focus();

        }
        else
        {
            litInfoMisReservas.Text = Resource.MisReservas;
        }
    }

    /// <summary>
    /// Orders reservations by Fecha plus HoraInicio. Dated rows are parsed with DateTime.Parse in
    /// the current culture, so a Fecha that does not parse throws.
    /// </summary>
    private class ReservasComparator : IComparer<ReservasDTO>
    {

        public int Compare(ReservasDTO x, ReservasDTO y)
        {
            if ((x.Fecha == null) || (y.Fecha == null))
            {
                // A null Fecha sorts after any dated row because false compares below true: x
                // undated and y dated gives true.CompareTo(false) = 1. Two undated rows compare
                // equal.
                return (x.Fecha == null).CompareTo(y.Fecha == null);
            }

            return DateTime.Parse(x.Fecha).Add(x.HoraInicio).CompareTo(DateTime.Parse(y.Fecha).Add(y.HoraInicio));
        }
    }

    /// <summary>
    /// Formats each row of grdMisReservas as it is bound and marks the sorted column in the header.
    /// Any exception is rethrown with its message, such as a header cell whose second control is
    /// not a LinkButton or a time that does not parse.
    /// </summary>
    protected void grdMisReservas_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            switch (e.Row.RowType)
            {
                case DataControlRowType.Header:
                    // The header cell whose LinkButton CommandName contains the last sort column
                    // gets class 'asc' or 'desc'. IsAscending is stored as ' asc' or ' desc' with
                    // a leading space, hence the Trim. Contains matches substrings, so every
                    // CommandName containing the stored name is marked.
                    if (GetSessionObject("OrdenadoPorAnterior") != null && GetSessionObject("OrdenadoPorAnterior").ToString() != string.Empty)
                    {
                        for (int i = 0; i <= e.Row.Cells.Count - 1; i++)
                        {
                            //Se sabe que los linkbutton estan en el índice 1, por lo tanto no hace falta recorrer todos los controles de la columna
                            string comparacion = ((LinkButton)e.Row.Cells[i].Controls[1]).CommandName;
                            if (comparacion.Contains(GetSessionObject("OrdenadoPorAnterior").ToString()))
                            {
                                if (GetSessionObject("IsAscending").ToString().Trim().ToLower() == "asc")
                                {
                                    e.Row.Cells[i].CssClass = "asc";
                                }
                                else
                                {
                                    e.Row.Cells[i].CssClass = "desc";
                                }
                            }
                        }
                    }
                    break;

                case DataControlRowType.DataRow:
                    // Rows get hover highlighting and a click handler that passes the row index to
                    // the client function FilaSeleccionadaMisReservas.
                    // SeleccionRegistroMisReservas uses that value as an index into
                    // grdMisReservas.Rows, which holds only the current page.
                    e.Row.Style.Add("cursor", "hand");
                    e.Row.Attributes.Add("onmouseover", "this.style.backgroundColor='#DBDDDE'");
                    e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=''");
                    e.Row.Attributes.Add("onclick", "FilaSeleccionadaMisReservas(" + e.Row.RowIndex.ToString() + ");");

                    // Fecha is written back unchanged and copied into the tooltip.
                    string selFecha = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtFecha")).Text;
                    if (selFecha != string.Empty)
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtFecha")).Text = selFecha;
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtFecha")).ToolTip = selFecha;
                    }

                    // Times are cut to hours and minutes: '09:30:00' becomes '09:30'. Hours come
                    // from TimeSpan.Hours, so '1.02:00:00' shows as '02:00'.
                    string selHoraInicio = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraInicio")).Text;
                    if (selHoraInicio != string.Empty)
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraInicio")).Text = TimeSpan.Parse(selHoraInicio).Hours.ToString("00") + ":" + TimeSpan.Parse(selHoraInicio).Minutes.ToString("00");
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraInicio")).ToolTip = TimeSpan.Parse(selHoraInicio).Hours.ToString("00") + ":" + TimeSpan.Parse(selHoraInicio).Minutes.ToString("00");
                    }
                    string selHoraFin = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text;
                    if (selHoraFin != string.Empty)
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text = TimeSpan.Parse(selHoraFin).Hours.ToString("00") + ":" + TimeSpan.Parse(selHoraFin).Minutes.ToString("00");
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).ToolTip = TimeSpan.Parse(selHoraFin).Hours.ToString("00") + ":" + TimeSpan.Parse(selHoraFin).Minutes.ToString("00");
                    }

                    // Country ids become names from the PAISES_SESION array when it is loaded.
                    // With no array, or no country of that id, txtDescPais keeps its bound text. A
                    // non-numeric id makes int.Parse inside the lambda throw.
                    string idPais = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtIdPais")).Text;
                    if (idPais != string.Empty
                        && GetSessionObject("PAISES_SESION") != null)
                    {
                        WsPais[] myPaises = (WsPais[])GetSessionObject("PAISES_SESION");
                        if (myPaises != null && myPaises.Count() > 0)
                        {
                            WsPais pais = myPaises.Where(r => r.ID_PAIS == int.Parse(idPais)).FirstOrDefault();
                            if (pais != null)
                            {
                                ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtDescPais")).Text = pais.DESC_PAIS;
                                ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtDescPais")).ToolTip = pais.DESC_PAIS;
                            }
                        }
                    }


                    // Status codes p, a and c, in either case, become the localized pending,
                    // accepted and cancelled texts. Any other code is left as bound, and an empty
                    // one is cleared.
                    string selEstado = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtEstado")).Text;
                    string strResponsableSala = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtResponsableSala")).Text;
                    if (selEstado != string.Empty)
                    {
                        switch (selEstado.ToLower())
                        {
                            case "p": ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtEstado")).Text = Resource.Pendiente;
                                ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtEstado")).ToolTip = Resource.Pendiente;
                                break;
                            case "a": ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtEstado")).Text = Resource.Aceptado;
                                ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtEstado")).ToolTip = Resource.Aceptado;
                                break;
                            case "c": ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtEstado")).Text = Resource.Cancelado;
                                ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtEstado")).ToolTip = Resource.Cancelado;
                                break;
                        }
                    }
                    else
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtEstado")).Text = string.Empty;
                    }
                    break;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Rebinds from the list kept in ListadoMisReservas instead of querying again, so each page
    /// shows the order and contents of the last search. Any row in edit mode is closed first.
    /// </summary>
    protected void grdMisReservas_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        grdMisReservas.PageIndex = e.NewPageIndex;
        if (grdMisReservas.EditIndex != -1)
        {
            grdMisReservas.EditIndex = -1;
        }
        grdMisReservas.DataSource = Session["ListadoMisReservas"];
        grdMisReservas.DataBind();
    }
    /// <summary>
    /// Método para ordenar el grid.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void OrdenarPor(object sender, System.EventArgs e)
    {
        // Sort handler for the reservations grid headers: clicking the column already sorted
        // toggles between ' asc' and ' desc', and clicking a different column starts at ' asc'.
        // Trace from an empty session: a first click on Fecha toggles ' asc' to ' desc', then
        // forces it back to ' asc' because '' differs from 'fecha', so the sort is 'Fecha asc'. A
        // second click gives 'Fecha desc' and a third gives 'Fecha asc'.
        String isAscending = " asc";
        if (GetSessionObject("IsAscending") != null)
        {
            isAscending = GetSessionObject("IsAscending").ToString();
        }

        String ordenadoPorAnterior = "";
        // With a TipoBusqueda parameter, the previous column comes from OrdenadoPorAnteriorLista
        // when it equals 'lista' and from OrdenadoPorAnterior otherwise. In this branch the key
        // must already exist, because ToString is called without a null check.
        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
            {
                ordenadoPorAnterior = GetSessionObject("OrdenadoPorAnteriorLista").ToString();

            }
            else
            {
                ordenadoPorAnterior = GetSessionObject("OrdenadoPorAnterior").ToString();
            }
        }
        else if (GetSessionObject("OrdenadoPorAnterior") != null)
        {
            ordenadoPorAnterior = GetSessionObject("OrdenadoPorAnterior").ToString();

        }

        string ordenadoPor = ((LinkButton)sender).CommandName.ToString();

        if (isAscending.StartsWith(" desc"))
        {
            SetSessionObject("IsAscending", " asc");
            isAscending = " asc";
        }
        else
        {
            SetSessionObject("IsAscending", " desc");
            isAscending = " desc";
        }

        //Comprobamos que las columnas son diferentes, para forzar el orden ascendente
        if (ordenadoPor.ToLower() != ordenadoPorAnterior.ToLower())
        {
            isAscending = " asc";
            SetSessionObject("IsAscending", isAscending);
        }

        // Stores the column so the next click can tell a repeat from a change, and so the header
        // row can mark it.
        SetSessionObject("OrdenadoPorAnterior", ordenadoPor);

        // The direction keeps its leading space, giving an expression such as 'Fecha desc' for the
        // dynamic OrderBy in BuscarMisReservas.
        String orden = ((LinkButton)sender).CommandName.ToString() + isAscending;

        BuscarMisReservas(orden);
    }

    /// <summary>
    /// Opens the reservation of a clicked row, where idFila is the row index within the current
    /// page. A txtReserva that parses to a non-zero int goes through SeleccionRegistro with its
    /// repetition. Any other text, including '0' or a non-numeric id, goes unchanged to
    /// SeleccionarRegistro365.
    /// </summary>
    private void SeleccionRegistroMisReservas(string idFila)
    {

        string selIdReserva = ((Includes_Controles_RalsaraTexto)grdMisReservas.Rows[int.Parse(idFila)].FindControl("txtReserva")).Text;
        string selIdRepeticion = ((Includes_Controles_RalsaraTexto)grdMisReservas.Rows[int.Parse(idFila)].FindControl("txtRepeticion")).Text;

        int idReserva = 0;
        int.TryParse(selIdReserva, out idReserva);
        //En el caso de que tengamos un idReserva de 365, saltaremos el p_idReserva
        if (idReserva != 0)
        {
            this.SeleccionRegistro(selIdReserva, selIdRepeticion);
        }
        else //En este caso si tenemos un idRepeticion de 365
        {
            this.SeleccionarRegistro365(selIdReserva);
        }
    }

    /// <summary>
    /// Same routing as SeleccionRegistroMisReservas, reading the row from grdMisSalas.
    /// </summary>
    private void SeleccionRegistroMisSalas(string idFila)
    {
        string selIdReserva = ((Includes_Controles_RalsaraTexto)grdMisSalas.Rows[int.Parse(idFila)].FindControl("txtReserva")).Text;
        string selIdRepeticion = ((Includes_Controles_RalsaraTexto)grdMisSalas.Rows[int.Parse(idFila)].FindControl("txtRepeticion")).Text;

        int idReserva = 0;
        int.TryParse(selIdReserva, out idReserva);
        //En el caso de que tengamos un idReserva de 365, saltaremos el p_idReserva
        if (idReserva != 0)
        {
            this.SeleccionRegistro(selIdReserva, selIdRepeticion);
        }
        else //En este caso si tenemos un idRepeticion de 365
        {
            this.SeleccionarRegistro365(selIdReserva);
        }
    }

    /// <summary>
    /// Stores the raw id text in ID and 0 in ID_REPETICION, then redirects straight to Reserva.aspx
    /// without the series dialog.
    /// </summary>
    private void SeleccionarRegistro365(string idReserva)
    {
        //Permitimos abrir la reserva
        SetSessionObject("ID", idReserva);
        SetSessionObject("ID_REPETICION", 0);

        this.AbrirReserva();
    }

    /// <summary>
    /// Este método comprueba si tiene repeticiones para vizlizar/mostrar un div
    /// o directamente abre la reserva por el tipo de opción elegido (Todas o solo la seleccionada)
    /// </summary>
    /// <param name="idReserva">Id de la reserva seleccionada</param>
    /// <param name="idRepeticion">Id de la repetición seleccionada</param>
    private void SeleccionRegistro(string idReserva, String idRepeticion)
    {
        try
        {
            // Does nothing when either id is empty. Both ids go to session first, then the loaded
            // reservation decides the path. REPETICIONES above 1, for example 3, hides
            // paginaPrincipal and shows divAbrirSerie so the user can choose. A value of 1 or less
            // clears ID_REPETICION before opening, and null opens with the repetition kept.
            if (idReserva != string.Empty && idRepeticion != string.Empty)
            {
                //Permitimos abrir la reserva
                SetSessionObject("ID", idReserva);
                SetSessionObject("ID_REPETICION", idRepeticion);

                //Comprobar si tiene repeticiones
                RALVAVEX.GRSalas.BC.RESERVA reserva = new RALVAVEX.GRSalas.BC.RESERVA(int.Parse(idReserva));
                if (reserva.REPETICIONES != null)
                {
                    if (reserva.REPETICIONES.Value > 1)
                    {
                        this.paginaPrincipal.Visible = false;
                        divAbrirSerie.Visible = true;
                    }
                    else
                    {
                        SetSessionObject("ID_REPETICION", null);
                        this.AbrirReserva();
                    }
                }
                else
                {
                    this.AbrirReserva();
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Redirect with endResponse false does not stop the request, so the caller and the rest of the
    /// page lifecycle keep running after this returns; the browser still receives the redirect.
    /// </summary>
    private void AbrirReserva()
    {
        try
        {
            Response.Redirect("Reserva.aspx", false);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    private void SeleccionarAbrirReserva()
    {

        try
        {
            // Value '1' of rdbAbrirReserva clears ID_REPETICION so only ID remains set; any other
            // value keeps the repetition stored by SeleccionRegistro.
            String selOpcionAbrir = this.rdbAbrirReserva.SelectedValue;
            switch (selOpcionAbrir)
            {
                case "1": SetSessionObject("ID_REPETICION", null); break;
            }

            this.AbrirReserva();
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Server-side button of the series dialog; the client action AbrirReserva in ExecuteEvent
    /// reaches the same code.
    /// </summary>
    protected void btnAceptar_Click(object sender, EventArgs e)
    {

        try
        {
            this.SeleccionarAbrirReserva();
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Closes the series dialog and reloads all three grids; the ID and ID_REPETICION set by
    /// SeleccionRegistro stay in session.
    /// </summary>
    protected void btnCancelar_Click(object sender, EventArgs e)
    {
        try
        {
            this.paginaPrincipal.Visible = true;
            divAbrirSerie.Visible = false;
            BuscarDatos();
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
    #endregion

    #region Metodos tabla Mis Salas
    /// <summary>
    /// Lists reservations of rooms the user is responsible for. The query object from
    /// Listar_ReservasSalaResponsable is stored as it is in ListadoMisSalas and bound, and Count()
    /// decides visibility after binding. With no rows, the section, its tab item and the approve
    /// and reject buttons are hidden.
    /// </summary>
    private void BuscarMisSalasReservas(string ordenadoPor)
    {

        RALVAVEX.GRSalas.BC.USUARIO usuario = (RALVAVEX.GRSalas.BC.USUARIO)GetSessionObject("USUARIO_SESION");

        new LogEntry(LogType.Information, ConfigurationManager.AppSettings["AplicacionNombre"].ToString(), System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name,
            "USUARIO: " + usuario.EMAIL, "BuscarMisSalasReservas() - Tiempo utilizado: " + stopwatch.Elapsed);

        IQueryable lstReservas = RALVAVEX.GRSalas.BC.RESERVA.Listar_ReservasSalaResponsable(usuario.EMAIL, ordenadoPor);

        Session["ListadoMisSalas"] = lstReservas;
        grdMisSalas.DataSource = lstReservas;
        grdMisSalas.DataBind();

        if (lstReservas.Count() > 0)
        {
            liMisSalas.Visible = true;
            // Title with the row count in parentheses, built the same way as for the reservations
            // tab.
            litInfoMisSalas.Text = Resource.MisReservasSalas + " (" +
                                        lstReservas.Count().ToString() + ")";
            btnAprobarMisSalas.Visible = true;
            btnRechazarMisSalas.Visible = true;
        }
        else
        {
            divMisSalas.Visible = false;
            liMisSalas.Visible = false;
            btnAprobarMisSalas.Visible = false;
            btnRechazarMisSalas.Visible = false;
        }

    }

    protected void grdMisSalas_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            switch (e.Row.RowType)
            {
                case DataControlRowType.Header:
                    // Same header marking as the reservations grid, using OrdenadoPorAnteriorSalas
                    // and IsAscendingSalas. Here, cells whose second control is not exactly a
                    // LinkButton are skipped instead of failing. The temporary LinkButton only
                    // supplies that type for the comparison, so subclasses of LinkButton do not
                    // match.
                    if (GetSessionObject("OrdenadoPorAnteriorSalas") != null && GetSessionObject("OrdenadoPorAnteriorSalas").ToString() != string.Empty)
                    {
                        for (int i = 0; i <= e.Row.Cells.Count - 1; i++)
                        {
                            //Comprobamos si el control que tenemos es un link para mostrar las flechas de orden
                            System.Web.UI.Control control = e.Row.Cells[i].Controls[1];
                            LinkButton linkButton = new LinkButton();
                            if (control.GetType() == linkButton.GetType())
                            {
                                string comparacion = ((LinkButton)control).CommandName;
                                if (comparacion.Contains(GetSessionObject("OrdenadoPorAnteriorSalas").ToString()))
                                {
                                    if (GetSessionObject("IsAscendingSalas").ToString().Trim().ToLower() == "asc")
                                    {
                                        e.Row.Cells[i].CssClass = "asc";
                                    }
                                    else
                                    {
                                        e.Row.Cells[i].CssClass = "desc";
                                    }
                                }
                            }
                        }
                    }
                    break;

                case DataControlRowType.DataRow:
                    // Rows get hover highlighting. The selection handler goes on every cell except
                    // the last, which carries its own onclick, so a click on the last cell does
                    // not call FilaSeleccionadaMisSalas.
                    e.Row.Style.Add("cursor", "hand");
                    e.Row.Attributes.Add("onmouseover", "this.style.backgroundColor='#DBDDDE'");
                    e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=''");

                    //Añadiendo el evento onclock a cada celda para que se lance el evento de selección fila para mostrar el div de detalle de reserva
                    for (int j = 0; j < e.Row.Cells.Count - 1; j++) //La última celda ya contiene un onclick
                    {
                        e.Row.Cells[j].Attributes.Add("onclick", "FilaSeleccionadaMisSalas(" + e.Row.RowIndex.ToString() + ");");
                    }

                    // Unlike the reservations grid, Fecha is parsed and shown as the current
                    // culture's short date; text that does not parse throws and is rethrown by the
                    // catch below.
                    string selFecha = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtFecha")).Text;
                    if (selFecha != string.Empty)
                    {
                        DateTime date = DateTime.Parse(selFecha);
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtFecha")).Text = date.ToShortDateString();
                    }

                    string selHoraInicio = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraInicio")).Text;
                    if (selHoraInicio != string.Empty)
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraInicio")).Text = TimeSpan.Parse(selHoraInicio).Hours.ToString("00") + ":" + TimeSpan.Parse(selHoraInicio).Minutes.ToString("00");
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraInicio")).ToolTip = TimeSpan.Parse(selHoraInicio).Hours.ToString("00") + ":" + TimeSpan.Parse(selHoraInicio).Minutes.ToString("00");
                    }
                    string selHoraFin = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text;
                    if (selHoraFin != string.Empty)
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text = TimeSpan.Parse(selHoraFin).Hours.ToString("00") + ":" + TimeSpan.Parse(selHoraFin).Minutes.ToString("00");
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).ToolTip = TimeSpan.Parse(selHoraFin).Hours.ToString("00") + ":" + TimeSpan.Parse(selHoraFin).Minutes.ToString("00");
                    }

                    // Country names are filled from PAISES_SESION exactly as in
                    // grdMisReservas_RowDataBound.
                    string idPais = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtIdPais")).Text;
                    if (idPais != string.Empty
                        && GetSessionObject("PAISES_SESION") != null)
                    {
                        WsPais[] myPaises = (WsPais[])GetSessionObject("PAISES_SESION");
                        if (myPaises != null && myPaises.Count() > 0)
                        {
                            WsPais pais = myPaises.Where(r => r.ID_PAIS == int.Parse(idPais)).FirstOrDefault();
                            if (pais != null)
                            {
                                ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtDescPais")).Text = pais.DESC_PAIS;
                                ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtDescPais")).ToolTip = pais.DESC_PAIS;
                            }
                        }
                    }
                    break;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Rebinds from ListadoMisSalas and keeps the client on the rooms tab, value 1 of
    /// idTabSeleccionado.
    /// </summary>
    protected void grdMisSalas_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        grdMisSalas.PageIndex = e.NewPageIndex;
        if (grdMisSalas.EditIndex != -1)
        {
            grdMisSalas.EditIndex = -1;
        }
        grdMisSalas.DataSource = Session["ListadoMisSalas"];
        grdMisSalas.DataBind();
        ScriptManager.RegisterStartupScript(this, GetType(), "SeleccionTab", "idTabSeleccionado = 1;", true);
    }
    /// <summary>
    /// Método para ordenar el grid.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void MisSalasOrdenarPor(object sender, System.EventArgs e)
    {
        // Sort handler for the rooms grid, using its own session keys. The direction in
        // IsAscendingSalas toggles on every click, and a change of column stores that same toggled
        // value again. Trace from an empty session: a first click starts at ' asc' and toggles to
        // ' desc', so the sort is ' desc'; each later click, on any column, flips the direction.
        String isAscending = " asc";
        if (GetSessionObject("IsAscendingSalas") != null)
        {
            isAscending = GetSessionObject("IsAscendingSalas").ToString();
        }

        String ordenadoPorAnterior = "";
        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
            {
                ordenadoPorAnterior = GetSessionObject("OrdenadoPorAnteriorListaSalas").ToString();

            }
            else
            {
                ordenadoPorAnterior = GetSessionObject("OrdenadoPorAnteriorSalas").ToString();
            }
        }
        else if (GetSessionObject("OrdenadoPorAnteriorSalas") != null)
        {
            ordenadoPorAnterior = GetSessionObject("OrdenadoPorAnteriorSalas").ToString();

        }

        string ordenadoPor = ((LinkButton)sender).CommandName.ToString();

        if (isAscending.StartsWith(" desc"))
        {
            SetSessionObject("IsAscendingSalas", " asc");
            isAscending = " asc";
        }
        else
        {
            SetSessionObject("IsAscendingSalas", " desc");
            isAscending = " desc";
        }

        //Comprobamos que las columnas son diferentes, para forzar el orden ascendente
        if (ordenadoPor.ToLower() != ordenadoPorAnterior.ToLower())
        {
            SetSessionObject("IsAscendingSalas", isAscending);
        }

        // The expression is passed on to Listar_ReservasSalaResponsable, and the column is stored
        // for the header marking.
        String orden = ((LinkButton)sender).CommandName.ToString() + isAscending;
        SetSessionObject("OrdenadoPorAnteriorSalas", ordenadoPor);
        BuscarMisSalasReservas(orden);

        // Keeps the rooms tab selected after the postback.
        ScriptManager.RegisterStartupScript(this, GetType(), "SeleccionTab", "idTabSeleccionado = 1;", true);
    }
    #endregion

    #region Metodos grid Mis Recursos
    /// <summary>
    /// Lists resource requests the user manages and stores them in ListadoMisRecursos for paging.
    /// As with rooms, an empty result hides the section, its tab item and the approve button.
    /// Session.Add replaces any earlier value under the same key.
    /// </summary>
    private void BuscarMisRecursos(string ordenadoPor)
    {

        RALVAVEX.GRSalas.BC.USUARIO usuario = (RALVAVEX.GRSalas.BC.USUARIO)GetSessionObject("USUARIO_SESION");


        new LogEntry(LogType.Information, ConfigurationManager.AppSettings["AplicacionNombre"].ToString(), System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name,
            "USUARIO: " + usuario.EMAIL, "BuscarMisRecursos() - Tiempo utilizado: " + stopwatch.Elapsed);

        IQueryable lstReservas = RALVAVEX.GRSalas.BC.RESERVA.Listar_ReservasSalaRecursosResponsable(usuario.EMAIL, ordenadoPor);

        Session.Add("ListadoMisRecursos", lstReservas);
        grdMisRecursos.DataSource = lstReservas;
        grdMisRecursos.DataBind();

        if (lstReservas.Count() > 0)
        {
            liMisRecursos.Visible = true;
            litInfoMisRecursos.Text = Resource.MisReservasRecursos + " (" +
                                        lstReservas.Count().ToString() + ")";
            btnAprobarMisRecursos.Visible = true;

        }
        else
        {
            divMisRecursos.Visible = false;
            liMisRecursos.Visible = false;
            btnAprobarMisRecursos.Visible = false;
        }

    }

    /// <summary>
    /// Marks the sorted header as the rooms grid does, with the Recursos keys, and formats dates
    /// and times. Rows here get no click, hover or country handling.
    /// </summary>
    protected void grdMisRecursos_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            switch (e.Row.RowType)
            {
                case DataControlRowType.Header:
                    if (GetSessionObject("OrdenadoPorAnteriorRecursos") != null && GetSessionObject("OrdenadoPorAnteriorRecursos").ToString() != string.Empty)
                    {
                        for (int i = 0; i <= e.Row.Cells.Count - 1; i++)
                        {
                            //Comprobamos si el control que tenemos es un link para mostrar las flechas de orden
                            System.Web.UI.Control control = e.Row.Cells[i].Controls[1];
                            LinkButton linkButton = new LinkButton();
                            if (control.GetType() == linkButton.GetType())
                            {
                                string comparacion = ((LinkButton)control).CommandName;
                                if (comparacion.Contains(GetSessionObject("OrdenadoPorAnteriorRecursos").ToString()))
                                {
                                    if (GetSessionObject("IsAscendingRecursos").ToString().Trim().ToLower() == "asc")
                                    {
                                        e.Row.Cells[i].CssClass = "asc";
                                    }
                                    else
                                    {
                                        e.Row.Cells[i].CssClass = "desc";
                                    }
                                }
                            }
                        }
                    }
                    break;

                case DataControlRowType.DataRow:

                    string selFecha = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtFecha")).Text;
                    if (selFecha != string.Empty)
                    {
                        DateTime date = DateTime.Parse(selFecha);
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtFecha")).Text = date.ToShortDateString();
                    }

                    string selHoraInicio = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraInicio")).Text;
                    if (selHoraInicio != string.Empty)
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraInicio")).Text = TimeSpan.Parse(selHoraInicio).Hours.ToString("00") + ":" + TimeSpan.Parse(selHoraInicio).Minutes.ToString("00");
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraInicio")).ToolTip = TimeSpan.Parse(selHoraInicio).Hours.ToString("00") + ":" + TimeSpan.Parse(selHoraInicio).Minutes.ToString("00");
                    }
                    string selHoraFin = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text;
                    if (selHoraFin != string.Empty)
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text = TimeSpan.Parse(selHoraFin).Hours.ToString("00") + ":" + TimeSpan.Parse(selHoraFin).Minutes.ToString("00");
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).ToolTip = TimeSpan.Parse(selHoraFin).Hours.ToString("00") + ":" + TimeSpan.Parse(selHoraFin).Minutes.ToString("00");
                    }
                    break;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Rebinds from ListadoMisRecursos and picks the tab value the same way AprobarRecursos does.
    /// </summary>
    protected void grdMisRecursos_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        grdMisRecursos.PageIndex = e.NewPageIndex;
        if (grdMisRecursos.EditIndex != -1)
        {
            grdMisRecursos.EditIndex = -1;
        }
        grdMisRecursos.DataSource = Session["ListadoMisRecursos"];
        grdMisRecursos.DataBind();

        if (grdMisSalas.Visible)
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "SeleccionTab", "idTabSeleccionado = 2;", true);
        }
        else
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "SeleccionTab", "idTabSeleccionado = 1;", true);
        }
    }
    /// <summary>
    /// Método para ordenar el grid.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void MisRecursosOrdenarPor(object sender, System.EventArgs e)
    {
        // Sort handler for the resources grid. It follows MisSalasOrdenarPor step by step with the
        // IsAscendingRecursos and OrdenadoPorAnteriorRecursos keys, so the direction flips on
        // every click.
        String isAscending = " asc";
        if (GetSessionObject("IsAscendingRecursos") != null)
        {
            isAscending = GetSessionObject("IsAscendingRecursos").ToString();
        }

        String ordenadoPorAnterior = "";
        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
            {
                ordenadoPorAnterior = GetSessionObject("OrdenadoPorAnteriorListaRecursos").ToString();

            }
            else
            {
                ordenadoPorAnterior = GetSessionObject("OrdenadoPorAnteriorRecursos").ToString();
            }
        }
        else if (GetSessionObject("OrdenadoPorAnteriorRecursos") != null)
        {
            ordenadoPorAnterior = GetSessionObject("OrdenadoPorAnteriorRecursos").ToString();

        }

        string ordenadoPor = ((LinkButton)sender).CommandName.ToString();

        if (isAscending.StartsWith(" desc"))
        {
            SetSessionObject("IsAscendingRecursos", " asc");
            isAscending = " asc";
        }
        else
        {
            SetSessionObject("IsAscendingRecursos", " desc");
            isAscending = " desc";
        }

        //Comprobamos que las columnas son diferentes, para forzar el orden ascendente
        if (ordenadoPor.ToLower() != ordenadoPorAnterior.ToLower())
        {
            SetSessionObject("IsAscendingRecursos", isAscending);
        }

        String orden = ((LinkButton)sender).CommandName.ToString() + isAscending;
        SetSessionObject("OrdenadoPorAnteriorRecursos", ordenadoPor);
        // Re-queries only the resources grid, then restores the tab value as AprobarRecursos does.
        BuscarMisRecursos(orden);

        if (grdMisSalas.Visible)
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "SeleccionTab", "idTabSeleccionado = 2;", true);
        }
        else
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "SeleccionTab", "idTabSeleccionado = 1;", true);
        }
    }

    #endregion

}
