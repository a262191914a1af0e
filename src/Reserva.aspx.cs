/*
 * Drives the room reservation editing page. On the first request it reads the reservation key from
 * session and builds a RESERVA: a new one, a stored one, one stored repetition, or one fetched
 * from the Graph calendar service into a ReservasDTO. It then fills the country, building and room
 * cascades, dates, hours, resources and attendees from it. All edits live in session under
 * RESERVA, RESERVA_REPETICION and RESERVADTO, and postbacks copy control values back into them
 * before acting. Client script raises named events that ExecuteEvent dispatches, and CargarSalas
 * stores available rooms in session for the grid row handlers that colour the time slots. Saving
 * and deleting take the office-account, plain database or single-repetition path, then redirect to
 * Default.aspx.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Configuration;
using Ralsara.ExceptionManagement;
using Ralsara.LOG;
using System.Threading;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Text;
using RALVAVEX.GRSalas.BC;
using RALVAVEX.GRSalas.BC.WSRalvavexBuscador;
using System.Collections;
using System.Web.UI.HtmlControls;
using RALVAVEX.GraphService.dto;
using System.Data;
using Ralsara.Email;
using RALVAVEX.GRSalas.UI;
using System.Diagnostics;
using System.Linq.Expressions;
using RALVAVEX.DTO;

public partial class Reserva : PageBase
{
    /// <summary>
    /// Backing field for configuracionGraph. It is null until the first read in a request, because
    /// ASP.NET creates a new page object for each request.
    /// </summary>
    private ConfiguracionGraphDTO _configuracionGraphDTO;
    /// <summary>
    /// Builds the Graph connection settings (tenant, client id, client secret and time zone) from
    /// app settings on first use and reuses that instance for the rest of the request. The same
    /// instance is passed to the Graph load, save, delete and availability calls, so all of them
    /// use one configuration.
    /// </summary>
    private ConfiguracionGraphDTO configuracionGraph
    {
        get
        {
            if (_configuracionGraphDTO == null)
            {
                _configuracionGraphDTO = new ConfiguracionGraphDTO();
                _configuracionGraphDTO.tenantId = ConfigurationManager.AppSettings["GraphTenantId"];
                _configuracionGraphDTO.clientId = ConfigurationManager.AppSettings["GraphClientId"];
                _configuracionGraphDTO.clientSecret = ConfigurationManager.AppSettings["GraphClientSecret"];
                _configuracionGraphDTO.ZonaHoraria = ConfigurationManager.AppSettings["GraphZonaHoraria"];
            }

            return _configuracionGraphDTO;
        }
    }
    /// <summary>
    /// Shared edit toolbar. Page_Load, EstablecerApariencia and the delete paths switch its Guardar
    /// and Eliminar flags, and OnLoadComplete and EstablecerApariencia change its link and button
    /// controls.
    /// </summary>
    protected Includes_Toolbar ToolbarEdicion;

    /// <summary>
    /// Started in Page_PreInit and stopped near the end of Page_Load, so the logged time covers
    /// PreInit through Load only, not rendering.
    /// </summary>
    private Stopwatch stopwatch;

    /// <summary>
    /// Date-picker pattern, either "mm/dd/yyyy" for month-first cultures or "dd/mm/yyyy" otherwise.
    /// InicializarCampos and devuelveFormatoFecha overwrite the initial value, and callers compare
    /// it with "mm/dd/yyyy" to decide whether to build month-first date text by hand.
    /// </summary>
    private string formatoFechaDTPicker = "dd/MM/yyyy";
    protected HiddenField hdnTabSeleccionado;
    protected Label Label4;
    /// <summary>
    /// These four hidden inputs carry the date, room id and hour range chosen on the client. The
    /// ActualizarSalaHorario event reads them on postback and applies them to the real controls.
    /// </summary>
    protected HtmlInputHidden hiddenFecha;
    protected HtmlInputHidden hiddenIdSala;
    protected HtmlInputHidden hiddenHoraInicio;
    protected HtmlInputHidden hiddenHoraFin;
    /// <summary>
    /// Holds the reservation key. It is empty for a new reservation, the numeric id for a stored
    /// one, or the event id from the DTO for a Graph-loaded one. ActualizaObjDatos, the delete
    /// paths and Guardar365 read it back.
    /// </summary>
    protected Includes_Controles_RalsaraTexto txtCodigo;
    /// <summary>
    /// Non-empty only while a single repetition is being edited. Page_Load tests it to choose
    /// BuscaDatosRepeticion over BuscaDatos.
    /// </summary>
    protected Includes_Controles_RalsaraTexto txtIdRepeticion;
    protected Label lblEstado;
    protected DropDownList cboEstado;
    protected Image foto;
    protected Includes_Controles_RalsaraTexto txtPeticionario;
    /// <summary>
    /// Full name of the solicitor. ActualizaObjDatos copies it into NOMBRE_SOLICITANTE when it
    /// holds a different name, and the ActualizarSolicitante event and the reset button fill it.
    /// </summary>
    protected HiddenField hdnNombreSolicitante;
    protected Includes_Controles_RalsaraTexto txtSolicitante;
    protected Button btnSolicitante;
    protected Button btnSolicitanteVaciar;
    protected Includes_Controles_RalsaraTexto txtDescripcion;
    protected Includes_DatePickerJQ dpFechaInicio;
    protected Label lblFechaFin;
    protected Includes_Controles_RalsaraTexto txtFechaFin;
    protected Includes_Controles_RalsaraHora txtHoraInicio;
    protected Includes_Controles_RalsaraHora txtHoraFin;
    protected Label lbl;
    protected HtmlGenericControl divDatos;
    protected DropDownList cboPais;
    protected DropDownList cboEdificio;
    protected Label lblFiltrarPor;
    protected CheckBox chkVideoconferencia;
    protected CheckBox chkAudiovisual;
    protected Label Label6;
    protected Label Label3;
    protected DropDownList cboSala;
    protected Label lblCapacidadSala;
    protected Label lblValorCapacidadSala;
    protected Label lblZonaHoraria;
    protected Label lblLibre;
    protected Label lblVerde;
    protected Label lblOcupado;
    protected Label lblRojo;
    protected Label lblSeleccionActual;
    protected Label lblAmarillo;
    protected Label lblSeleccionada;
    protected Label lblAzul;
    protected HtmlGenericControl divLeyenda;
    protected GridView grdSalasNombre;
    protected GridView grdSalas;
    protected Panel Panel1;
    protected HtmlGenericControl DivSeleccionSalas;
    protected HtmlGenericControl divSalas;
    protected Label Label5;
    protected Includes_Controles_RalsaraTexto txtObservaciones;
    protected Button imgAgregarPeriodicidad;
    protected Label lblInformePeriodicidad;
    protected HtmlGenericControl divPeriodicidad;
    protected Label Label2;
    protected GridView grdRecursosSala;
    protected HtmlGenericControl divRecursos;
    protected Label Label1;
    /// <summary>
    /// Receives the convocation id. A non-empty value makes BuscaDatos and BuscaDatosRepeticion
    /// show the convocation section.
    /// </summary>
    protected HtmlInputHidden hiddenIdConvocatoria;
    protected HtmlGenericControl div1;
    protected GridView grdAsistentes;
    protected HtmlGenericControl lstPersonas;
    protected Panel pnlUsuarios;
    protected HtmlGenericControl divBusquedaUsuarios;
    protected Panel Panel2;
    protected HtmlGenericControl divConvocatoria;
    
    /// <summary>
    /// Runs before Load on every request. It starts the timer, applies the configured theme
    /// (ASP.NET only accepts a theme this early), and builds the time-slot table that the room
    /// grids bind to later in the same request.
    /// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
        stopwatch = new Stopwatch();
        stopwatch.Start();
        Theme = ConfigurationManager.AppSettings["theme"].ToString();

        // For user agents containing AppleWebKit, Unknown or Chrome, the browser's control
        // adapters are cleared so controls render without them. Because the test is IndexOf > 0, a
        // match at the very start of the string does not count.
        if (this.Request.UserAgent != null && (this.Request.UserAgent.IndexOf("AppleWebKit") > 0 ||
            this.Request.UserAgent.IndexOf("Unknown") > 0 || this.Request.UserAgent.IndexOf("Chrome") > 0))
        {
            this.Request.Browser.Adapters.Clear();
        }
        // Runs on postbacks as well. This puts the "horas" session table and the numCeldas client
        // script in place before any grdSalas row binding reads them.
        CargarDatosSalas();
    }

    /// <summary>
    /// Redirects a new session to the timeout page, checks permissions and dispatches any
    /// client-raised event. On the first request it also loads the reservation into the controls.
    /// Titles, locks and client handlers are reapplied on every request.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        ReservasDTO datosReserva = null;
        // A new session holds none of the objects this page reads later (RESERVA, USUARIO_SESION,
        // IDIOMA), so the user is sent to the timeout page instead.
        if (Session.IsNewSession)
        {
            Response.Redirect("SessionTimeOut.aspx");
        }

        CompruebaPermisos(Page.Request.RawUrl.ToString());

        //Eventos Javascript que provocan un postback de la página en el servidor.
        ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);


        // First request only. The session key ID decides what is loaded and is removed at once, so
        // it cannot steer a later load of this page. A missing ID behaves like "0".
        if (!Page.IsPostBack)
        {
            string strId;
            if (GetSessionObject("ID") == null)
            {
                // With no ID in session the page opens a new reservation.
                strId = "0";
            }
            else
            {
                strId = GetSessionObject("ID").ToString();
            }
            Session.Remove("ID");
            RESERVA objDatos;
            // A new reservation gets a fresh RESERVA with deletion disabled. The repetition slot
            // and txtIdRepeticion are cleared so later handlers treat it as a whole reservation
            // rather than one repetition.
            if (strId == "0")
            {
                this.ToolbarEdicion.Eliminar = false;
                objDatos = new RESERVA();
                SetSessionObject("RESERVA", objDatos);
                SetSessionObject("RESERVA_REPETICION", null);
                txtIdRepeticion.Text = string.Empty;
            }
            else
            {
                // A numeric, non-zero ID loads a stored reservation. Text that int.TryParse
                // rejects, such as a non-numeric event id or a number too large for int, leaves Id
                // at 0 and goes to the Graph branch below.
                int Id = 0;
                int.TryParse(strId.ToString(), out Id);
                if (Id != 0)
                {
                    this.ToolbarEdicion.Eliminar = true;
                    RESERVA obj = null;
                    // Without ID_REPETICION the whole reservation is edited. With it, only that
                    // repetition of reservation Id is loaded, and its parent RESERVA becomes the
                    // session RESERVA.
                    if (GetSessionObject("ID_REPETICION") == null)
                    {
                        obj = new RESERVA(Id);
                        SetSessionObject("RESERVA", obj);
                        SetSessionObject("RESERVA_REPETICION", null);
                        txtIdRepeticion.Text = string.Empty;
                    }
                    else
                    {
                        // int.Parse throws if the stored repetition value is not a number.
                        int Id_Repeticion = int.Parse(GetSessionObject("ID_REPETICION").ToString());

                        RESERVA_REPETICION objRepeticion = RESERVA.ObtenerRepeticion(Id, Id_Repeticion);

                        // If the (Id, repetition) pair is not found, the user is sent to the
                        // timeout page instead of seeing an empty form.
                        if (objRepeticion != null)
                        {
                            SetSessionObject("RESERVA", objRepeticion.RESERVA);
                            SetSessionObject("RESERVA_REPETICION", objRepeticion);
                            txtIdRepeticion.Text = objRepeticion.ID_REPETICION.ToString();
                        }
                        else
                            Response.Redirect("SessionTimeOut.aspx");

                        // Removed after use, like ID, so the next opening of the page does not
                        // edit the same repetition by accident.
                        Session.Remove("ID_REPETICION");
                    }
                }
                else
                {
                    // A Graph-loaded reservation gets ID_RESERVA -1. That value steers attendees
                    // to the DTO list, deletion to Borrar365, and the attendee and resource
                    // handlers to their DTO branches throughout the page.
                    objDatos = new RESERVA();
                    objDatos.ID_RESERVA = -1;
                    SetSessionObject("RESERVA", objDatos);

                    USUARIO usuSesion = (USUARIO)GetSessionObject("USUARIO_SESION");
                    var destinatarioMail = usuSesion.EMAIL;
                    // The mailbox queried is the session user's email, unless
                    // GraphMailSolicitanteDesarrollo is non-empty. In that case the setting's
                    // value replaces it, and Guardar365 applies the same override when saving.
                    var validacionAmbiente = ConfigurationManager.AppSettings["GraphMailSolicitanteDesarrollo"].ToString();
                    if (validacionAmbiente != "")
                    {
                        destinatarioMail = validacionAmbiente;
                    }
                    // Fetches the event for key strId. The resulting DTO is kept under RESERVADTO,
                    // where BuscaDatos, the attendee handlers, CargarSalas, Guardar365 and
                    // BorraDatos read it.
                    datosReserva = objDatos.RecuperarReserva365(strId, this.configuracionGraph, destinatarioMail);
                    SetSessionObject("RESERVADTO", datosReserva);
                }
            }

            // Order matters here. InicializarCampos binds the countries and sets the culture and
            // legend colours before the Busca methods select values and format dates. CargarSalas
            // runs last so it sees the building and date they chose; datosReserva is null here
            // except on the Graph path.
            InicializarCampos();
            if (txtIdRepeticion.Text != string.Empty)
                BuscaDatosRepeticion();
            else
                BuscaDatos(datosReserva);

            CargarSalas(int.MinValue, false);
            txtDescripcion.textBoxResultado.Focus();

        }

        // Runs on postbacks too, so titles, locks for a single repetition and client handlers are
        // reapplied whatever the current state.
        EstablecerApariencia();

        // Timing log, written at Debug level only when ImprovementsLog parses as true. Any failure
        // here, including a missing or non-boolean setting, is swallowed by the empty catch and
        // does not reach the page.
        try
        {
            stopwatch.Stop();
            if (Convert.ToBoolean(ConfigurationManager.AppSettings["ImprovementsLog"].ToString()))
                new LogEntry(LogType.Debug, ConfigurationManager.AppSettings["AplicacionNombre"].ToString(), System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, User.Identity.Name, "Reserva sala - Tiempo utilizado: " + stopwatch.Elapsed + " la hora del UTC es: " + DateTime.UtcNow);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Runs after every Load handler, so the confirmation is attached whatever EstablecerApariencia
    /// did. Cancelling the browser prompt returns false and stops the delete postback. The resource
    /// text is placed inside single quotes in the script.
    /// </summary>
    protected override void OnLoadComplete(EventArgs e)
    {
        //Añadimos la confirmación de eliminación a los botones de eliminación
        ToolbarEdicion.BotonEliminar.Attributes.Add("onclick", "return confirm('" + Resources.Resource.ConfirmarEliminacionReserva + "')");
        ToolbarEdicion.LinkEliminar.Attributes.Add("onclick", "return confirm('" + Resources.Resource.ConfirmarEliminacionReserva + "')");
    }

    /// <summary>
    /// Prepares the first request. It binds the countries, empties the building and room lists,
    /// loads the people list for autocompletion, fixes culture and date-picker format from the
    /// session language, and colours the legend labels from configuration.
    /// </summary>
    private void InicializarCampos()
    {
        try
        {
            // Countries come from the PAISES_SESION array, filtered by SALA.ListarPaisesConSalas
            // to those that have rooms. Without that array the list holds only the placeholder.
            var misPaises = (WsPais[])GetSessionObject("PAISES_SESION");
            IEnumerable<WsPais> lstPaises = null;
            if (misPaises != null)
            {
                lstPaises = SALA.ListarPaisesConSalas((WsPais[])GetSessionObject("PAISES_SESION"));
            }
            if (lstPaises != null)
            {
                cboPais.Items.Clear();
                cboPais.DataSource = lstPaises;
                cboPais.DataValueField = "ID_PAIS";
                cboPais.DataTextField = "DESC_PAIS";
                cboPais.DataBind();

                // The placeholder sits at index 0 with an empty value. The cascade methods and
                // event handlers treat an empty SelectedValue as nothing chosen.
                cboPais.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, String.Empty));
            }
            else
            {
                cboPais.Items.Clear();
                cboPais.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, String.Empty));
            }

            // On the first request the country is still the placeholder. So RellenaEdificios
            // leaves only the placeholder in the building list, and the room list is left with
            // only its placeholder too.
            RellenaEdificios(cboPais.SelectedValue);
            RellenaSalas(cboEdificio.SelectedValue);
            RellenaUsuarios();
            // Formato de las fechas segun el idioma
            if (Session["IDIOMA"] == null)
            {
                Session.Add("IDIOMA", ConfigurationManager.AppSettings["IdiomaPorDefecto"].ToString());
            }
            // Both thread cultures follow the session language for the rest of this request.
            // ShortDatePattern, ToShortDateString and DateTime.Parse in the Busca methods
            // therefore format and read dates in that language.
            CultureInfo myDTFI = new CultureInfo(Session["IDIOMA"].ToString());
            CultureInfo M_ciCulture = Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(Session["IDIOMA"].ToString());
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Session["IDIOMA"].ToString());

            formatoFecha = Thread.CurrentThread.CurrentUICulture.DateTimeFormat.ShortDatePattern.ToString();

            // Month-first short patterns map to "mm/dd/yyyy" and every other pattern to
            // "dd/mm/yyyy". For example, "M/d/yyyy" gives "mm/dd/yyyy", while "dd/MM/yyyy" or
            // "yyyy-MM-dd" fall to the default.
            switch (formatoFecha)
            {
                case "M/d/yyyy":
                    formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "M/d/yy":
                    formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "MM/dd/yy":
                    formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "MM/d/yy":
                    formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "M/dd/yy":
                    formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                default:
                    formatoFechaDTPicker = "dd/mm/yyyy";
                    break;
            }

            // Each legend colour comes from three integer settings; int.Parse throws on a missing
            // or non-numeric value, and Color.FromArgb throws outside 0 to 255.
            // rptHoras_ItemDataBound later reads these labels' BackColor as the free, occupied and
            // current-selection cell colours, so the grid cells use the legend's colours.
            int red = int.Parse(ConfigurationManager.AppSettings["SalaOcupadaRed"].ToString());
            int green = int.Parse(ConfigurationManager.AppSettings["SalaOcupadaGreen"].ToString());
            int blue = int.Parse(ConfigurationManager.AppSettings["SalaOcupadaBlue"].ToString());
            lblOcupado.BackColor = System.Drawing.Color.FromArgb(red, green, blue);

            red = int.Parse(ConfigurationManager.AppSettings["SalaLibreRed"].ToString());
            green = int.Parse(ConfigurationManager.AppSettings["SalaLibreGreen"].ToString());
            blue = int.Parse(ConfigurationManager.AppSettings["SalaLibreBlue"].ToString());
            lblLibre.BackColor = System.Drawing.Color.FromArgb(red, green, blue);

            red = int.Parse(ConfigurationManager.AppSettings["SalaSeleccionadaRed"].ToString());
            green = int.Parse(ConfigurationManager.AppSettings["SalaSeleccionadaGreen"].ToString());
            blue = int.Parse(ConfigurationManager.AppSettings["SalaSeleccionadaBlue"].ToString());
            lblSeleccionada.BackColor = System.Drawing.Color.FromArgb(red, green, blue);

            red = int.Parse(ConfigurationManager.AppSettings["SalaSeleccionActualRed"].ToString());
            green = int.Parse(ConfigurationManager.AppSettings["SalaSeleccionActualGreen"].ToString());
            blue = int.Parse(ConfigurationManager.AppSettings["SalaSeleccionActualBlue"].ToString());
            lblSeleccionActual.BackColor = System.Drawing.Color.FromArgb(red, green, blue);

            // Calls the client function vaciarVariableComienzo on every mouse-up over the form. It
            // pairs with the Principio and Final handlers that rptHoras_ItemDataBound puts on each
            // slot cell.
            Form.Attributes.Add("onmouseup", "vaciarVariableComienzo();");
        }
        catch (Exception ex)
        {
            // Rethrown as a plain Exception carrying only the message, so callers cannot catch the
            // original type and the original stack is not kept. Many methods below wrap their
            // bodies the same way.
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Returns the picker pattern for the session language, computing it the same way
    /// InicializarCampos does. It also resets both thread cultures, which makes it usable on
    /// postbacks, where InicializarCampos does not run. Session IDIOMA must be set, or the ToString
    /// calls throw.
    /// </summary>
    private string devuelveFormatoFecha()
    {
        try
        {
            // Calling this method changes the current request's cultures as a side effect, so any
            // DateTime.Parse later in the same request uses the session language.
            CultureInfo myDTFI = new CultureInfo(Session["IDIOMA"].ToString());
            CultureInfo M_ciCulture = Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(Session["IDIOMA"].ToString());
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Session["IDIOMA"].ToString());

            formatoFecha = Thread.CurrentThread.CurrentUICulture.DateTimeFormat.ShortDatePattern.ToString();

            switch (formatoFecha)
            {
                case "M/d/yyyy":
                    formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "M/d/yy":
                    formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "MM/dd/yy":
                    formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "MM/d/yy":
                    formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "M/dd/yy":
                    formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                default:
                    formatoFechaDTPicker = "dd/mm/yyyy";
                    break;
            }

            return formatoFechaDTPicker;
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Establece el título de la página y el del bloque, y el funcionamiento de algunos controles
    /// </summary>
    private void EstablecerApariencia()
    {
        // Page and toolbar titles come from the GestionReservas global resource. The code box is
        // read-only in every state.
        Page.Title = rmGlobal("GestionReservas");
        ToolbarEdicion.Titulo = rmGlobal("GestionReservas");
        txtCodigo.Enabled = false;
        
        // A non-empty code means an existing reservation. When a single repetition is being
        // edited, the fields shared with the whole series are locked: no periodicity, no end date,
        // and no changing requester or solicitor.
        if (txtCodigo.Text != string.Empty)
        {
            if (GetSessionObject("RESERVA_REPETICION") != null)
            {
                divPeriodicidad.Visible = false;
                txtFechaFin.Visible = false;
                lblFechaFin.Visible = false;

                txtPeticionario.Enabled = false;
                txtSolicitante.Enabled = false;
                btnSolicitante.Visible = false;
                btnSolicitanteVaciar.Visible = false;

                RESERVA_REPETICION objDatos = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
                // The attendee section stays as it is only when the parent reservation has a
                // convocation with an attendee collection. A missing parent, convocation or
                // collection hides both the section and the grid.
                if (objDatos.RESERVA != null)
                {
                    if (objDatos.RESERVA.RESERVA_CONVOCATORIA != null)
                    {
                        if (objDatos.RESERVA.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE == null)
                        {
                            divConvocatoria.Visible = false;
                            grdAsistentes.Visible = false;
                        }
                    }
                    else
                    {
                        divConvocatoria.Visible = false;
                        grdAsistentes.Visible = false;
                    }
                }
                else
                {
                    divConvocatoria.Visible = false;
                    grdAsistentes.Visible = false;
                }

                // A repetition whose ESTADO is 'c' or 'C' can be neither saved nor deleted from
                // this page.
                if (objDatos.ESTADO.ToString().ToLower() == "c")
                {
                    this.ToolbarEdicion.Guardar = false;
                    this.ToolbarEdicion.Eliminar = false;
                }

                // For a single repetition, a date change only reloads room availability. For a
                // whole reservation it recalculates periodicity and then availability.
                dpFechaInicio.TextBoxResultado.Attributes.Add("onchange", "CalcularSalas('dpFechaInicio');");
            }
            else
            {
                dpFechaInicio.TextBoxResultado.Attributes.Add("onchange", "CalcularPeriodicidad_Salas();");
            }
        }
        else
        {
            // A new reservation, with an empty code, is never treated as a repetition edit, so the
            // repetition id is cleared on each request.
            dpFechaInicio.TextBoxResultado.Attributes.Add("onchange", "CalcularPeriodicidad_Salas();");
            txtIdRepeticion.Text = string.Empty;
        }


        // The hour boxes reformat their text on change and blur using the control's FormatoHora.
        // They then raise CalcularSalas with the box name, which ExecuteEvent uses to move focus
        // to the next field.
        txtHoraInicio.TextBoxResultado.Attributes.Add("onchange", "HoraFormat(event,'" + txtHoraInicio.FormatoHora.ToString() + "');CalcularSalas('txtHoraInicio');");
        txtHoraInicio.TextBoxResultado.Attributes.Add("onblur", "HoraFormat(event);");
        txtHoraFin.TextBoxResultado.Attributes.Add("onblur", "HoraFormat(event);");
        txtHoraFin.TextBoxResultado.Attributes.Add("onchange", "HoraFormat(event,'" + txtHoraFin.FormatoHora.ToString() + "');CalcularSalas('txtHoraFin');");
        // Ticking either filter raises CalcularPeriodicidadSalas_VideoAudio. That rebuilds
        // availability with the filter on and without reselecting the previous room.
        chkAudiovisual.Attributes.Add("onclick", "CalcularPeriodicidadSalas_VideoAudio();");
        chkVideoconferencia.Attributes.Add("onclick", "CalcularPeriodicidadSalas_VideoAudio();");

        // The toolbar's save control is relabelled Reservar with a door icon, and its separate
        // Reservar control is hidden, leaving one booking action.
        ToolbarEdicion.LinkGuardar.Text = Resources.Resource.Reservar;
        ToolbarEdicion.BotonGuardar.ImageUrl = "~/App_Themes/img/ico-16x16/door_in.png";
        ToolbarEdicion.LinkReservar.Visible = false;
        ToolbarEdicion.BotonReservar.Visible = false;
    }

    /// <summary>
    /// Establece el/los evento/s que ha sido disparado/s desde javascript y que provocan un event en servidor.
    /// </summary>
    /// <param name="eventTarget">Id control/ evento que provoca el postback.</param>
    /// <param name="eventArg">Id control/ evento que provoca el postback.</param>
    public void ExecuteEvent(string eventTarget, string eventArg)
    {
        // Dispatches events raised from client script through the __EVENTTARGET_FNC and
        // __EVENTARGUMENT_FNC request fields. It runs on every request before the first-load code.
        // A null target, as on a plain first request, passes this test but matches no case, so
        // nothing happens.
        if (eventTarget != string.Empty)
        {
            switch (eventTarget)
            {
                // Copies the session RESERVA back into the controls. ID_SALA above int.MinValue
                // counts as a chosen room. The country, building and room lists are rebuilt in
                // that order because each is bound from the one before.
                case "ActualizarDatos":
                    RESERVA objDatos = (RESERVA)GetSessionObject("RESERVA");
                    if (objDatos.ID_SALA > int.MinValue)
                    {
                        cboPais.SelectedValue = objDatos.SALA.EDIFICIO.ID_PAIS.ToString();
                        RellenaEdificios(cboPais.SelectedValue);
                        cboEdificio.SelectedValue = (objDatos.SALA.ID_EDIFICIO.ToString());
                        RellenaSalas(cboEdificio.SelectedValue);
                        cboSala.SelectedValue = objDatos.ID_SALA.ToString();
                        Session.Remove("FicheroSubido");
                        // The room image is shown when the room is loaded; otherwise the
                        // configured placeholder URL is used.
                        if (objDatos.SALA != null)
                            MostrarImagenSala(objDatos.SALA.IMAGEN);
                        else
                            foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
                        lblZonaHoraria.Text = objDatos.SALA.EDIFICIO.TIME_ZONE.DESC_TIME_ZONE;
                    }

                    // TimeSpan.MinValue is the "no time" value that ActualizaObjDatos stores. A
                    // missing start clears its box, while a missing end leaves the end box
                    // unchanged.
                    if (objDatos.HORA_INI > TimeSpan.MinValue)
                    {
                        txtHoraInicio.Hora = new TimeSpan?(objDatos.HORA_INI);
                    }
                    else
                    {
                        txtHoraInicio.Hora = null;
                    }

                    if (objDatos.HORA_FIN > TimeSpan.MinValue)
                    {
                        txtHoraFin.Hora = new TimeSpan?(objDatos.HORA_FIN);
                    }

                    // With a start date, CalcularPeriodicidad derives the end date again and, for
                    // a series, rebuilds its repetitions.
                    if (objDatos.FECHA_INI > DateTime.MinValue)
                    {
                        dpFechaInicio.Fecha = new DateTime?(objDatos.FECHA_INI);
                        CalcularPeriodicidad();
                    }
                    break;
                // Copies the dates and hours of the session RESERVA into the controls and rewrites
                // the periodicity summary. Only values above MinValue are applied.
                case "ActualizarDatosPeriodicidad":
                    RESERVA objDatos2 = (RESERVA)GetSessionObject("RESERVA");

                    if (objDatos2 != null)
                    {
                        if (objDatos2.FECHA_INI > DateTime.MinValue)
                        {
                            dpFechaInicio.TextBoxResultado.Text = objDatos2.FECHA_INI.ToShortDateString();
                            // The date is rebuilt from year, month and day so the picker value
                            // carries no time of day. The ToString("00") and int.Parse round trip
                            // leaves the month and day numbers unchanged.
                            dpFechaInicio.Fecha = new DateTime?(new DateTime(objDatos2.FECHA_INI.Year, int.Parse(objDatos2.FECHA_INI.Month.ToString("00")), int.Parse(objDatos2.FECHA_INI.Day.ToString("00"))));
                        }

                        if (objDatos2.FECHA_FIN > DateTime.MinValue)
                        {
                            // Month-first cultures get the end date built by hand as MM/dd/yyyy;
                            // for example month 7 and day 3 give "07/03/" followed by the year.
                            // Other cultures use the culture's short date.
                            if (devuelveFormatoFecha() == "mm/dd/yyyy")
                            {
                                txtFechaFin.Text = objDatos2.FECHA_FIN.Month.ToString("00") + "/" + objDatos2.FECHA_FIN.Day.ToString("00") + "/" + objDatos2.FECHA_FIN.Year.ToString();
                            }
                            else
                            {
                                txtFechaFin.Text = objDatos2.FECHA_FIN.ToShortDateString();
                            }
                        }

                        if (objDatos2.HORA_INI > TimeSpan.MinValue)
                        {
                            txtHoraInicio.Hora = new TimeSpan?(objDatos2.HORA_INI);
                        }

                        if (objDatos2.HORA_FIN > TimeSpan.MinValue)
                        {
                            txtHoraFin.Hora = new TimeSpan?(objDatos2.HORA_FIN);
                        }

                        IndicarDatosPeriodicidad(objDatos2);
                    }
                    break;

                // Sets the solicitor from an argument of the form "name,email", splitting on the
                // comma and trimming both parts.
                case "ActualizarSolicitante":
                    string vNombre = string.Empty;
                    string vEmail = string.Empty;
                    // Splits on commas. An argument with no comma sets only the name and clears
                    // the email. Three or more parts also leave the email empty, because only a
                    // length of exactly 2 is read.
                    string[] vDatos = eventArg.ToString().Split(',');
                    vNombre = vDatos[0].Trim();
                    if (vDatos.Length == 2)
                        vEmail = vDatos[1].Trim();

                    hdnNombreSolicitante.Value = vNombre;
                    txtSolicitante.Text = vEmail;

                    break;

                // Applies a room, hour range and date picked on the client into the hidden inputs.
                // First the move is checked against the office-account rule. A reservation with a
                // DTO in session may not move to a room without CUENTA_OFFICE. A reservation whose
                // id is neither 0 nor -1 may not move to a room that has one. A new reservation
                // (id 0) passes both checks.
                case "ActualizarSalaHorario":
                    object objReservaOutlook = GetSessionObject("RESERVADTO");
                    // Expects hiddenIdSala to hold a numeric room id, because int.Parse throws
                    // otherwise.
                    var objSalaAux = new SALA(int.Parse(hiddenIdSala.Value));

                    if (string.IsNullOrEmpty(objSalaAux.CUENTA_OFFICE))
                    {
                        if (objReservaOutlook != null)
                        {
                            MostrarMensajeError("Está intentando traspasar una reserva de tipo 'Outlook/Teams' a una sala que no es de Outlook/Teams.");
                            return;
                        }
                    }
                    else
                    {
                        RESERVA objReserva = (RESERVA)GetSessionObject("RESERVA");
                        if (objReserva.ID_RESERVA != 0 && objReserva.ID_RESERVA != -1)
                        {
                            if (objSalaAux.CUENTA_OFFICE != null)
                            {
                                MostrarMensajeError("Está intentando traspasar una reserva de una sala que no es de tipo 'Outlook/Teams' a una sala de Outlook/Teams.");
                                return;
                            }
                        }
                    }

                    // Hours are applied only when both hidden values are present. TimeSpan.Parse
                    // expects text such as "09:30".
                    string horaInicio = hiddenHoraInicio.Value;
                    string horaFin = hiddenHoraFin.Value;
                    if (horaInicio != string.Empty && horaFin != string.Empty)
                    {
                        txtHoraInicio.Hora = TimeSpan.Parse(horaInicio);
                        txtHoraFin.Hora = TimeSpan.Parse(horaFin);
                    }
                    if (hiddenIdSala.Value != string.Empty)
                    {
                        // The cascade is rebuilt for the chosen room. CargarSalas is then called
                        // with its id, so availability reloads with that room selected before
                        // cboSala is set to it.
                        var salaselect = new SALA(int.Parse(hiddenIdSala.Value));
                        cboPais.SelectedValue = salaselect.EDIFICIO.ID_PAIS.ToString();
                        RellenaEdificios(cboPais.SelectedValue);
                        cboEdificio.SelectedValue = salaselect.ID_EDIFICIO.ToString();
                        lblZonaHoraria.Text = salaselect.EDIFICIO.TIME_ZONE.DESC_TIME_ZONE;

                        CargarSalas(int.Parse(hiddenIdSala.Value), false);
                        cboSala.SelectedValue = hiddenIdSala.Value;

                        Session.Remove("FicheroSubido");
                        if (salaselect != null)
                            MostrarImagenSala(salaselect.IMAGEN);
                        else
                            foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
                    }

                    // The date is read from the hidden input with DateTime.Parse under the current
                    // thread culture. Periodicity is then recalculated for the single repetition
                    // or for the whole reservation, depending on which is in session.
                    if (hiddenFecha.Value != string.Empty)
                    {
                        dpFechaInicio.TextBoxResultado.Text = hiddenFecha.Value;
                        dpFechaInicio.Fecha = DateTime.Parse(hiddenFecha.Value);
                        if (GetSessionObject("RESERVA_REPETICION") != null)
                            CalcularPeriodicidadRepeticion();
                        else
                            CalcularPeriodicidad();
                    }
                    break;
                // Reloads availability while keeping the chosen room, but only when a start date
                // exists.
                case "CalcularSalas":
                    if (dpFechaInicio.Fecha != null)
                    {
                        int idSalaSeleccionada = int.MinValue;
                        if (cboSala.SelectedValue != string.Empty)
                            idSalaSeleccionada = int.Parse(cboSala.SelectedValue);

                        CargarSalas(idSalaSeleccionada, false);
                        // Focus moves to the field after the one that raised the event: date goes
                        // to start hour, start hour to end hour, and end hour to observations.
                        switch (eventArg)
                        {
                            case "dpFechaInicio":
                                txtHoraInicio.TextBoxResultado.Focus();
                                break;
                            case "txtHoraInicio":
                                txtHoraFin.TextBoxResultado.Focus();
                                break;
                            case "txtHoraFin":
                                txtObservaciones.textBoxResultado.Focus();
                                break;
                        }
                    }
                    break;
                // Recalculates the end date and repetitions from the start date. Without a date,
                // the end date is cleared.
                case "CalcularPeriodicidad":
                    if (dpFechaInicio.Fecha != null)
                    {
                        CalcularPeriodicidad();
                    }
                    else
                        txtFechaFin.Text = string.Empty;
                    break;
                // Recalculates periodicity and then availability, keeping the chosen room.
                case "CalcularPeriodicidadSalas":
                    if (dpFechaInicio.Fecha != null)
                    {
                        CalcularPeriodicidad();
                        int idSalaSeleccionada = int.MinValue;
                        if (cboSala.SelectedValue != string.Empty)
                            idSalaSeleccionada = int.Parse(cboSala.SelectedValue);
                        CargarSalas(idSalaSeleccionada, false);

                        txtHoraInicio.TextBoxResultado.Focus();
                    }
                    else
                    {
                        txtFechaFin.Text = string.Empty;

                        // Without a date, the slot grids are emptied and the room list is rebound
                        // from the building alone, with no availability data.
                        VaciarSalas();

                        RellenaSalas(this.cboEdificio.SelectedValue);
                    }
                    break;
                // Same steps as CalcularPeriodicidadSalas, but with filtroVideoconfAudio true.
                // CargarSalas then does not reselect the previous room, which may be missing from
                // the filtered list, and shows "-" as capacity.
                case "CalcularPeriodicidadSalas_VideoAudio":
                    if (dpFechaInicio.Fecha != null)
                    {
                        CalcularPeriodicidad();
                        int idSalaSeleccionada = int.MinValue;
                        if (cboSala.SelectedValue != string.Empty)
                            idSalaSeleccionada = int.Parse(cboSala.SelectedValue);
                        CargarSalas(idSalaSeleccionada, true);

                        txtHoraInicio.TextBoxResultado.Focus();
                    }
                    else
                    {
                        txtFechaFin.Text = string.Empty;

                        VaciarSalas();

                        RellenaSalas(this.cboEdificio.SelectedValue);
                    }
                    break;
                // This event is raised after the user accepts the weekend confirmation that
                // GrabaDatos registers. It calls Guardar, which saves without repeating the
                // weekend check.
                case "GuardarSalir":
                    Guardar();
                    break;
                // Counterpart for a single repetition, reached from the confirmation that
                // GrabaDatosRepeticion registers.
                case "GuardarSalirRepeticion":
                    GuardarRepeticion();
                    break;
            }
        }
    }

    #region Ddl Paises - Edificios - Salas

    /// <summary>
    /// A new country rebinds its buildings, which also clears the rooms and time zone. With the
    /// building back on its placeholder, CargarSalas binds the slot grids to nothing.
    /// </summary>
    protected void cboPais_SelectedIndexChanged(object sender, EventArgs e)
    {
        RellenaEdificios(cboPais.SelectedValue);
        CargarSalas(int.MinValue, false);
    }

    /// <summary>
    /// Rebinds the buildings of country idPais behind a placeholder, or shows only the placeholder
    /// when idPais is empty. It then clears the time zone and rebinds the rooms of whichever
    /// building is now selected, which is the placeholder, so no rooms.
    /// </summary>
    private void RellenaEdificios(string idPais)
    {
        try
        {
            cboEdificio.Items.Clear();
            if (idPais != string.Empty)
            {
                cboEdificio.Items.Clear();
                // int.Parse throws on a non-numeric idPais. The first argument and the final null
                // are passed unchanged in every call on this page.
                cboEdificio.DataSource = EDIFICIO.ListarEdificios("", false, int.Parse(idPais), null);
                cboEdificio.DataValueField = "ID_EDIFICIO";
                cboEdificio.DataTextField = "DESC_EDIFICIO";
                cboEdificio.DataBind();
                cboEdificio.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, String.Empty));
            }
            else
            {
                cboEdificio.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, String.Empty));
            }

            lblZonaHoraria.Text = string.Empty;
            RellenaSalas(cboEdificio.SelectedValue);

            cboEdificio.Focus();
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Rebinds the rooms of building idEdificio, using ID_SALA as value and DESC_SALA as text,
    /// behind a placeholder. It also resets the room photo to the placeholder image.
    /// </summary>
    private void RellenaSalas(string idEdificio)
    {
        try
        {
            this.foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
            cboSala.Items.Clear();

            if (idEdificio != string.Empty)
            {
                // An unticked filter passes null rather than false. So "not ticked" means any
                // room, not rooms without that equipment.
                bool? esVideoconferencia = null;
                bool? esAudiovisual = null;
                if (chkAudiovisual.Checked) esAudiovisual = chkAudiovisual.Checked;
                if (chkVideoconferencia.Checked) esVideoconferencia = chkVideoconferencia.Checked;
                cboSala.Items.Clear();
                cboSala.DataSource = SALA.ListarSalasEdificio(int.Parse(idEdificio), esVideoconferencia, esAudiovisual);
                cboSala.DataValueField = "ID_SALA";
                cboSala.DataTextField = "DESC_SALA";
                cboSala.DataBind();
                cboSala.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, String.Empty));
            }
            else
            {
                cboSala.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, String.Empty));
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Shows the chosen building's time zone and rebinds its rooms. CargarSalas then replaces that
    /// list with the availability list, keyed by Codigo, when a start date is set.
    /// </summary>
    protected void cboEdificio_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // The placeholder (empty value) clears the time zone and leaves the room list as it
            // was.
            string idEdificio = cboEdificio.SelectedValue;
            if (idEdificio != string.Empty)
            {
                EDIFICIO obj = new EDIFICIO(int.Parse(cboEdificio.SelectedValue));
                if (obj != null)
                {
                    lblZonaHoraria.Text = obj.TIME_ZONE.DESC_TIME_ZONE;
                }

                RellenaSalas(idEdificio);
            }
            else
            {
                lblZonaHoraria.Text = string.Empty;
            }

            CargarSalas(int.MinValue, false);
            cboSala.Focus();
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    #endregion Ddl Paises - Edificios - Salas

    /// <summary>
    /// Busca los datos que se cargarán en la página, los pide a la base de datos
    /// </summary>
    private void BuscaDatos(ReservasDTO dto)
    {
        // Fills the controls from the session RESERVA in one of three ways. A new reservation (id
        // 0) gets defaults and the user's preferences. A Graph-loaded one (dto given) is filled
        // from the DTO. A stored one is filled from its own fields. Resources, convocation and
        // attendees are then bound in all three cases.
        RESERVA objDatos = (RESERVA)GetSessionObject("RESERVA");
        if (objDatos != null)
        {
            USUARIO objUsuario = (USUARIO)GetSessionObject("USUARIO_SESION");

            // Preferences are loaded by the user's email, and a record whose EMAIL_USUARIO is
            // empty counts as none. A null stored under PREFERENCIA later makes Guardar and
            // Guardar365 create a preference record when saving.
            PREFERENCIAS objPreferencias = new PREFERENCIAS(objUsuario.EMAIL);

            if (objPreferencias != null && string.IsNullOrEmpty(objPreferencias.EMAIL_USUARIO))
            {
                objPreferencias = null;
            }

            SetSessionObject("PREFERENCIA", objPreferencias);

            if (objDatos.ID_RESERVA == 0)
            {
                txtCodigo.Text = "";
                txtPeticionario.Text = objUsuario.EMAIL;
                txtSolicitante.Text = objUsuario.EMAIL;
                // The solicitor name is the session user's NOMBRE, APELLIDO1 and APELLIDO2 joined
                // by single spaces. It is written both to the hidden field and to the reservation;
                // a null part leaves an extra space.
                hdnNombreSolicitante.Value = objDatos.NOMBRE_SOLICITANTE = string.Format("{0} {1} {2}",
                    ((USUARIO)HttpContext.Current.Session["USUARIO_SESION"]).NOMBRE,
                    ((USUARIO)HttpContext.Current.Session["USUARIO_SESION"]).APELLIDO1,
                    ((USUARIO)HttpContext.Current.Session["USUARIO_SESION"]).APELLIDO2);

                // A new reservation starts today, with the end date on the same day.
                dpFechaInicio.Fecha = new DateTime?(DateTime.Now);
                txtFechaFin.Text = DateTime.Now.ToShortDateString();

                if (objPreferencias != null)
                {
                    // With a preferred building, the country and building lists are set from it
                    // and its time zone is shown. The preferred room is selected only if it
                    // appears in the freshly bound room list; otherwise the placeholder image is
                    // shown.
                    if (objPreferencias.EDIFICIO != null)
                    {
                        EDIFICIO temporal = new EDIFICIO(objPreferencias.ID_EDIFICIO);

                        cboPais.SelectedValue = temporal.ID_PAIS.ToString();

                        RellenaEdificios(temporal.ID_PAIS.ToString());

                        cboEdificio.SelectedValue = (objPreferencias.ID_EDIFICIO.ToString());

                        lblZonaHoraria.Text = temporal.TIME_ZONE.DESC_TIME_ZONE;

                        RellenaSalas(cboEdificio.SelectedValue);

                        Session.Remove("FicheroSubido");
                        if (objPreferencias.SALA != null)
                        {
                            if (cboSala.ContainsValue(objPreferencias.ID_SALA.ToString()))
                            {
                                cboSala.SelectedValue = objPreferencias.ID_SALA.ToString();

                                MostrarImagenSala(objPreferencias.SALA.IMAGEN);
                            }
                            else
                            {
                                foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
                            }
                        }
                        else
                            foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
                    }

                    txtFechaFin.Text = (dpFechaInicio.Fecha.Value).ToShortDateString();
                }

                // The status selector is hidden for a new reservation.
                cboEstado.Visible = false;
                lblEstado.Visible = false;
            }
            else if (dto != null)
            {
                cargaDatosReservaDesdeDTO(dto);
                IndicarDatosPeriodicidad365(dto);
            }
            else
            {
                // A stored reservation fills every field from the entity. Its SALA, the room's
                // EDIFICIO and the building's TIME_ZONE are read directly, so all must be present.
                txtCodigo.Text = objDatos.ID_RESERVA.ToString();
                txtPeticionario.Text = objDatos.EMAIL_PETICIONARIO;
                txtSolicitante.Text = objDatos.EMAIL_SOLICITANTE;
                hdnNombreSolicitante.Value = "";

                cboPais.SelectedValue = objDatos.SALA.EDIFICIO.ID_PAIS.ToString();

                RellenaEdificios(cboPais.SelectedValue);

                cboEdificio.SelectedValue = (objDatos.SALA.ID_EDIFICIO.ToString());

                RellenaSalas(cboEdificio.SelectedValue);

                cboSala.SelectedValue = objDatos.ID_SALA.ToString();

                Session.Remove("FicheroSubido");
                if (objDatos.SALA != null)
                    MostrarImagenSala(objDatos.SALA.IMAGEN);
                else
                    foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
                lblZonaHoraria.Text = objDatos.SALA.EDIFICIO.TIME_ZONE.DESC_TIME_ZONE;

                dpFechaInicio.Fecha = new DateTime?(objDatos.FECHA_INI);

                // End-date text is built month-first by hand when the picker pattern is
                // "mm/dd/yyyy", so ActualizaObjDatos can parse it back under the same culture.
                if (devuelveFormatoFecha() == "mm/dd/yyyy")
                {
                    txtFechaFin.Text = objDatos.FECHA_FIN.Month.ToString("00") + "/" + objDatos.FECHA_FIN.Day.ToString("00") + "/" + objDatos.FECHA_FIN.Year.ToString();
                }
                else
                {
                    txtFechaFin.Text = objDatos.FECHA_FIN.ToShortDateString();
                }

                txtHoraInicio.Hora = new TimeSpan?(objDatos.HORA_INI);
                txtHoraFin.Hora = new TimeSpan?(objDatos.HORA_FIN);
                txtDescripcion.Text = objDatos.DESCRIPCION;
                txtObservaciones.Text = objDatos.OBSERVACIONES;

                // With more than one repetition the status selector is hidden. With exactly one,
                // it shows that repetition's ESTADO.
                if (objDatos.RESERVA_REPETICION.Count > 1)
                {
                    cboEstado.Visible = false;
                    lblEstado.Visible = false;
                }
                else if (objDatos.RESERVA_REPETICION != null)
                    cboEstado.SelectedValue = objDatos.RESERVA_REPETICION.FirstOrDefault().ESTADO.ToString();
                else
                {
                    cboEstado.Visible = false;
                    lblEstado.Visible = false;
                }
            }

            // Resource rows bind to RESERVA_TIPO_RECURSO. Each row's dropdown is then filled by
            // grdRecursosSala_RowDataBound, which needs a room selected.
            grdRecursosSala.DataSource = objDatos.RESERVA_TIPO_RECURSO;
            grdRecursosSala.DataBind();

            // An empty convocation is attached when none exists, so ID_CONVOCATORIA can be read.
            // The convocation section is shown only when that id is non-empty.
            if (objDatos.RESERVA_CONVOCATORIA == null)
                objDatos.RESERVA_CONVOCATORIA = new RESERVA_CONVOCATORIA();

            hiddenIdConvocatoria.Value = objDatos.RESERVA_CONVOCATORIA.ID_CONVOCATORIA;
            
            if (hiddenIdConvocatoria.Value != string.Empty)
            {
                divConvocatoria.Visible = true;
            }

            // A -1 reservation takes its attendees from the DTO; every other reservation takes
            // them from its convocation. On the first load dto is set whenever the id is -1.
            if (objDatos.ID_RESERVA != -1)
            {
                grdAsistentes.DataSource = objDatos.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE;
            }
            else
            {
                grdAsistentes.DataSource = dto.asistentes;
            }

            grdAsistentes.DataBind();

            // Only database reservations get their summary here. The DTO path already wrote it
            // through IndicarDatosPeriodicidad365.
            if (dto == null)
            {
                IndicarDatosPeriodicidad(objDatos);
            }
        }
    }

    /// <summary>
    /// Fills the controls from a Graph event. The room is looked up by its display name
    /// (dto.NombreSala) and then loaded again by the id that lookup set, so building, time zone and
    /// image come from the database room.
    /// </summary>
    private void cargaDatosReservaDesdeDTO(ReservasDTO dto)
    {
        SALA objSalaInformacion = new SALA();
        objSalaInformacion.Obtener(dto.NombreSala);

        objSalaInformacion.Obtener(objSalaInformacion.ID_SALA);

        // The DTO's id goes into txtCodigo. If int.TryParse rejects it, ActualizaObjDatos keeps
        // ID_RESERVA at -1 on later postbacks. The solicitor's email fills both email boxes.
        txtCodigo.Text = dto.IdReserva;
        txtPeticionario.Text = dto.Email_Solicitante;
        txtSolicitante.Text = dto.Email_Solicitante;
        hdnNombreSolicitante.Value = "";

        cboPais.SelectedValue = objSalaInformacion.EDIFICIO.ID_PAIS.ToString();

        RellenaEdificios(cboPais.SelectedValue);

        cboEdificio.SelectedValue = (objSalaInformacion.ID_EDIFICIO.ToString());

        RellenaSalas(cboEdificio.SelectedValue);

        cboSala.SelectedValue = objSalaInformacion.ID_SALA.ToString();

        Session.Remove("FicheroSubido");
        if (objSalaInformacion != null)
            MostrarImagenSala(objSalaInformacion.IMAGEN);
        else
            foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
        lblZonaHoraria.Text = objSalaInformacion.EDIFICIO.TIME_ZONE.DESC_TIME_ZONE;
        // Start and end dates arrive as strings and are read with DateTime.Parse under the culture
        // set for this request.
        var dateFecha = DateTime.Parse(dto.Fecha);
        dpFechaInicio.Fecha = new DateTime?(dateFecha);

        var fechaFin = DateTime.Parse(dto.FechaFin);
        if (devuelveFormatoFecha() == "mm/dd/yyyy")
        {
            txtFechaFin.Text = fechaFin.Month.ToString("00") + "/" + fechaFin.Day.ToString("00") + "/" + fechaFin.Year.ToString();
        }
        else
        {
            txtFechaFin.Text = fechaFin.ToShortDateString();
        }

        // HoraInicio and HoraFin are turned to text and parsed back into TimeSpan values for the
        // hour boxes.
        txtHoraInicio.Hora = new TimeSpan?(TimeSpan.Parse(dto.HoraInicio.ToString()));
        txtHoraFin.Hora = new TimeSpan?(TimeSpan.Parse(dto.HoraFin.ToString()));
        txtDescripcion.Text = dto.Descripcion;
        txtObservaciones.Text = dto.Observaciones;
    }

    /// <summary>
    /// Busca los datos que se cargarán en la página, los pide a la base de datos
    /// </summary>
    private void BuscaDatosRepeticion()
    {
        // Fills the controls for one repetition. Code, requester, solicitor, end date and texts
        // come from the parent RESERVA. Status, room, date, hours, resources and attendees come
        // from the RESERVA_REPETICION. Nothing is filled unless both objects are in session.
        RESERVA objDatos = (RESERVA)GetSessionObject("RESERVA");
        RESERVA_REPETICION objRepeticion = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");

        try
        {
            if (objRepeticion != null)
            {
                if (objDatos != null)
                {
                    txtCodigo.Text = objDatos.ID_RESERVA.ToString();
                    txtPeticionario.Text = objDatos.EMAIL_PETICIONARIO;
                    txtSolicitante.Text = objDatos.EMAIL_SOLICITANTE;

                    if (devuelveFormatoFecha() == "mm/dd/yyyy")
                    {
                        txtFechaFin.Text = objDatos.FECHA_FIN.Month.ToString("00") + "/" + objDatos.FECHA_FIN.Day.ToString("00") + "/" + objDatos.FECHA_FIN.Year.ToString();
                    }
                    else
                    {
                        txtFechaFin.Text = objDatos.FECHA_FIN.ToShortDateString();
                    }

                    cboEstado.SelectedValue = objRepeticion.ESTADO.ToString();

                    cboPais.SelectedValue = objRepeticion.SALA.EDIFICIO.ID_PAIS.ToString();
                    RellenaEdificios(cboPais.SelectedValue);
                    cboEdificio.SelectedValue = (objRepeticion.SALA.ID_EDIFICIO.ToString());

                    RellenaSalas(cboEdificio.SelectedValue);
                    cboSala.SelectedValue = objRepeticion.ID_SALA.ToString();

                    Session.Remove("FicheroSubido");
                    if (objRepeticion.SALA != null)
                        MostrarImagenSala(objRepeticion.SALA.IMAGEN);
                    else
                        foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
                    lblZonaHoraria.Text = objRepeticion.SALA.EDIFICIO.TIME_ZONE.DESC_TIME_ZONE;

                    dpFechaInicio.Fecha = new DateTime?(objRepeticion.FECHA);
                    txtHoraInicio.Hora = new TimeSpan?(objRepeticion.HORA_INI);
                    txtHoraFin.Hora = new TimeSpan?(objRepeticion.HORA_FIN);
                    txtDescripcion.Text = objDatos.DESCRIPCION;
                    // Description and observations belong to the whole series, so they are
                    // read-only here. ActualizaObjDatosRepeticion does not write them back.
                    txtDescripcion.Enabled = false;
                    txtObservaciones.Text = objDatos.OBSERVACIONES;
                    txtObservaciones.Enabled = false;

                    // The resource grid shows this repetition's own resources rather than the
                    // parent's.
                    grdRecursosSala.DataSource = objRepeticion.RESERVA_REPETICION_TIPO_RECURSO;
                    grdRecursosSala.DataBind();

                    if (objDatos.RESERVA_CONVOCATORIA == null)
                        objDatos.RESERVA_CONVOCATORIA = new RESERVA_CONVOCATORIA();

                    hiddenIdConvocatoria.Value = objDatos.RESERVA_CONVOCATORIA.ID_CONVOCATORIA;

                    if (hiddenIdConvocatoria.Value != string.Empty)
                    {
                        divConvocatoria.Visible = true;
                    }
                    // The attendee grid binds to this repetition's own attendee list. The grid
                    // handlers for repetitions read and write the same list.
                    grdAsistentes.DataSource = objRepeticion.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE;
                    grdAsistentes.DataBind();
                }
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    #region Grabar y eliminar datos de la base de datos

    /// <summary>
    /// Copies the control values into obj, keeps its repetitions, resources and attendees in step
    /// with them, and stores it back under RESERVA. Saving, deleting a stored reservation,
    /// regenerating a series and the popup buttons call it first.
    /// </summary>
    private void ActualizaObjDatos(RESERVA obj)
    {
        //Asignar los datos leidos en la página al objeto
        if (txtCodigo.Text == "")
        {
            // An empty code marks a new reservation, with id 0.
            obj.ID_RESERVA = 0;
        }
        else
        {
            // A numeric, non-zero code becomes the id. Text int.TryParse rejects, or "0", leaves
            // the current id unchanged, so a Graph-loaded reservation keeps -1.
            int Id = 0;
            int.TryParse(txtCodigo.Text, out Id);
            if (Id != 0)
            {
                obj.ID_RESERVA = System.Convert.ToInt32(txtCodigo.Text);
            }
        }

        // Missing dates and hours are stored as MinValue. Other handlers test "> MinValue" to tell
        // a set value from an unset one.
        if (dpFechaInicio.Fecha != null)
        {
            obj.FECHA_INI = dpFechaInicio.Fecha.Value;
        }
        else
        {
            obj.FECHA_INI = DateTime.MinValue;
        }

        if (txtFechaFin.Text != string.Empty)
        {
            // The end-date text is parsed with the current thread culture. Month-first text built
            // by hand elsewhere is written only when the culture is month-first, so it reads back
            // correctly.
            obj.FECHA_FIN = DateTime.Parse(txtFechaFin.Text);
        }
        else
        {
            obj.FECHA_FIN = DateTime.MinValue;
        }

        if (txtHoraInicio.Hora != null)
        {
            obj.HORA_INI = txtHoraInicio.Hora.Value;
        }
        else
        {
            obj.HORA_INI = TimeSpan.MinValue;
        }
        if (txtHoraFin.Hora != null)
        {
            obj.HORA_FIN = txtHoraFin.Hora.Value;
        }
        else
        {
            obj.HORA_FIN = TimeSpan.MinValue;
        }
        // The requester's name is set from the session user only when the reservation has none; an
        // existing name is kept.
        if (string.IsNullOrEmpty(obj.NOMBRE_PETICIONARIO))
        {
            obj.NOMBRE_PETICIONARIO = string.Format("{0} {1} {2}", ((USUARIO)HttpContext.Current.Session["USUARIO_SESION"]).NOMBRE, ((USUARIO)HttpContext.Current.Session["USUARIO_SESION"]).APELLIDO1, ((USUARIO)HttpContext.Current.Session["USUARIO_SESION"]).APELLIDO2);
        }
        obj.EMAIL_PETICIONARIO = txtPeticionario.Text;
        obj.EMAIL_SOLICITANTE = txtSolicitante.Text;
        // The solicitor name changes only when the hidden field has a value that differs from the
        // stored one, ignoring case and surrounding spaces. For example, " ABC " against "abc"
        // keeps the stored name.
        if (!string.IsNullOrEmpty(hdnNombreSolicitante.Value))
        {
            if (string.IsNullOrEmpty(obj.NOMBRE_SOLICITANTE) || obj.NOMBRE_SOLICITANTE.ToLower().Trim() != hdnNombreSolicitante.Value.ToLower().Trim())
            {
                obj.NOMBRE_SOLICITANTE = hdnNombreSolicitante.Value;
            }
        }

        obj.DESCRIPCION = txtDescripcion.Text;
        obj.OBSERVACIONES = txtObservaciones.Text;
        // With a room chosen, a new SALA is filled from the loaded room. Its ID_SALA comes from
        // the room list and its ID_EDIFICIO from the building list, and it is assigned as the
        // reservation's room.
        if (cboSala.SelectedValue != string.Empty)
        {

            var salaSelec = new SALA(int.Parse(cboSala.SelectedValue));

            var salaAux = new SALA();
            salaAux.ID_SALA = int.Parse(cboSala.SelectedValue);
            salaAux.ID_EDIFICIO = int.Parse(cboEdificio.SelectedValue);
            salaAux.DESC_SALA = salaSelec.DESC_SALA;
            salaAux.CAPACIDAD = salaSelec.CAPACIDAD;
            salaAux.EMAIL_RESPONSABLE = salaSelec.EMAIL_RESPONSABLE;
            salaAux.IMAGEN = salaSelec.IMAGEN;
            salaAux.OBSERVACIONES = salaSelec.OBSERVACIONES;
            salaAux.PREFERENCIAS = salaSelec.PREFERENCIAS;
            salaAux.REPETICION_DIAS = salaSelec.REPETICION_DIAS;
            salaAux.REPETICION_VECES = salaSelec.REPETICION_VECES;
            salaAux.EDIFICIO = salaSelec.EDIFICIO;
            salaAux.BAJA = salaSelec.BAJA;
            salaAux.RESERVA = salaSelec.RESERVA;
            salaAux.RESERVA_REPETICION = salaSelec.RESERVA_REPETICION;
            salaAux.RESERVABLE = salaSelec.RESERVABLE;
            salaAux.RESERVABLE_FIN_DE_SEMANA = salaSelec.RESERVABLE_FIN_DE_SEMANA;
            salaAux.SALA_TIPO_RECURSO = salaSelec.SALA_TIPO_RECURSO;
            salaAux.TIPO_SALA = salaSelec.TIPO_SALA;
            salaAux.UBICACION = salaSelec.UBICACION;
            salaAux.CUENTA_OFFICE = salaSelec.CUENTA_OFFICE;
            salaAux.PASS_CUENTA = salaSelec.PASS_CUENTA;
            salaAux.PASS_CUENTA2 = salaSelec.PASS_CUENTA2;
            salaAux.LOGIN_CUENTA = salaSelec.LOGIN_CUENTA;

            obj.SALA = salaAux;
        }
        else
        {

            // With no room chosen, the room is copied from SALA(int.MinValue), so the reservation
            // carries the int.MinValue room rather than none.
            var salaAux = new SALA(int.MinValue);

            var salaAux2 = new SALA();

            salaAux2.ID_SALA = salaAux.ID_SALA;
            salaAux2.ID_EDIFICIO = salaAux.ID_EDIFICIO;
            salaAux2.DESC_SALA = salaAux.DESC_SALA;
            salaAux2.CAPACIDAD = salaAux.CAPACIDAD;
            salaAux2.EMAIL_RESPONSABLE = salaAux.EMAIL_RESPONSABLE;
            salaAux2.IMAGEN = salaAux.IMAGEN;
            salaAux2.OBSERVACIONES = salaAux.OBSERVACIONES;
            salaAux2.PREFERENCIAS = salaAux.PREFERENCIAS;
            salaAux2.REPETICION_DIAS = salaAux.REPETICION_DIAS;
            salaAux2.REPETICION_VECES = salaAux.REPETICION_VECES;
            salaAux2.EDIFICIO = salaAux.EDIFICIO;
            salaAux2.BAJA = salaAux.BAJA;
            salaAux2.RESERVA = salaAux.RESERVA;
            salaAux2.RESERVA_REPETICION = salaAux.RESERVA_REPETICION;
            salaAux2.RESERVABLE = salaAux.RESERVABLE;
            salaAux2.RESERVABLE_FIN_DE_SEMANA = salaAux.RESERVABLE_FIN_DE_SEMANA;
            salaAux2.SALA_TIPO_RECURSO = salaAux.SALA_TIPO_RECURSO;
            salaAux2.TIPO_SALA = salaAux.TIPO_SALA;
            salaAux2.UBICACION = salaAux.UBICACION;
            salaAux2.CUENTA_OFFICE = salaAux.CUENTA_OFFICE;
            salaAux2.PASS_CUENTA = salaAux.PASS_CUENTA;
            salaAux2.PASS_CUENTA2 = salaAux.PASS_CUENTA2;
            salaAux2.LOGIN_CUENTA = salaAux.LOGIN_CUENTA;

            obj.SALA = salaAux2;
        }

        // If the reservation has no repetitions and no frequency, CrearReservaRepeticion gives it
        // one; otherwise ActualizarReservaRepeticion updates each existing repetition. For
        // example, a fresh RESERVA has no TIPO_FRECUENCIA, so the first call creates repetition 1
        // and sets frequency 'D', and later calls take the update path.
        if (obj.RESERVA_REPETICION == null)
            CrearReservaRepeticion(obj);
        else
        {
            if (obj.RESERVA_REPETICION.Count <= 0 && obj.TIPO_FRECUENCIA == null)
                CrearReservaRepeticion(obj);
            else
                ActualizarReservaRepeticion(obj);
        }
        // The resource grid is read back before resources are copied to the repetitions, so
        // choices made in the grid reach every repetition.
        ActualizarRecursosSala();

        // Resources are copied to the repetitions only when the reservation has at least one.
        if (obj.RESERVA_TIPO_RECURSO != null && obj.RESERVA_TIPO_RECURSO.Count > 0)
            AgregarTipoRecursoRepeticiones(obj);

        ActualizarAsistentesConvocatoria();
        ActualizarAsistentesConvocatoriaRepeticion();

        SetSessionObject("RESERVA", obj);
    }

    /// <summary>
    /// Pushes the reservation's hours and room into every repetition; a repetition with no date
    /// (MinValue) takes FECHA_INI. The room entity is fetched from a new data context on the conex
    /// connection string.
    /// </summary>
    private void ActualizarReservaRepeticion(RESERVA obj)
    {
        DataLinqDataContext dc = new DataLinqDataContext(ConfigurationManager.ConnectionStrings["conex"].ToString());

        try
        {
            foreach (var repeticion in obj.RESERVA_REPETICION)
            {
                if (repeticion.FECHA <= DateTime.MinValue)
                    repeticion.FECHA = obj.FECHA_INI;

                repeticion.HORA_INI = obj.HORA_INI;
                repeticion.HORA_FIN = obj.HORA_FIN;
                // Single throws when no room, or more than one, has the reservation's ID_SALA.
                repeticion.SALA = (from s in dc.SALA where s.ID_SALA == obj.ID_SALA select s).Single();
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Copies the controls into one repetition: code, date, hours and room. It then reads that
    /// repetition's resource and attendee grids back into it and stores it under
    /// RESERVA_REPETICION.
    /// </summary>
    private void ActualizaObjDatosRepeticion(RESERVA_REPETICION obj)
    {
        //Asignar los datos leidos en la página al objeto
        if (txtCodigo.Text == "")
        {
            obj.ID_RESERVA = 0;
        }
        else
        {
            // Convert.ToInt32 throws on a non-numeric code, so this path expects a stored
            // reservation with a numeric id.
            obj.ID_RESERVA = System.Convert.ToInt32(txtCodigo.Text);
        }

        if (dpFechaInicio.Fecha != null)
        {
            obj.FECHA = dpFechaInicio.Fecha.Value;
        }
        else
        {
            obj.FECHA = DateTime.MinValue;
        }

        if (txtHoraInicio.Hora != null)
        {
            obj.HORA_INI = txtHoraInicio.Hora.Value;
        }
        else
        {
            obj.HORA_INI = TimeSpan.MinValue;
        }
        if (txtHoraFin.Hora != null)
        {
            obj.HORA_FIN = txtHoraFin.Hora.Value;
        }
        else
        {
            obj.HORA_FIN = TimeSpan.MinValue;
        }

        if (cboSala.SelectedValue != string.Empty)
        {

            var salaSelec = new SALA(int.Parse(cboSala.SelectedValue));

            var salaAux = new SALA();
            salaAux.ID_SALA = int.Parse(cboSala.SelectedValue);
            salaAux.ID_EDIFICIO = int.Parse(cboEdificio.SelectedValue);
            salaAux.DESC_SALA = salaSelec.DESC_SALA;
            salaAux.CAPACIDAD = salaSelec.CAPACIDAD;
            salaAux.EMAIL_RESPONSABLE = salaSelec.EMAIL_RESPONSABLE;
            salaAux.IMAGEN = salaSelec.IMAGEN;
            salaAux.OBSERVACIONES = salaSelec.OBSERVACIONES;
            salaAux.PREFERENCIAS = salaSelec.PREFERENCIAS;
            salaAux.REPETICION_DIAS = salaSelec.REPETICION_DIAS;
            salaAux.REPETICION_VECES = salaSelec.REPETICION_VECES;
            salaAux.EDIFICIO = salaSelec.EDIFICIO;
            salaAux.BAJA = salaSelec.BAJA;
            salaAux.RESERVA = salaSelec.RESERVA;
            salaAux.RESERVA_REPETICION = salaSelec.RESERVA_REPETICION;
            salaAux.RESERVABLE = salaSelec.RESERVABLE;
            salaAux.RESERVABLE_FIN_DE_SEMANA = salaSelec.RESERVABLE_FIN_DE_SEMANA;
            salaAux.SALA_TIPO_RECURSO = salaSelec.SALA_TIPO_RECURSO;
            salaAux.TIPO_SALA = salaSelec.TIPO_SALA;
            salaAux.UBICACION = salaSelec.UBICACION;

            obj.SALA = salaAux;
        }

        // REPETICIONES is refreshed from the parent's repetition count, which needs obj.RESERVA
        // and its repetition list to be loaded.
        obj.RESERVA.REPETICIONES = obj.RESERVA.RESERVA_REPETICION.Count;
        
        // The resource grid is read into the session repetition first, then the attendee grid into
        // obj.
        ActualizarRecursosSala_Repeticion();

        ActualizarAsistentesConvocatoriaRepeticion(obj);

        SetSessionObject("RESERVA_REPETICION", obj);
    }

    /// <summary>
    /// Turns obj into a one-off reservation. It adds repetition number 1 in state 'P' on FECHA_INI
    /// with the reservation's hours and room, and resets the pattern to daily, interval 1 and one
    /// repetition, with every weekday and month field cleared. With REPETICIONES at 1,
    /// IndicarDatosPeriodicidad then shows no periodicity.
    /// </summary>
    private void CrearReservaRepeticion(RESERVA obj)
    {
        try
        {
            RESERVA_REPETICION objReservaRepeticion = new RESERVA_REPETICION();

            objReservaRepeticion.ESTADO = char.Parse("P");
            objReservaRepeticion.FECHA = obj.FECHA_INI;
            objReservaRepeticion.HORA_INI = obj.HORA_INI;
            objReservaRepeticion.HORA_FIN = obj.HORA_FIN;
            objReservaRepeticion.ID_RESERVA = obj.ID_RESERVA;
            objReservaRepeticion.ID_REPETICION = 1;
            objReservaRepeticion.ID_SALA = obj.ID_SALA;
            objReservaRepeticion.SALA = obj.SALA;

            obj.RESERVA_REPETICION.Add(objReservaRepeticion);

            obj.INTERVALO = 1;
            obj.REPETICIONES = 1;
            obj.ORDEN_MES = null;
            obj.DIA_MES = null;
            obj.DIAS_SEMANA_FR = null;
            obj.DIAS_SEMANA_MO = null;
            obj.DIAS_SEMANA_SA = null;
            obj.DIAS_SEMANA_SU = null;
            obj.DIAS_SEMANA_TH = null;
            obj.DIAS_SEMANA_TU = null;
            obj.DIAS_SEMANA_WE = null;
            obj.TIPO_FRECUENCIA = 'D';
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Rebuilds each repetition's resource list from the reservation's resources. Every repetition
    /// is cleared first, then gets one unmanaged row per resource. For example, 2 resources and 3
    /// repetitions give 6 rows, 2 per repetition, each with the repetition's ID_REPETICION.
    /// </summary>
    private void AgregarTipoRecursoRepeticiones(RESERVA obj)
    {
        try
        {
            foreach (RESERVA_REPETICION repeticion in obj.RESERVA_REPETICION)
            {
                repeticion.RESERVA_REPETICION_TIPO_RECURSO.Clear();
            }

            // The outer loop is over resources, so each repetition's rows keep the reservation's
            // resource order.
            foreach (RESERVA_TIPO_RECURSO recurso in obj.RESERVA_TIPO_RECURSO)
            {
                foreach (RESERVA_REPETICION repeticion in obj.RESERVA_REPETICION)
                {
                    RESERVA_REPETICION_TIPO_RECURSO tipoRecursoRep = new RESERVA_REPETICION_TIPO_RECURSO();
                    tipoRecursoRep.GESTIONADO = false;
                    tipoRecursoRep.ID_REPETICION = repeticion.ID_REPETICION;
                    tipoRecursoRep.ID_RESERVA = obj.ID_RESERVA;
                    tipoRecursoRep.ID_TIPO_RECURSO = recurso.ID_TIPO_RECURSO;
                    repeticion.RESERVA_REPETICION_TIPO_RECURSO.Add(tipoRecursoRep);
                }
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    #endregion Grabar y eliminar datos de la base de datos

    /// <summary>
    /// Loads the people shown for autocompletion and caches them under PERSONAS_SESION. The web
    /// service is queried only on a cache miss; otherwise the cached array is written to the page
    /// again.
    /// </summary>
    private void RellenaUsuarios()
    {
        try
        {
            USUARIO objUsuario = (USUARIO)GetSessionObject("USUARIO_SESION");
            // A null stored under PERSONAS_SESION counts as not loaded, so an empty lookup is
            // repeated on the next first load.
            if (objUsuario != null && GetSessionObject("PERSONAS_SESION") == null)
            {
                string idToken = GetSessionObject("ID_TOKEN_SESION").ToString();
                string id_empresa = "34";
                if (idToken != string.Empty)
                {
                    ServiceRalvavexMasterBD ws = new ServiceRalvavexMasterBD();
                    // Looks up people whose name and surnames match the session user's. The first
                    // match's posts (PERSONA_PUESTO) give the companies whose staff are then
                    // listed.
                    WsPersona[] lstPersonas = ws.Persona_Lista(idToken, "", objUsuario.NOMBRE, objUsuario.APELLIDO1, objUsuario.APELLIDO2, "", "", "", "");

                    if (lstPersonas != null)
                    {
                        var objPersona = lstPersonas.FirstOrDefault();
                        WsPersona[] personasEmpresa = null;

                        if (objPersona != null)
                        {
                            // Each post's company adds its people. Union merges the arrays and
                            // drops items that compare equal.
                            foreach (WsPersonaPuesto persona in objPersona.PERSONA_PUESTO)
                            {
                                id_empresa = persona.ID_EMPRESA.ToString();
                                WsPersona[] tmpPersonasEmpresa = ws.Persona_Lista(idToken, id_empresa, "", "", "", "", "", "", "");
                                if (personasEmpresa != null)
                                {
                                    personasEmpresa = personasEmpresa.Union(tmpPersonasEmpresa).ToArray();
                                }
                                else
                                {
                                    personasEmpresa = tmpPersonasEmpresa;
                                }
                            }
                        }

                        // Only a non-empty list is written to the client script and cached; an
                        // empty or missing one stores null.
                        if (personasEmpresa != null)
                        {
                            if (personasEmpresa.Count() > 0)
                            {
                                RellenaUsuariosScript(personasEmpresa);
                                Session.Add("PERSONAS_SESION", personasEmpresa);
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
                    else
                    {
                        Session.Add("PERSONAS_SESION", null);
                    }
                }
            }
            else
            {
                WsPersona[] lstPersonas = (WsPersona[])GetSessionObject("PERSONAS_SESION");
                if (lstPersonas != null)
                {
                    RellenaUsuariosScript(lstPersonas);
                }
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Writes a startup script that declares the client array arrayPersonas, with one entry per
    /// person who has an email. Each entry reads "[email]name surname1 surname2", with the email
    /// lower-cased and trimmed.
    /// </summary>
    private void RellenaUsuariosScript(WsPersona[] lstPersonas)
    {
        try
        {
            if (lstPersonas.Count() > 0)
            {
                StringBuilder strScriptList = new StringBuilder();
                StringWriter strScriptListWriter = new StringWriter(strScriptList);
                strScriptListWriter.WriteLine("<script>");
                var size = lstPersonas.Count() - 1;
                strScriptListWriter.WriteLine("var arrayPersonas = new Array(" + size.ToString() + "); ");

                int posValido = 0;
                string strValor = string.Empty;
                foreach (WsPersona unaPersona in lstPersonas)
                {
                    if (unaPersona.EMAIL != null && unaPersona.EMAIL != string.Empty)
                    {
                        // Entries without email are skipped and posValido keeps the indices
                        // contiguous. For example, people A with email, B without and C with email
                        // give entries 0 and 1.
                        strValor = "[" + unaPersona.EMAIL.ToLower().Trim() + "]" + unaPersona.NOMBRE + " " + unaPersona.APELLIDO1 + " " + unaPersona.APELLIDO2;
                        strScriptListWriter.WriteLine("arrayPersonas[" + posValido + "] = '" + HttpUtility.JavaScriptStringEncode(strValor.Trim()) + "' ; ");
                        posValido++;
                    }
                }

                strScriptListWriter.WriteLine("</script>");

                // JavaScriptStringEncode escapes quotes and line breaks, so a name cannot end the
                // single-quoted literal early. The block is added once per request under a key
                // derived from ClientID.
                if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptArrayPersonas"))
                {
                    ScriptManager.RegisterStartupScript(Page, Page.GetType(), ClientID + "ScriptArrayPersonas", strScriptList.ToString(), false);
                }
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Opens the user search popup BuscarUsuarioGesusu.aspx through the client AbrirEmergente
    /// function, passing 700 and then 1050. The call runs from a 1 ms timer rather than inline in
    /// the script block.
    /// </summary>
    protected void btnSolicitante_Click(object sender, EventArgs e)
    {
        StringBuilder lstMensajes = new StringBuilder();

        string alto = "1050";
        string ancho = "700";

        lstMensajes.Append("\n<script language='javascript'>\n");

        lstMensajes.Append("function setMensaje() {");
        lstMensajes.Append("  AbrirEmergente('BuscarUsuarioGesusu.aspx'," + ancho + "," + alto + ");");
        lstMensajes.Append("  return false;\n");
        lstMensajes.Append("}");
        lstMensajes.Append("window.setTimeout('setMensaje()', 1);\n");
        lstMensajes.Append("</script>\n");

        ScriptManager.RegisterStartupScript(Page, Page.GetType(), ClientID + "_AbrirUsuGesusu", lstMensajes.ToString(), false);
    }

    /// <summary>
    /// Resets the solicitor to the session user, putting the email in the box and the full name in
    /// the hidden field. With no session user, both stay empty.
    /// </summary>
    protected void btnSolicitanteVaciar_Click(object sender, EventArgs e)
    {
        try
        {
            txtSolicitante.Text = string.Empty;
            hdnNombreSolicitante.Value = string.Empty;
            USUARIO objUsuario = (USUARIO)GetSessionObject("USUARIO_SESION");
            if (objUsuario != null)
            {
                txtSolicitante.Text = objUsuario.EMAIL;
                hdnNombreSolicitante.Value = string.Format("{0} {1} {2}", objUsuario.NOMBRE, objUsuario.APELLIDO1, objUsuario.APELLIDO2);
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// For each data row, fills the resource-type dropdown with the types available for the
    /// selected room in the session language. It then selects the row's current type, taken from
    /// the hidden txtIdTipoRecurso box.
    /// </summary>
    protected void grdRecursosSala_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        string idioma = GetSessionObject("IDIOMA").ToString();
        int idiomaSelect = 0;
        var objIdioma = new IDIOMA(idioma);
        if (objIdioma != null)
        {
            idiomaSelect = objIdioma.ID_IDIOMA;
        }
        try
        {
            switch (e.Row.RowType)
            {

                case DataControlRowType.DataRow:
                    DropDownList ddlTipoRecurso = (DropDownList)e.Row.FindControl("cboTipoRecurso");
                    // int.Parse needs a room to be chosen. imgAdd_Click refuses to add rows while
                    // the room list is on its placeholder or on a non-positive id.
                    int idSala = int.Parse(cboSala.SelectedValue);
                    var lsttipo_recurso = TIPO_RECURSO.Listar_LeftJoin(idiomaSelect, idSala);
                    if (lsttipo_recurso != null)
                    {
                        ddlTipoRecurso.Items.Clear();
                        ddlTipoRecurso.DataSource = lsttipo_recurso;
                        ddlTipoRecurso.DataValueField = "Codigo";
                        ddlTipoRecurso.DataTextField = "Descripcion";
                        ddlTipoRecurso.DataBind();

                        ddlTipoRecurso.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, String.Empty));
                    }
                    else
                    {
                        ddlTipoRecurso.Items.Clear();
                        ddlTipoRecurso.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, String.Empty));
                    }

                    // An empty stored type leaves the dropdown on its placeholder.
                    string idTipoRecurso = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtIdTipoRecurso")).Text;
                    if (idTipoRecurso != string.Empty)
                    {
                        ddlTipoRecurso.SelectedValue = idTipoRecurso;
                    }
                    break;
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Removes a resource row from the single repetition when one is being edited, or from the
    /// reservation otherwise.
    /// </summary>
    protected void grdRecursosSala_RowDeleting(object sender, GridViewDeleteEventArgs e)
    {
        try
        {
            // This is the row's position in the whole list (PageSize × PageIndex + RowIndex). For
            // example, page size 10, page 2 (zero-based) and row 3 give index 23.
            int indiceEliminar = grdRecursosSala.PageSize * (grdRecursosSala.PageIndex + 1) - grdRecursosSala.PageSize + e.RowIndex;

            if (GetSessionObject("RESERVA_REPETICION") != null)
                EliminarRecursoSala_Repeticion(indiceEliminar);
            else
                EliminarRecursoSala(indiceEliminar);
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Reads every row's dropdown into the list before removing one, so choices made in other rows
    /// are kept. It then removes the item at absolute index idx and rebinds the grid.
    /// </summary>
    private void EliminarRecursoSala(int idx)
    {
        try
        {
            ActualizarRecursosSala();
            RESERVA obj = new RESERVA();
            if (GetSessionObject("RESERVA") != null)
            {
                obj = (RESERVA)GetSessionObject("RESERVA");
            }

            // If RESERVA were missing, the item would be removed from a new, empty RESERVA.
            obj.RESERVA_TIPO_RECURSO.RemoveAt(idx);

            grdRecursosSala.EditIndex = -1;

            SetSessionObject("RESERVA", obj);
            grdRecursosSala.DataSource = obj.RESERVA_TIPO_RECURSO;
            grdRecursosSala.DataBind();
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    private void EliminarRecursoSala_Repeticion(int idx)
    {
        try
        {
            ActualizarRecursosSala_Repeticion();

            RESERVA_REPETICION obj = new RESERVA_REPETICION();
            if (GetSessionObject("RESERVA_REPETICION") != null)
            {
                obj = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
            }

            obj.RESERVA_REPETICION_TIPO_RECURSO.RemoveAt(idx);

            grdRecursosSala.EditIndex = -1;

            SetSessionObject("RESERVA_REPETICION", obj);
            grdRecursosSala.DataSource = obj.RESERVA_REPETICION_TIPO_RECURSO;
            grdRecursosSala.DataBind();
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// A resource row can be added only once a room with a positive id is chosen, because the row's
    /// type list depends on the room; otherwise a warning is shown.
    /// </summary>
    protected void imgAdd_Click(object sender, ImageClickEventArgs e)
    {
        try
        {
            if (cboSala.SelectedValue != string.Empty)
            {
                if (int.Parse(cboSala.SelectedValue) > 0)
                {
                    if (GetSessionObject("RESERVA_REPETICION") != null)
                        AñadirRecursoSala_Repeticion();
                    else
                        AñadirRecursoSala();
                }
                else
                {
                    MostrarAviso(Resources.Resource.SeleccionarSalaParaAñadirRecurso);
                }
            }
            else
            {
                MostrarAviso(Resources.Resource.SeleccionarSalaParaAñadirRecurso);
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Saves the current grid choices, then appends a blank row with ID_TIPO_RECURSO 0 tied to the
    /// reservation's id, and rebinds.
    /// </summary>
    private void AñadirRecursoSala()
    {
        try
        {
            ActualizarRecursosSala();
            if (GetSessionObject("RESERVA") != null)
            {
                RESERVA objDatos = (RESERVA)GetSessionObject("RESERVA");
                RESERVA_TIPO_RECURSO itemDatos = new RESERVA_TIPO_RECURSO();
                itemDatos.ID_RESERVA = objDatos.ID_RESERVA;
                itemDatos.ID_TIPO_RECURSO = 0;

                objDatos.RESERVA_TIPO_RECURSO.Add(itemDatos);

                grdRecursosSala.DataSource = objDatos.RESERVA_TIPO_RECURSO;
                grdRecursosSala.DataBind();
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Repetition counterpart. The blank row also carries the repetition's ID_REPETICION.
    /// </summary>
    private void AñadirRecursoSala_Repeticion()
    {
        try
        {
            ActualizarRecursosSala_Repeticion();
            if (GetSessionObject("RESERVA_REPETICION") != null)
            {
                RESERVA_REPETICION objDatos = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
                RESERVA_REPETICION_TIPO_RECURSO itemDatos = new RESERVA_REPETICION_TIPO_RECURSO();
                itemDatos.ID_RESERVA = objDatos.ID_RESERVA;
                itemDatos.ID_REPETICION = objDatos.ID_REPETICION;
                itemDatos.ID_TIPO_RECURSO = 0;

                objDatos.RESERVA_REPETICION_TIPO_RECURSO.Add(itemDatos);

                grdRecursosSala.DataSource = objDatos.RESERVA_REPETICION_TIPO_RECURSO;
                grdRecursosSala.DataBind();
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Reads the type chosen in each visible grid row into the matching item of
    /// RESERVA_TIPO_RECURSO; an empty choice becomes int.MinValue. Each row writes to its absolute
    /// index, so the list must have at least as many items as the grid shows.
    /// </summary>
    private void ActualizarRecursosSala()
    {
        try
        {
            if (GetSessionObject("RESERVA") != null)
            {
                RESERVA objDatos = (RESERVA)GetSessionObject("RESERVA");

                int indice = 0;
                foreach (GridViewRow fila in grdRecursosSala.Rows)
                {
                    indice = grdRecursosSala.PageSize * (grdRecursosSala.PageIndex + 1) - grdRecursosSala.PageSize + fila.RowIndex;

                    objDatos.RESERVA_TIPO_RECURSO[indice].ID_TIPO_RECURSO = (indice + 1);

                    // The dropdown's value always replaces the index-based value written just
                    // above.
                    string valor = ((DropDownList)fila.FindControl("cboTipoRecurso")).SelectedValue;
                    if (valor != string.Empty)
                    {
                        objDatos.RESERVA_TIPO_RECURSO[indice].ID_TIPO_RECURSO = int.Parse(valor);
                    }
                    else
                    {
                        objDatos.RESERVA_TIPO_RECURSO[indice].ID_TIPO_RECURSO = int.MinValue;
                    }
                }

                SetSessionObject("RESERVA", objDatos);
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Same reading as ActualizarRecursosSala, but into the session repetition's resource list.
    /// </summary>
    private void ActualizarRecursosSala_Repeticion()
    {
        try
        {
            if (GetSessionObject("RESERVA_REPETICION") != null)
            {
                RESERVA_REPETICION objDatos = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");

                int indice = 0;
                foreach (GridViewRow fila in grdRecursosSala.Rows)
                {
                    indice = grdRecursosSala.PageSize * (grdRecursosSala.PageIndex + 1) - grdRecursosSala.PageSize + fila.RowIndex;

                    objDatos.RESERVA_REPETICION_TIPO_RECURSO[indice].ID_TIPO_RECURSO = (indice + 1);

                    string valor = ((DropDownList)fila.FindControl("cboTipoRecurso")).SelectedValue;
                    if (valor != string.Empty)
                    {
                        objDatos.RESERVA_REPETICION_TIPO_RECURSO[indice].ID_TIPO_RECURSO = int.Parse(valor);
                    }
                    else
                    {
                        objDatos.RESERVA_REPETICION_TIPO_RECURSO[indice].ID_TIPO_RECURSO = int.MinValue;
                    }
                    // Each item is also stamped with the repetition's id, so rows added before the
                    // repetition was known still point to it.
                    objDatos.RESERVA_REPETICION_TIPO_RECURSO[indice].ID_REPETICION = objDatos.ID_REPETICION;
                }

                SetSessionObject("RESERVA_REPETICION", objDatos);
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Wires client handlers on each attendee row. Typing in either box calls AbrirUsuario with the
    /// row index, the box typed in and both boxes' client ids. Moving the mouse out calls
    /// ocultar_retarda.
    /// </summary>
    protected void grdAsistentes_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            switch (e.Row.RowType)
            {
                case DataControlRowType.DataRow:

                    string indice = e.Row.RowIndex.ToString();
                    TextBox TxtEmail = (TextBox)e.Row.FindControl("txtEmail");
                    TextBox TxtNombreCompleto = (TextBox)e.Row.FindControl("txtNombreCompleto");

                    TxtEmail.Attributes.Add("onkeyup", "AbrirUsuario('" + indice + "', this," + TxtEmail.ClientID + "," + TxtNombreCompleto.ClientID + ");");
                    TxtEmail.Attributes.Add("onmouseout", "ocultar_retarda();");
                    TxtNombreCompleto.Attributes.Add("onkeyup", "AbrirUsuario('" + indice + "',this," + TxtEmail.ClientID + "," + TxtNombreCompleto.ClientID + ");");
                    TxtNombreCompleto.Attributes.Add("onmouseout", "ocultar_retarda();");
                    break;
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Removes an attendee from the single repetition when one is being edited, or from the
    /// reservation otherwise. The index is computed across pages as in grdRecursosSala_RowDeleting.
    /// </summary>
    protected void grdAsistentes_RowDeleting(object sender, GridViewDeleteEventArgs e)
    {
        int indiceEliminar = grdAsistentes.PageSize * (grdAsistentes.PageIndex + 1) - grdAsistentes.PageSize + e.RowIndex;

        if (GetSessionObject("RESERVA_REPETICION") != null)
            EliminarAsistente_Repeticion(indiceEliminar);
        else
            EliminarAsistente(indiceEliminar);
    }

    /// <summary>
    /// Saves the grid first, then removes the attendee at absolute index idx from whichever store
    /// is in use, and rebinds the grid.
    /// </summary>
    private void EliminarAsistente(int idx)
    {
        try
        {
            ActualizarAsistentesConvocatoria();
            RESERVA obj = new RESERVA();
            ReservasDTO dto = (ReservasDTO)GetSessionObject("RESERVADTO");
            if (GetSessionObject("RESERVA") != null)
            {
                obj = (RESERVA)GetSessionObject("RESERVA");
            }

            if (obj != null && obj.ID_RESERVA != -1)
            {
                if (obj.RESERVA_CONVOCATORIA != null)
                {
                    obj.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE.RemoveAt(idx);

                    grdAsistentes.EditIndex = -1;

                    SetSessionObject("RESERVA", obj);
                    grdAsistentes.DataSource = obj.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE;
                    grdAsistentes.DataBind();
                }
            }
            else
            {
                // A -1 reservation keeps its attendees in the DTO, so the row is removed there and
                // the DTO is stored again; RESERVADTO must be in session.
                List<AsistenteDTO> lAsistentes = dto.asistentes;
                lAsistentes.RemoveAt(idx);
                dto.asistentes = lAsistentes;
                SetSessionObject("RESERVADTO", dto);
                grdAsistentes.DataSource = lAsistentes;
                grdAsistentes.DataBind();
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Saves the grid into the repetition, removes the attendee when the parent reservation has a
    /// convocation, and hides the section once the grid has no rows.
    /// </summary>
    private void EliminarAsistente_Repeticion(int idx)
    {
        try
        {
            if (GetSessionObject("RESERVA_REPETICION") != null)
            {
                RESERVA_REPETICION obj = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
                ActualizarAsistentesConvocatoriaRepeticion(obj);
                if (obj != null)
                {
                    if (obj.RESERVA.RESERVA_CONVOCATORIA != null)
                    {
                        obj.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE.RemoveAt(idx);

                        grdAsistentes.EditIndex = -1;

                        SetSessionObject("RESERVA_REPETICION", obj);
                        grdAsistentes.DataSource = obj.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE;
                        grdAsistentes.DataBind();
                    }
                }
                else
                {
                    divConvocatoria.Visible = false;
                }
                
                if (grdAsistentes.Rows.Count <= 0)
                {
                    divConvocatoria.Visible = false;
                }
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    protected void imgAddAsistente_Click(object sender, ImageClickEventArgs e)
    {
        try
        {
            if (GetSessionObject("RESERVA_REPETICION") != null)
                AñadirAsistente_Repeticion();
            else
                AñadirAsistente();
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Saves the grid first, then appends a blank attendee to the store in use. That is the
    /// reservation's convocation, created if missing, for any id but -1, or the DTO list for -1. A
    /// missing DTO is replaced by a new one.
    /// </summary>
    private void AñadirAsistente()
    {
        ActualizarAsistentesConvocatoria();
        if (GetSessionObject("RESERVA") != null)
        {
            RESERVA objDatos = (RESERVA)GetSessionObject("RESERVA");
            if (objDatos.ID_RESERVA != -1)
            {
                if (objDatos.RESERVA_CONVOCATORIA == null)
                    objDatos.RESERVA_CONVOCATORIA = new RESERVA_CONVOCATORIA();

                RESERVA_CONVOCATORIA_ASISTENTE itemDatos = new RESERVA_CONVOCATORIA_ASISTENTE();
                itemDatos.ID_RESERVA = objDatos.ID_RESERVA;
                itemDatos.EMAIL_ASISTENTE = "";
                itemDatos.NOMBRE_ASISTENTE = "";

                objDatos.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE.Add(itemDatos);

                grdAsistentes.DataSource = objDatos.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE;
                grdAsistentes.DataBind();
            }
            else
            {
                // Appending to objDatos2.asistentes needs the DTO's list to exist.
                ReservasDTO objDatos2 = (ReservasDTO)GetSessionObject("RESERVADTO");
                if (objDatos2 == null)
                    objDatos2 = new ReservasDTO();

                AsistenteDTO itemDatos = new AsistenteDTO();
                itemDatos.EMAIL_ASISTENTE = "";
                itemDatos.NOMBRE_ASISTENTE = "";
                objDatos2.asistentes.Add(itemDatos);

                SetSessionObject("RESERVADTO", objDatos2);
                grdAsistentes.DataSource = objDatos2.asistentes;
                grdAsistentes.DataBind();
            }
        }

        if (grdAsistentes.Rows.Count > 0)
        {
            divConvocatoria.Visible = true;
        }
    }

    /// <summary>
    /// Adds a blank attendee to the repetition only when the parent reservation has a convocation.
    /// Otherwise the section is hidden, unless the grid already has rows.
    /// </summary>
    private void AñadirAsistente_Repeticion()
    {
        if (GetSessionObject("RESERVA_REPETICION") != null)
        {
            RESERVA_REPETICION objDatos = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
            ActualizarAsistentesConvocatoriaRepeticion(objDatos);
            if (objDatos.RESERVA.RESERVA_CONVOCATORIA != null)
            {
                RESERVA_REPETICION_CONVOCATORIA_ASISTENTE itemDatos = new RESERVA_REPETICION_CONVOCATORIA_ASISTENTE();
                itemDatos.ID_RESERVA = objDatos.ID_RESERVA;
                itemDatos.EMAIL_ASISTENTE = "";
                itemDatos.NOMBRE_ASISTENTE = "";

                objDatos.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE.Add(itemDatos);

                grdAsistentes.DataSource = objDatos.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE;
                grdAsistentes.DataBind();
            }
            else
            {
                divConvocatoria.Visible = false;
            }
        }

        if (grdAsistentes.Rows.Count > 0)
        {
            divConvocatoria.Visible = true;
        }
    }

    /// <summary>
    /// Reads the attendee grid back into its store. When a DTO is in session, the DTO list is
    /// rebuilt from the grid rows. Otherwise, for any id but -1, the grid is written into the
    /// reservation's convocation.
    /// </summary>
    private void ActualizarAsistentesConvocatoria()
    {
        try
        {
            if (GetSessionObject("RESERVA") != null)
            {
                RESERVA objDatos = (RESERVA)GetSessionObject("RESERVA");
                if (GetSessionObject("RESERVADTO") != null)
                {
                    ReservasDTO reservasDTO = (ReservasDTO)GetSessionObject("RESERVADTO");
                    var lAsistentes = reservasDTO.asistentes;
                    // The old list is kept only to look up each attendee's TIPO by email before
                    // the list is replaced.
                    reservasDTO.asistentes = new List<AsistenteDTO>();
                    foreach (GridViewRow fila in grdAsistentes.Rows)
                    {
                        AsistenteDTO asistente = new AsistenteDTO();
                        asistente.EMAIL_ASISTENTE = ((TextBox)fila.FindControl("txtEmail")).Text;
                        // The first previous attendee with the same email gives its TIPO. For
                        // example, a grid row whose email was already listed keeps that entry's
                        // TIPO, while a newly typed email gets the DTO's default.
                        AsistenteDTO temp = lAsistentes.Where(item => item.EMAIL_ASISTENTE == asistente.EMAIL_ASISTENTE).FirstOrDefault();
                        if (temp != null)
                        {
                            asistente.TIPO = temp.TIPO;
                        }
                        asistente.NOMBRE_ASISTENTE = ((TextBox)fila.FindControl("txtNombreCompleto")).Text;
                        reservasDTO.asistentes.Add(asistente);
                    }
                    SetSessionObject("RESERVADTO", reservasDTO);
                }
                else if (objDatos.ID_RESERVA != -1)
                {
                    if (objDatos != null)
                    {
                        if (objDatos.RESERVA_CONVOCATORIA == null)
                            objDatos.RESERVA_CONVOCATORIA = new RESERVA_CONVOCATORIA();

                        objDatos.RESERVA_CONVOCATORIA.ID_RESERVA = objDatos.ID_RESERVA;

                        // Grid rows write email and name into the convocation attendees by
                        // absolute index. An empty grid removes the convocation by setting it to
                        // null.
                        if (grdAsistentes.Rows.Count > 0)
                        {
                            int indice = 0;
                            foreach (GridViewRow fila in grdAsistentes.Rows)
                            {
                                indice = grdAsistentes.PageSize * (grdAsistentes.PageIndex + 1) - grdAsistentes.PageSize + fila.RowIndex;

                                objDatos.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE[indice].EMAIL_ASISTENTE = ((TextBox)fila.FindControl("txtEmail")).Text;
                                objDatos.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE[indice].NOMBRE_ASISTENTE = ((TextBox)fila.FindControl("txtNombreCompleto")).Text;
                            }

                            SetSessionObject("RESERVA", objDatos);
                        }
                        else
                        {
                            objDatos.RESERVA_CONVOCATORIA = null;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Copies the reservation's attendees into every repetition. Each repetition's list is cleared
    /// and then filled. For example, 3 attendees and 2 repetitions give 6 repetition rows, 3 per
    /// repetition, each linked to its repetition.
    /// </summary>
    private void ActualizarAsistentesConvocatoriaRepeticion()
    {
        try
        {
            if (GetSessionObject("RESERVA") != null)
            {
                RESERVA objDatos = (RESERVA)GetSessionObject("RESERVA");
                if (objDatos != null)
                {
                    if (objDatos.RESERVA_CONVOCATORIA != null)
                    {
                        if (objDatos.RESERVA_CONVOCATORIA != null && objDatos.REPETICIONES != null)
                        {
                            if (objDatos.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE != null && objDatos.RESERVA_REPETICION != null)
                            {
                                foreach (var repeticion in objDatos.RESERVA_REPETICION)
                                {
                                    // Clearing first means attendees removed from the reservation
                                    // also disappear from every repetition.
                                    repeticion.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE.Clear();

                                    foreach (var conv_asis in objDatos.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE)
                                    {
                                        RESERVA_REPETICION_CONVOCATORIA_ASISTENTE conv_asis_repe = new RESERVA_REPETICION_CONVOCATORIA_ASISTENTE();
                                        conv_asis_repe.ID_RESERVA = objDatos.ID_RESERVA;
                                        conv_asis_repe.ID_REPETICION = repeticion.ID_REPETICION;
                                        conv_asis_repe.EMAIL_ASISTENTE = conv_asis.EMAIL_ASISTENTE;
                                        conv_asis_repe.NOMBRE_ASISTENTE = conv_asis.NOMBRE_ASISTENTE;
                                        conv_asis_repe.RESERVA_REPETICION = repeticion;

                                        repeticion.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE.Add(conv_asis_repe);
                                    }
                                }
                            }
                        }
                    }
                }

                // The reservation is stored again even when nothing was copied.
                SetSessionObject("RESERVA", objDatos);
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Writes the grid into this repetition's own attendee list by absolute index, when the parent
    /// has a convocation and the grid has rows. It then stores the repetition, and the parent too
    /// when rows were written.
    /// </summary>
    private void ActualizarAsistentesConvocatoriaRepeticion(RESERVA_REPETICION obj)
    {
        try
        {
            if (GetSessionObject("RESERVA_REPETICION") != null)
            {
                if (obj != null && obj.RESERVA.RESERVA_CONVOCATORIA != null)
                {
                    if (grdAsistentes.Rows.Count > 0)
                    {
                        int indice = 0;
                        foreach (GridViewRow fila in grdAsistentes.Rows)
                        {
                            indice = grdAsistentes.PageSize * (grdAsistentes.PageIndex + 1) - grdAsistentes.PageSize + fila.RowIndex;

                            obj.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE[indice].EMAIL_ASISTENTE = ((TextBox)fila.FindControl("txtEmail")).Text;
                            obj.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE[indice].NOMBRE_ASISTENTE = ((TextBox)fila.FindControl("txtNombreCompleto")).Text;
                        }

                        // The parent is stored alongside because the repetition is reached through
                        // obj.RESERVA elsewhere on the page.
                        SetSessionObject("RESERVA", obj.RESERVA);
                    }
                }
                SetSessionObject("RESERVA_REPETICION", obj);
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Copies the controls into the session reservation and opens the periodicity popup,
    /// Periodicidad.aspx, passing 500 and then 1050. Without a room whose id is above 0, an error
    /// is shown instead.
    /// </summary>
    protected void imgAgregarPeriodicidad_Click1(object sender, EventArgs e)
    {
        try
        {
            var objDatos = (RESERVA)GetSessionObject("RESERVA");
            ActualizaObjDatos(objDatos);

            // The room must be chosen first, because ActualizaObjDatos has just set the
            // reservation's room from the list.
            if (objDatos.ID_SALA > 0)
            {
                StringBuilder lstMensajes = new StringBuilder();
                
                string alto = "1050";
                string ancho = "500";

                lstMensajes.Append("\n<script language='javascript'>\n");
                
                lstMensajes.Append("function setMensaje() {");
                lstMensajes.Append("  AbrirEmergente('Periodicidad.aspx?TextoMensaje=error'," + ancho + "," + alto + ");");
                lstMensajes.Append("  return false;\n");
                lstMensajes.Append("}");
                lstMensajes.Append("window.setTimeout('setMensaje()', 1);\n");
                lstMensajes.Append("</script>\n");

                ScriptManager.RegisterStartupScript(Page, Page.GetType(), ClientID + "_ErrorMsgScript", lstMensajes.ToString(), false);
            }
            else
            {
                MostrarMensajeError(Resources.Resource.Val_SeleccionarSalaPeriodicidad);
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Keeps the end date and repetitions in line with a new start date. A series is cleared and
    /// regenerated. A one-off reservation just gets its end date set to the start date, and its
    /// single repetition moved to that date.
    /// </summary>
    private void CalcularPeriodicidad()
    {
        try
        {
            RESERVA objDatos = (RESERVA)GetSessionObject("RESERVA");
            if (objDatos.RESERVA_REPETICION != null)
            {
                // More than one repetition means a series. Its repetitions are cleared,
                // ActualizaObjDatos copies the new start date and hours, and CalculaDatos rebuilds
                // the occurrences from the stored pattern.
                if (objDatos.RESERVA_REPETICION.Count > 1)
                {
                    //Se ha alterado la fecha y regeneramos el índice

                    objDatos.RESERVA_REPETICION.Clear();

                    // After Clear the list is empty. With TIPO_FRECUENCIA set, ActualizaObjDatos
                    // takes the update path and finds no repetitions to touch, leaving the rebuild
                    // to CalculaDatos.
                    ActualizaObjDatos(objDatos);

                    objDatos.CalculaDatos();

                    // The date boxes are set from the computed FECHA_INI and FECHA_FIN, which may
                    // differ from what was typed, using the same month-first rule as elsewhere.
                    dpFechaInicio.Fecha = new DateTime?(new DateTime(objDatos.FECHA_INI.Year, int.Parse(objDatos.FECHA_INI.Month.ToString("00")), int.Parse(objDatos.FECHA_INI.Day.ToString("00"))));
                    if (devuelveFormatoFecha() == "mm/dd/yyyy")
                    {
                        dpFechaInicio.TextBoxResultado.Text = objDatos.FECHA_INI.Month.ToString("00") + "/" + objDatos.FECHA_INI.Day.ToString("00") + "/" + objDatos.FECHA_INI.Year.ToString();
                        txtFechaFin.Text = objDatos.FECHA_FIN.Month.ToString("00") + "/" + objDatos.FECHA_FIN.Day.ToString("00") + "/" + objDatos.FECHA_FIN.Year.ToString();
                    }
                    else
                    {
                        dpFechaInicio.TextBoxResultado.Text = objDatos.FECHA_INI.ToShortDateString();
                        txtFechaFin.Text = objDatos.FECHA_FIN.ToShortDateString();
                    }
                    IndicarDatosPeriodicidad(objDatos);

                    SetSessionObject("RESERVA", objDatos);
                }
                else if (dpFechaInicio.Fecha != null)
                {
                    //Solo se modifico la fecha de inicio de la reserva (sera la de fin)

                    if (devuelveFormatoFecha() == "mm/dd/yyyy")
                    {
                        txtFechaFin.Text = (dpFechaInicio.Fecha.Value).Month.ToString("00") + "/" + (dpFechaInicio.Fecha.Value).Day.ToString("00") + "/" + (dpFechaInicio.Fecha.Value).Year.ToString();
                    }
                    else
                    {
                        txtFechaFin.Text = dpFechaInicio.Fecha.Value.ToShortDateString();
                    }

                    // The single repetition's date follows the picker, so a save books the new
                    // day.
                    if (objDatos.RESERVA_REPETICION.Count == 1)
                    {
                        objDatos.RESERVA_REPETICION[0].FECHA = dpFechaInicio.Fecha.Value;
                    }
                }
                else
                    txtFechaFin.Text = string.Empty;
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Copies the controls into the single repetition being edited and writes its date back to the
    /// picker, month-first when the culture is.
    /// </summary>
    private void CalcularPeriodicidadRepeticion()
    {
        try
        {
            RESERVA_REPETICION objDatos = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
            if (objDatos != null)
            {
                //Se ha alterado la fecha y regeneramos el índice
                ActualizaObjDatosRepeticion(objDatos);

                
                dpFechaInicio.Fecha = new DateTime?(new DateTime(objDatos.FECHA.Year, int.Parse(objDatos.FECHA.Month.ToString("00")), int.Parse(objDatos.FECHA.Day.ToString("00"))));
                if (devuelveFormatoFecha() == "mm/dd/yyyy")
                {
                    dpFechaInicio.TextBoxResultado.Text = objDatos.FECHA.Month.ToString("00") + "/" + objDatos.FECHA.Day.ToString("00") + "/" + objDatos.FECHA.Year.ToString();
                }
                else
                {
                    dpFechaInicio.TextBoxResultado.Text = objDatos.FECHA.ToShortDateString();
                }
                
                SetSessionObject("RESERVA_REPETICION", objDatos);
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Writes the periodicity summary for a Graph event from its recurrence pattern, using the same
    /// wording resources as IndicarDatosPeriodicidad.
    /// </summary>
    private void IndicarDatosPeriodicidad365(ReservasDTO obj)
    {
        try
        {
            // A summary appears only when the event is recurring and has more than one occurrence;
            // otherwise the label reads SinPeriodicidad.
            if (obj.Recurrencia)
            {
                if (obj.patronRecurrencia.numeroRepeticiones > 1)
                {
                    string tipo = Resources.Resource.Diaria;
                    // "D" means days, "S" or "W" weeks with their weekdays, and "M" months with an
                    // optional day of month. Any other code keeps Diaria as the unit text.
                    switch (obj.patronRecurrencia.tipo)
                    {
                        case "D":
                            tipo = Resources.Resource.Dias;
                            break;

                        case "S":
                        case "W":
                            tipo = Resources.Resource.Semanas;

                            // Weekdays are appended in Monday-to-Sunday order inside " (" and " )
                            // ", separated by commas. For example, Monday and Wednesday give the
                            // Semanas text, then " (", Lunes, ",", Miercoles and " ) ". With no
                            // weekday, nothing is appended.
                            bool existe = false;

                            if (obj.patronRecurrencia.daysOfWeek.Contains("Monday"))
                            {
                                tipo += " (";
                                tipo += Resources.Resource.Lunes;
                                existe = true;
                            }
                            if (obj.patronRecurrencia.daysOfWeek.Contains("Tuesday"))
                            {
                                if (!existe)
                                {
                                    tipo += " (";
                                }
                                else
                                {
                                    tipo += ",";
                                }
                                tipo += Resources.Resource.Martes;
                                existe = true;
                            }
                            if (obj.patronRecurrencia.daysOfWeek.Contains("Wednesday"))
                            {
                                if (!existe)
                                {
                                    tipo += " (";
                                }
                                else
                                {
                                    tipo += ",";
                                }
                                tipo += Resources.Resource.Miercoles;
                                existe = true;
                            }
                            if (obj.patronRecurrencia.daysOfWeek.Contains("Thursday"))
                            {
                                if (!existe)
                                {
                                    tipo += " (";
                                }
                                else
                                {
                                    tipo += ",";
                                }
                                tipo += Resources.Resource.Jueves;
                                existe = true;
                            }
                            if (obj.patronRecurrencia.daysOfWeek.Contains("Friday"))
                            {
                                if (!existe)
                                {
                                    tipo += " (";
                                }
                                else
                                {
                                    tipo += ",";
                                }
                                tipo += Resources.Resource.Viernes;
                                existe = true;
                            }
                            if (obj.patronRecurrencia.daysOfWeek.Contains("Saturday"))
                            {
                                if (!existe)
                                {
                                    tipo += " (";
                                }
                                else
                                {
                                    tipo += ",";
                                }
                                tipo += Resources.Resource.Sabado;
                                existe = true;
                            }
                            if (obj.patronRecurrencia.daysOfWeek.Contains("Sunday"))
                            {
                                if (!existe)
                                {
                                    tipo += " (";
                                }
                                else
                                {
                                    tipo += ",";
                                }
                                tipo += Resources.Resource.Domingo;
                                existe = true;
                            }

                            if (existe)
                                tipo += " ) ";

                            break;
                        case "M":
                            tipo = Resources.Resource.Meses;
                            // A DiaMes of 0 means no fixed day of the month, so nothing is
                            // appended.
                            if (obj.patronRecurrencia.DiaMes != 0)
                            {
                                tipo += " (" + Resources.Resource.ElDia + obj.patronRecurrencia.DiaMes + ") ";
                            }
                            break;
                    }
                    // InformePeriodicidad receives the interval, the unit text, and the start and
                    // end dates. The dates are parsed from the DTO strings and printed again as
                    // short dates in the current culture.
                    lblInformePeriodicidad.Text = string.Format(Resources.Resource.InformePeriodicidad, obj.patronRecurrencia.interval.ToString(), tipo,
                        DateTime.Parse(obj.Fecha).ToShortDateString(),
                        DateTime.Parse(obj.FechaFin).ToShortDateString());

                    // The hours sentence is appended only when both times are above MinValue, with
                    // hours and minutes padded to two digits, for example 9:05 as "09" and "05".
                    if (obj.HoraInicio > TimeSpan.MinValue && obj.HoraFin > TimeSpan.MinValue)
                    {
                        lblInformePeriodicidad.Text += string.Format(Resources.Resource.InformePeriodicidadHoras, obj.HoraInicio.Hours.ToString("00"), obj.HoraInicio.Minutes.ToString("00"),
                            obj.HoraFin.Hours.ToString("00"), obj.HoraFin.Minutes.ToString("00"));
                    }
                }
                else
                {
                    lblInformePeriodicidad.Text = Resources.Resource.SinPeriodicidad;
                }
            }
            else
            {
                lblInformePeriodicidad.Text = Resources.Resource.SinPeriodicidad;
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Writes the periodicity summary for a database reservation from its stored pattern fields.
    /// </summary>
    private void IndicarDatosPeriodicidad(RESERVA obj)
    {
        try
        {
            // REPETICIONES null or 1 gives SinPeriodicidad; only more than one repetition gets a
            // pattern description.
            if (obj.REPETICIONES != null)
            {
                if (obj.REPETICIONES > 1)
                {
                    string tipo = Resources.Resource.Diaria;
                    // TIPO_FRECUENCIA must have a value here. It is upper-cased, so lower-case
                    // codes also match, and unknown codes keep Diaria as the unit text.
                    switch (obj.TIPO_FRECUENCIA.Value.ToString().ToUpper())
                    {
                        case "D":
                            tipo = Resources.Resource.Dias;
                            break;

                        // Weekly pattern. Each weekday flag that is true adds its name in
                        // Monday-to-Sunday order, using the same bracket and comma layout as the
                        // Graph version; null and false flags are skipped.
                        case "S":
                            tipo = Resources.Resource.Semanas;

                            bool existe = false;
                            if (obj.DIAS_SEMANA_MO != null)
                                if (obj.DIAS_SEMANA_MO == true)
                                {
                                    if (!existe)
                                    {
                                        tipo += " (";
                                    }
                                    tipo += Resources.Resource.Lunes;
                                    existe = true;
                                }
                            if (obj.DIAS_SEMANA_TU != null)
                                if (obj.DIAS_SEMANA_TU == true)
                                {
                                    if (!existe)
                                    {
                                        tipo += " (";
                                    }
                                    else
                                    {
                                        tipo += ",";
                                    }
                                    tipo += Resources.Resource.Martes;
                                    existe = true;
                                }
                            if (obj.DIAS_SEMANA_WE != null)
                                if (obj.DIAS_SEMANA_WE == true)
                                {
                                    if (!existe)
                                    {
                                        tipo += " (";
                                    }
                                    else
                                    {
                                        tipo += ",";
                                    }
                                    tipo += Resources.Resource.Miercoles;
                                    existe = true;
                                }
                            if (obj.DIAS_SEMANA_TH != null)
                                if (obj.DIAS_SEMANA_TH == true)
                                {
                                    if (!existe)
                                    {
                                        tipo += " (";
                                    }
                                    else
                                    {
                                        tipo += ",";
                                    }
                                    tipo += Resources.Resource.Jueves;
                                    existe = true;
                                }
                            if (obj.DIAS_SEMANA_FR != null)
                                if (obj.DIAS_SEMANA_FR == true)
                                {
                                    if (!existe)
                                    {
                                        tipo += " (";
                                    }
                                    else
                                    {
                                        tipo += ",";
                                    }
                                    tipo += Resources.Resource.Viernes;
                                    existe = true;
                                }
                            if (obj.DIAS_SEMANA_SA != null)
                                if (obj.DIAS_SEMANA_SA == true)
                                {
                                    if (!existe)
                                    {
                                        tipo += " (";
                                    }
                                    else
                                    {
                                        tipo += ",";
                                    }
                                    tipo += Resources.Resource.Sabado;
                                    existe = true;
                                }
                            if (obj.DIAS_SEMANA_SU != null)
                                if (obj.DIAS_SEMANA_SU == true)
                                {
                                    if (!existe)
                                    {
                                        tipo += " (";
                                    }
                                    else
                                    {
                                        tipo += ",";
                                    }
                                    tipo += Resources.Resource.Domingo;
                                    existe = true;
                                }

                            if (existe)
                                tipo += " ) ";

                            break;
                        // Monthly pattern. A fixed DIA_MES wins over ORDEN_MES. With neither set,
                        // only the Meses text is shown.
                        case "M":
                            tipo = Resources.Resource.Meses;
                            if (obj.DIA_MES != null)
                            {
                                tipo += " (" + Resources.Resource.ElDia + obj.DIA_MES + ") ";
                            }
                            else if (obj.ORDEN_MES != null)
                            {
                                // ORDEN_MES 1 to 4 map to first through fourth, and any other
                                // value to last.
                                string orden = Resources.Resource.Primer;
                                switch (obj.ORDEN_MES)
                                {
                                    case 1:
                                        orden = Resources.Resource.Primer;
                                        break;
                                    case 2:
                                        orden = Resources.Resource.Segundo;
                                        break;
                                    case 3:
                                        orden = Resources.Resource.Tercero;
                                        break;
                                    case 4:
                                        orden = Resources.Resource.Cuarto;
                                        break;
                                    default:
                                        orden = Resources.Resource.Ultimo;
                                        break;
                                }

                                string dia = Resources.Resource.Lunes;
                                // The weekday is taken from the first repetition's date. For
                                // example, ORDEN_MES 2 with a first repetition on a Tuesday gives
                                // " (", El, Segundo, Martes, ") " from the resources.
                                switch (obj.RESERVA_REPETICION.FirstOrDefault().FECHA.DayOfWeek)
                                {
                                    case DayOfWeek.Monday:
                                        dia = Resources.Resource.Lunes;
                                        break;
                                    case DayOfWeek.Tuesday:
                                        dia = Resources.Resource.Martes;
                                        break;
                                    case DayOfWeek.Wednesday:
                                        dia = Resources.Resource.Miercoles;
                                        break;
                                    case DayOfWeek.Thursday:
                                        dia = Resources.Resource.Jueves;
                                        break;
                                    case DayOfWeek.Friday:
                                        dia = Resources.Resource.Viernes;
                                        break;
                                    case DayOfWeek.Saturday:
                                        dia = Resources.Resource.Sabado;
                                        break;
                                    case DayOfWeek.Sunday:
                                        dia = Resources.Resource.Domingo;
                                        break;
                                }

                                tipo += " (" + Resources.Resource.El + " " + orden + " " + dia + ") ";
                            }
                            break;
                    }
                    // INTERVALO must have a value; it fills the first slot of InformePeriodicidad,
                    // followed by the unit text and the reservation's start and end dates.
                    lblInformePeriodicidad.Text = string.Format(Resources.Resource.InformePeriodicidad, obj.INTERVALO.Value.ToString(), tipo,
                        obj.FECHA_INI.ToShortDateString(),
                        obj.FECHA_FIN.ToShortDateString());

                    if (obj.HORA_INI > TimeSpan.MinValue && obj.HORA_FIN > TimeSpan.MinValue)
                    {
                        lblInformePeriodicidad.Text += string.Format(Resources.Resource.InformePeriodicidadHoras, obj.HORA_INI.Hours.ToString("00"), obj.HORA_INI.Minutes.ToString("00"),
                            obj.HORA_FIN.Hours.ToString("00"), obj.HORA_FIN.Minutes.ToString("00"));
                    }
                }
                else
                {
                    lblInformePeriodicidad.Text = Resources.Resource.SinPeriodicidad;
                }
            }
            else
            {
                lblInformePeriodicidad.Text = Resources.Resource.SinPeriodicidad;
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }
    #region Acciones

    /// <summary>
    /// Leaves without saving.
    /// </summary>
    protected void Salir_Click(object sender, System.EventArgs e)
    {
        Response.Redirect("Default.aspx");
    }

    /// <summary>
    /// Saves the single repetition when one is being edited, and the whole reservation otherwise.
    /// </summary>
    protected void Guardar_Click(object sender, System.EventArgs e)
    {
        if (GetSessionObject("RESERVA_REPETICION") != null)
            GrabaDatosRepeticion();
        else
            GrabaDatos();
    }

    /// <summary>
    /// Deletes the single repetition when one is being edited, and the whole reservation otherwise.
    /// </summary>
    protected void Eliminar_Click(object sender, System.EventArgs e)
    {
        if (GetSessionObject("RESERVA_REPETICION") != null)
            BorraDatosRepeticion();
        else
            BorraDatos();
    }

    /// <summary>
    /// Copies the controls into the session reservation and runs the weekend check. If the check
    /// passes, it saves through Guardar365 for a room with an office account and through Guardar
    /// otherwise. If not, it asks the user for confirmation on the client.
    /// </summary>
    private void GrabaDatos()
    {
        RESERVA obj = (RESERVA)GetSessionObject("RESERVA");

        //Asignar los datos leidos en la página a del objeto
        ActualizaObjDatos(obj);

        // BusinessException from the check or either save is shown as a page error; other
        // exceptions propagate.
        try
        {
            bool incluyeFinDeSemana = false;

            // ValidarFinesSemanaNoReservables returns text listing booking dates that fall on
            // weekends the room cannot be booked on. An empty result lets the save proceed at
            // once.
            string fechasFinDeSemana = obj.ValidarFinesSemanaNoReservables(ref incluyeFinDeSemana);
            if (fechasFinDeSemana.Length <= 0)
            {
                if (obj.SALA.CUENTA_OFFICE != null && obj.SALA.CUENTA_OFFICE != "")
                {
                    Guardar365(obj, txtCodigo.Text);
                }
                else
                { 
                    Guardar();
                }

            }
            else
            {

                // With such dates, a confirm prompt is registered. Accepting it calls the client
                // GuardarSalir, and the matching server event runs Guardar without this check.
                StringBuilder lstMensajes = new StringBuilder();
                //PORC-0908 los mensaje de js se refieren al elemento de rm "Val_PeriodicidadFinDeSemana"
                lstMensajes.Append("\n<script language='javascript'>\n");

                lstMensajes.Append("function setMensaje() {");
                lstMensajes.Append("  if(confirm('" + Resources.Resource.Val_PeriodicidadFinDeSemana + "')) {");

                //Ha pulsado el boton de guardar, salvar las preferencia

                lstMensajes.Append("GuardarSalir();}");
                lstMensajes.Append("}");
                lstMensajes.Append("window.setTimeout('setMensaje()', 1);\n");
                lstMensajes.Append("</script>\n");

                ScriptManager.RegisterStartupScript(Page, Page.GetType(), ClientID + "_Cerrar", lstMensajes.ToString(), false);
            }
        }
        catch (BusinessException ex)
        {
            MostrarMensajeError(ex.Message);
        }
    }

    /// <summary>
    /// Saves a reservation whose room has an office account through the Graph-backed path. It
    /// stamps audit fields, copies the controls, sends attendees and meeting data, records an
    /// approval notice and first-time preferences, and redirects.
    /// </summary>
    private void Guardar365(RESERVA obj, string Idevent)
    {
        try
        {
            string msgAuxiliar = string.Empty;

            // The creator is the requester's email. A new reservation gets today's date and "-" as
            // modifier; an existing one records the session user as modifier and today as
            // modification date.
            obj.USUARIO_CREADOR = obj.EMAIL_PETICIONARIO;
            if (obj.ID_RESERVA == 0)
            {
                obj.FECHA_CREACION = DateTime.Today;
                obj.USUARIO_MODIFICACION = "-";
            }
            else
            {
                obj.USUARIO_MODIFICACION = ((USUARIO)HttpContext.Current.Session["USUARIO_SESION"]).EMAIL;
                obj.FECHA_MODIFICACION = DateTime.Today;
                obj.FECHA_CREACION = obj.FECHA_CREACION;
            }

            // Controls are copied in again here, so the values saved are those on the page during
            // this postback.
            ActualizaObjDatos(obj);

            // Same mailbox override as on loading: a non-empty GraphMailSolicitanteDesarrollo
            // replaces the solicitor's address for the Graph call.
            var validacionAmbiente = ConfigurationManager.AppSettings["GraphMailSolicitanteDesarrollo"].ToString();

            var mailSolicitante = obj.EMAIL_SOLICITANTE;
            if (validacionAmbiente != "")
            {
                mailSolicitante = validacionAmbiente;
            }

            string descSala = "";
            List<AsistenteDTO> asistentes = new List<AsistenteDTO>();
            bool isOnlineMeeting = false;

            // For a Graph-loaded reservation, the room text, online-meeting flag and attendee list
            // come from the DTO. Otherwise an empty attendee list is sent, with isOnlineMeeting
            // false.
            ReservasDTO objdto = (ReservasDTO)GetSessionObject("RESERVADTO");
            if (objdto != null)
            {
                descSala = objdto.DescSala;
                
                isOnlineMeeting = objdto.isOnlineMeeting;
                asistentes = objdto.asistentes;
            }
            
            // Idevent is the code box text, which for a Graph-loaded reservation is the id the
            // event was fetched with.
            obj.Guardar365(asistentes, mailSolicitante, this.configuracionGraph, obj.SALA.PASS_CUENTA, obj.SALA.PASS_CUENTA2, obj.SALA.LOGIN_CUENTA, obj.SALA.DESC_SALA, Idevent, descSala, isOnlineMeeting);

            // Rooms of type 'F' or 'E' whose responsible email is set and differs from the
            // solicitor's email get a notice under MENSAJE_RESERVA, built from
            // AvisoAprobacionResponsable and the description.
            if (obj.SALA.TIPO_SALA.Equals('F') || obj.SALA.TIPO_SALA.Equals('E'))
            {
                if (!string.IsNullOrWhiteSpace(obj.SALA.EMAIL_RESPONSABLE) && !obj.SALA.EMAIL_RESPONSABLE.Equals(obj.EMAIL_SOLICITANTE))
                {
                    msgAuxiliar = String.Format(Resources.Resource.AvisoAprobacionResponsable, obj.DESCRIPCION);
                    SetSessionObject("MENSAJE_RESERVA", msgAuxiliar);
                }

            }

            //insertar o actualizar las preferencias
            PREFERENCIAS prefe = (PREFERENCIAS)GetSessionObject("PREFERENCIA");
            // A preference record is created only when none was loaded. It stores the user's
            // email, building, language, room and time zone from this reservation.
            if (prefe == null)
            {
                PREFERENCIAS obj_preferenciasT = new PREFERENCIAS();

                USUARIO objUsuario = (USUARIO)GetSessionObject("USUARIO_SESION");

                string idIdiomaActual = GetSessionObject("IDIOMA").ToString();
                IDIOMA objIdioma = new IDIOMA(idIdiomaActual);

                obj_preferenciasT.EMAIL_USUARIO = objUsuario.EMAIL;
                obj_preferenciasT.ID_EDIFICIO = obj.SALA.ID_EDIFICIO;
                obj_preferenciasT.ID_IDIOMA = objIdioma.ID_IDIOMA;
                obj_preferenciasT.ID_SALA = obj.ID_SALA;
                obj_preferenciasT.ID_TIME_ZONE = obj.SALA.EDIFICIO.ID_TIME_ZONE;

                obj_preferenciasT.Guardar();
            }

            // Response.Redirect with one argument ends the response, so nothing after it runs. The
            // thread abort it raises is not a BusinessException and passes through the catch.
            Response.Redirect("Default.aspx");
        }
        catch (BusinessException bEx)
        {
            MostrarMensajeError(bEx.Message);
        }
    }

    /// <summary>
    /// Save path used directly by the GuardarSalir event and, after the weekend check, by
    /// GrabaDatos. It stamps audit fields, copies the controls and saves, then records the approval
    /// notice and first-time preferences.
    /// </summary>
    private void Guardar()
    {
        try
        {
            string msgAuxiliar = string.Empty;

            RESERVA obj = (RESERVA)GetSessionObject("RESERVA");

            obj.USUARIO_CREADOR = obj.EMAIL_PETICIONARIO;
            if (obj.ID_RESERVA == 0)
            {
                obj.FECHA_CREACION = DateTime.Today;
                obj.USUARIO_MODIFICACION = "-";
            }
            else
            {
                obj.USUARIO_MODIFICACION = ((USUARIO)HttpContext.Current.Session["USUARIO_SESION"]).EMAIL;
                obj.FECHA_MODIFICACION = DateTime.Today;
                obj.FECHA_CREACION = obj.FECHA_CREACION;
            }

            ActualizaObjDatos(obj);

            // Guardar365 finishes with its own redirect, so the notice and preference steps below
            // run only after obj.Guardar.
            if (obj.SALA.CUENTA_OFFICE != null && obj.SALA.CUENTA_OFFICE != "")
            {
                Guardar365(obj, txtCodigo.Text);
            }
            else
            {
                obj.Guardar();
            }

            // Same approval rule as in Guardar365: type 'F' or 'E' with a responsible email set
            // and different from the solicitor's.
            if (obj.SALA.TIPO_SALA.Equals('F') || obj.SALA.TIPO_SALA.Equals('E'))
            {
                if (!string.IsNullOrWhiteSpace(obj.SALA.EMAIL_RESPONSABLE) && !obj.SALA.EMAIL_RESPONSABLE.Equals(obj.EMAIL_SOLICITANTE))
                {
                    msgAuxiliar = String.Format(Resources.Resource.AvisoAprobacionResponsable, obj.DESCRIPCION);
                    SetSessionObject("MENSAJE_RESERVA", msgAuxiliar);
                }

            }

            //insertar o actualizar las preferencias

            PREFERENCIAS prefe = (PREFERENCIAS)GetSessionObject("PREFERENCIA");
            if (prefe == null)
            {
                PREFERENCIAS obj_preferenciasT = new PREFERENCIAS();

                USUARIO objUsuario = (USUARIO)GetSessionObject("USUARIO_SESION");

                string idIdiomaActual = GetSessionObject("IDIOMA").ToString();
                IDIOMA objIdioma = new IDIOMA(idIdiomaActual);

                obj_preferenciasT.EMAIL_USUARIO = objUsuario.EMAIL;
                obj_preferenciasT.ID_EDIFICIO = obj.SALA.ID_EDIFICIO;
                obj_preferenciasT.ID_IDIOMA = objIdioma.ID_IDIOMA;
                obj_preferenciasT.ID_SALA = obj.ID_SALA;
                obj_preferenciasT.ID_TIME_ZONE = obj.SALA.EDIFICIO.ID_TIME_ZONE;

                obj_preferenciasT.Guardar();
            }

            Response.Redirect("Default.aspx");
        }
        catch (BusinessException bEx)
        {
            MostrarMensajeError(bEx.Message);
        }
    }

    /// <summary>
    /// Copies the controls into the single repetition and runs the weekend check on it. If it
    /// passes, the repetition is saved; otherwise the user is asked to confirm on the client, which
    /// leads to the GuardarSalirRepeticion event.
    /// </summary>
    private void GrabaDatosRepeticion()
    {
        RESERVA_REPETICION obj = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");

        //Asignar los datos leidos en la página al objeto
        ActualizaObjDatosRepeticion(obj);
        try
        {
            bool incluyeFinDeSemana = false;

            // This check takes the repetition itself, unlike the instance check GrabaDatos uses
            // for a whole reservation.
            string fechasFinDeSemana = RESERVA.ValidarFinesSemanaNoReservables(ref incluyeFinDeSemana, obj);
            if (fechasFinDeSemana.Length <= 0)
            {
                
                GuardarRepeticion();
            }
            else
            {
                StringBuilder lstMensajes = new StringBuilder();
                lstMensajes.Append("\n<script language='javascript'>\n");

                lstMensajes.Append("function setMensaje() {");
                lstMensajes.Append("  if(confirm('" + Resources.Resource.Val_PeriodicidadFinDeSemana + "')) {");
                lstMensajes.Append("GuardarSalirRepeticion();}");

                lstMensajes.Append("}");
                lstMensajes.Append("window.setTimeout('setMensaje()', 1);\n");
                lstMensajes.Append("</script>\n");

                ScriptManager.RegisterStartupScript(Page, Page.GetType(), ClientID + "_Cerrar", lstMensajes.ToString(), false);
            }
        }
        catch (BusinessException bEx)
        {
            MostrarMensajeError(bEx.Message);
        }
    }

    /// <summary>
    /// Copies the controls into the session repetition again and saves it through its parent
    /// reservation. On success it redirects to Default.aspx; a BusinessException is shown as a page
    /// error instead.
    /// </summary>
    private void GuardarRepeticion()
    {
        try
        {
            RESERVA_REPETICION obj = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
            ActualizaObjDatosRepeticion(obj);
            obj.RESERVA.GuardarRepeticion(obj);

            // Passing true ends the response here, as the one-argument overload does.
            Response.Redirect("Default.aspx", true);
        }
        catch (BusinessException bEx)
        {
            MostrarMensajeError(bEx.Message);
        }
    }

    /// <summary>
    /// Deletes the whole reservation. A Graph-loaded one is removed with Borrar365, using the DTO's
    /// id and solicitor email; a stored one is removed with Borrar.
    /// </summary>
    private void BorraDatos()
    {
        try
        {
            RESERVA obj = (RESERVA)GetSessionObject("RESERVA");
            // -1 marks a reservation loaded from the Graph service rather than from the database.
            if (obj.ID_RESERVA == -1) //Reserva creada via webservice
            {
                ReservasDTO dto = (ReservasDTO)GetSessionObject("RESERVADTO");
                RESERVA objAux = new RESERVA();
                objAux.Borrar365(dto.IdReserva, dto.Email_Solicitante, this.configuracionGraph);
                Response.Redirect("Default.aspx", true);
            }
            else
            {
                ActualizaObjDatos(obj);

                // An empty code means the reservation was never saved, so there is nothing to
                // delete: a warning is shown and deletion is disabled.
                if (txtCodigo.Text == string.Empty)
                {
                    MostrarAviso(Resources.Resource.EliminarRegistroCreado);
                    ToolbarEdicion.Eliminar = false;
                }
                else
                {
                    obj.Borrar();

                    Response.Redirect("Default.aspx", true);
                }

            }
        }
        catch (BusinessException bEx)
        {
            // Business errors are wrapped in a <UL> element before being shown.
            MostrarMensajeError("<UL>" + bEx.Message + "</UL>");
        }
    }

    /// <summary>
    /// Deletes only the repetition being edited, through its parent reservation, after copying the
    /// controls into it.
    /// </summary>
    private void BorraDatosRepeticion()
    {
        try
        {
            RESERVA_REPETICION obj = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
            // The copy runs before the empty-code test; ActualizaObjDatosRepeticion converts the
            // code, so the code must already be numeric.
            ActualizaObjDatosRepeticion(obj);

            if (txtCodigo.Text == string.Empty)
            {
                MostrarAviso(Resources.Resource.EliminarRegistroCreado);
                ToolbarEdicion.Eliminar = false;
            }
            else
            {
                obj.RESERVA.BorrarRepeticion(obj);

                Response.Redirect("Default.aspx", true);
            }
        }
        catch (BusinessException bEx)
        {
            MostrarMensajeError("<UL>" + bEx.Message + "</UL>");
        }
    }

    #region Imagen

    /// <summary>
    /// Mostrar imagen en pantalla
    /// </summary>
    /// <param name="img">Imagen</param>
    private void MostrarImagenSala(System.Data.Linq.Binary img)
    {
        // Any image left from an earlier room is dropped before the new one is stored.
        Session.Remove("FicheroSubido");
        if (img != null)
        {
            //Muestra la imagen
            SetSessionObject("FicheroSubido", img.ToArray());
            // The image bytes stay in session under FicheroSubido. The URL carries the current
            // time as a query value, so it differs on each call.
            foto.ImageUrl = "MuestraImagen.aspx?id=" + DateTime.Now.ToString();
        }
        else
        {
            foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
        }
    }

    #endregion Imagen

    #endregion Acciones

    /// <summary>
    /// Copies the controls into the session repetition or reservation, stores the chosen building
    /// and country, and opens the room selection popup, SeleccionarSala.aspx, passing 500 and then
    /// 1050.
    /// </summary>
    protected void imgSeleccionarSala_Click(object sender, ImageClickEventArgs e)
    {
        try
        {
            if (GetSessionObject("RESERVA_REPETICION") != null)
            {
                var objDatosRepe = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
                ActualizaObjDatosRepeticion(objDatosRepe);
            }
            else
            {
                RESERVA objDatos = (RESERVA)GetSessionObject("RESERVA");
                ActualizaObjDatos(objDatos);
            }

            // The building and country are written to session just before the popup opens, under
            // idEdificio and idPais.
            SetSessionObject("idEdificio", cboEdificio.SelectedValue);
            SetSessionObject("idPais", cboPais.SelectedValue);

            StringBuilder lstMensajes = new StringBuilder();

            string alto = "1050";
            string ancho = "500";

            lstMensajes.Append("\n<script language='javascript'>\n");

            lstMensajes.Append("function setMensaje() {");
            lstMensajes.Append("  AbrirEmergente('SeleccionarSala.aspx'," + ancho + "," + alto + ");");
            lstMensajes.Append("  return false;\n");
            lstMensajes.Append("}");
            lstMensajes.Append("window.setTimeout('setMensaje()', 1);\n");
            lstMensajes.Append("</script>\n");

            ScriptManager.RegisterStartupScript(Page, Page.GetType(), ClientID + "_ErrorMsgScript", lstMensajes.ToString(), false);
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Shows the new room's image and reloads availability with it selected. It then drops the
    /// chosen resources, because the resource types offered depend on the room.
    /// </summary>
    protected void cboSala_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (cboSala.SelectedValue != string.Empty)
            {
                var sala = new SALA(int.Parse(cboSala.SelectedValue));
                Session.Remove("FicheroSubido");
                if (sala != null)
                {
                    if (sala.IMAGEN != null)
                    {
                        MostrarImagenSala(sala.IMAGEN);
                    }
                    else
                    {
                        foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
                    }

                    // Reloading with the room's id refreshes its capacity label and the selection
                    // colour in the slot grid.
                    CargarSalas(sala.ID_SALA, false);
                }
                else
                {
                    foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
                }
                txtObservaciones.Focus();
            }
            else
            {
                foto.ImageUrl = ConfigurationManager.AppSettings["UrlImagenNoDisponible"].ToString();
                // -1 is not above 0, so CargarSalas selects no room and shows "-" as capacity.
                CargarSalas(-1, false);
            }

            // Runs for any room change, including a change back to the placeholder.
            RestablecerRecursosSala();
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Sets the resource lists of both the session reservation and the session repetition to null
    /// and empties the grid, so rows picked for the previous room cannot be saved.
    /// </summary>
    private void RestablecerRecursosSala()
    {
        try
        {
            if (GetSessionObject("RESERVA") != null)
            {
                RESERVA objDatos = (RESERVA)GetSessionObject("RESERVA");

                objDatos.RESERVA_TIPO_RECURSO = null;

                SetSessionObject("RESERVA", objDatos);
            }

            if (GetSessionObject("RESERVA_REPETICION") != null)
            {
                RESERVA_REPETICION objDatos = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
                objDatos.RESERVA_REPETICION_TIPO_RECURSO = null;

                SetSessionObject("RESERVA_REPETICION", objDatos);
            }
            grdRecursosSala.DataSource = null;
            grdRecursosSala.DataBind();
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Same steps as imgSeleccionarSala_Click: it copies the controls, stores the building and
    /// country, and opens the room selection popup.
    /// </summary>
    protected void imgAbrirSala_Click(object sender, ImageClickEventArgs e)
    {
        try
        {
            if (GetSessionObject("RESERVA_REPETICION") != null)
            {
                var objDatosRepe = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
                ActualizaObjDatosRepeticion(objDatosRepe);
            }
            else
            {
                RESERVA objDatos = (RESERVA)GetSessionObject("RESERVA");
                ActualizaObjDatos(objDatos);
            }

            SetSessionObject("idEdificio", cboEdificio.SelectedValue);
            SetSessionObject("idPais", cboPais.SelectedValue);

            StringBuilder lstMensajes = new StringBuilder();

            string alto = "1050";
            string ancho = "500";

            lstMensajes.Append("\n<script language='javascript'>\n");

            lstMensajes.Append("function setMensaje() {");
            lstMensajes.Append("  AbrirEmergente('SeleccionarSala.aspx'," + ancho + "," + alto + ");");
            lstMensajes.Append("  return false;\n");
            lstMensajes.Append("}");
            lstMensajes.Append("window.setTimeout('setMensaje()', 1);\n");
            lstMensajes.Append("</script>\n");

            ScriptManager.RegisterStartupScript(Page, Page.GetType(), ClientID + "_ErrorMsgScript", lstMensajes.ToString(), false);
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Loads the rooms available in the chosen building on the start date. It stores them under
    /// lstSalasDisponibles, rebinds the room list with them, and binds both slot grids.
    /// idSalaSeleccionada above 0 is reselected unless filtroVideoconfAudio is true.
    /// </summary>
    private void CargarSalas(int idSalaSeleccionada, bool filtroVideoconfAudio)
    {
        try
        {
            var sesionObj = GetSessionObject("RESERVA");
            RESERVA objDatos = null;
            RESERVA_REPETICION objDatos2 = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
            // The session RESERVA normally holds a RESERVA. If it holds something else, the parent
            // of the session repetition is used instead.
            if (sesionObj != null)
            {
                if (sesionObj.GetType() == typeof(RESERVA))
                {
                    objDatos = (RESERVA)GetSessionObject("RESERVA");
                }
                else
                {
                    objDatos = objDatos2.RESERVA;
                }
            }

            List<SALA.RETURN_SALAS_RESERVA> miSalas = null;
            // Availability needs both a building and a start date. Without either, miSalas stays
            // null, cboSala keeps its items, and the grids below bind to nothing.
            if (cboEdificio.SelectedValue != string.Empty)
            {
                if (dpFechaInicio.Fecha != null)
                {
                    int edificio = int.Parse(cboEdificio.SelectedValue);
                    DateTime fechaReserva = dpFechaInicio.Fecha.Value;
                    // idRepeticion stays 0 when a whole reservation is edited.
                    int idRepeticion = 0;
                    if (objDatos2 != null)
                    {
                        idRepeticion = objDatos2.ID_REPETICION;
                    }
                    // Unticked filters pass null, meaning no filter, as in RellenaSalas.
                    bool? esVideoconferencia = null, esAudiovisual = null;
                    if (chkVideoconferencia.Checked) esVideoconferencia = chkVideoconferencia.Checked;
                    if (chkAudiovisual.Checked) esAudiovisual = chkAudiovisual.Checked;
                    var datosReservaDTO = (ReservasDTO)GetSessionObject("RESERVADTO");
                    // ListarSalasDisponibles receives the Graph configuration, the building, the
                    // day, the reservation and repetition ids, and the two filters.
                    miSalas = SALA.ListarSalasDisponibles(this.configuracionGraph, edificio, fechaReserva, objDatos.ID_RESERVA, idRepeticion, esVideoconferencia, esAudiovisual);
                    // For a Graph-loaded reservation, slots in the room whose description equals
                    // the DTO room name, and whose start equals the event's start, are blanked
                    // below.
                    if (datosReservaDTO != null)
                    {
                        for (int i = 0; i < miSalas.Count; i++)
                        {
                            SALA.RETURN_SALAS_RESERVA sala = miSalas[i];
                            if (sala.Descripcion == datosReservaDTO.NombreSala)
                            {
                                // The event start is cut to its first five characters; for
                                // example, 09:30:00 gives "09:30".
                                string horaInicio = datosReservaDTO.HoraInicio.ToString().Substring(0, 5);
                                if (miSalas[i].Horas != null)
                                {
                                    int count = miSalas[i].Horas.Count;
                                    if (count > 0)
                                    {
                                        for (int j = 0; j < count; j++)
                                        {
                                            // Matching slots get empty start and end text.
                                            // rptHoras_ItemDataBound skips slots with empty hours,
                                            // so the event being edited is not drawn as busy in
                                            // its own room.
                                            if (miSalas[i].Horas[j].Hora_Ini.ToString() == horaInicio)
                                            {
                                                miSalas[i].Horas[j].Hora_Ini = "";
                                                miSalas[i].Horas[j].Hora_Fin = "";
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Stored for grdSalas_RowDataBound and rptHoras_ItemDataBound, which run
                    // during the DataBind calls below and read this list to colour the slots.
                    SetSessionObject("lstSalasDisponibles", miSalas);

                    cboSala.Items.Clear();
                    // With no rooms, the list shows one entry with an empty value and the text "No
                    // hay salas disponibles", below the placeholder.
                    if (miSalas.Count == 0)
                    {
                        cboSala.DataSource = new[] {
                             new {
                                 Codigo = string.Empty,
                                 Descripcion =  "No hay salas disponibles"
                             }
                         };
                    }
                    else
                    {
                        cboSala.DataSource = miSalas;
                    }

                    // From here the room list is keyed by Codigo from the availability data rather
                    // than by ID_SALA, as RellenaSalas binds it.
                    cboSala.DataValueField = "Codigo";
                    cboSala.DataTextField = "Descripcion";
                    cboSala.DataBind();
                    cboSala.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, string.Empty));


                    // The previous room is reselected and its capacity shown only for a positive
                    // id without the equipment filter. Any other case shows "-".
                    if (idSalaSeleccionada > 0 && !filtroVideoconfAudio)
                    {
                        cboSala.SelectedValue = idSalaSeleccionada.ToString();
                        var sala = miSalas.Where(x => x.Codigo == idSalaSeleccionada.ToString()).FirstOrDefault();
                        if (sala != null)
                        {
                            lblValorCapacidadSala.Text = sala.Capacidad.ToString();
                        }
                    }
                    else
                    {
                        lblValorCapacidadSala.Text = "-";
                    }
                }
            }

            // Both grids bind to the same list: grdSalasNombre for room names, grdSalas for their
            // slot rows.
            grdSalas.DataSource = miSalas;
            grdSalas.DataBind();

            grdSalasNombre.DataSource = miSalas;
            grdSalasNombre.DataBind();

            grdSalas.Visible = true;
            grdSalasNombre.Visible = true;

            // The colour legend is shown only when at least one room row exists.
            if (grdSalas.Rows.Count > 0)
            {
                divLeyenda.Visible = true;
            }
            else
            {
                divLeyenda.Visible = false;
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// Restablece el valor de las salas a null
    /// </summary>
    private void VaciarSalas()
    {
        // Unbinds both slot grids; the room list and lstSalasDisponibles are left unchanged.
        grdSalas.DataSource = null;
        grdSalas.DataBind();

        grdSalasNombre.DataSource = null;
        grdSalasNombre.DataBind();
    }

    #region Procesos DataGrid Salas
    /// <summary>
    /// Builds the session table "horas", with one row per slot of IntervaloMinutos minutes across
    /// the day, and tells client script how many cells each room row has. int.Parse throws if the
    /// setting is missing or not a number.
    /// </summary>
    private void CargarDatosSalas()
    {
        try
        {
            // For example, 30 minutes gives 48 rows, from "00:00/00:30" to "23:30/00:00", and 15
            // minutes gives 96 rows.
            int intervalo = int.Parse(ConfigurationManager.AppSettings["IntervaloMinutos"].ToString());

            System.Data.DataTable table = new System.Data.DataTable("HORAS");
            System.Data.DataColumn column;
            column = new System.Data.DataColumn("hora", System.Type.GetType("System.String"));
            table.Columns.Add(column);

            column = new System.Data.DataColumn("Solicitante", System.Type.GetType("System.String"));
            table.Columns.Add(column);


            TimeSpan hInicio = new TimeSpan(0, 0, 0);
            TimeSpan hFin = new TimeSpan(23, 59, 0);
            TimeSpan hIntervalo = new TimeSpan(0, intervalo, 0);

            string hora;
            // The loop runs while the slot start is at or before 23:59. Each row is "start/end",
            // where end is start plus the interval.
            for (TimeSpan i = hInicio; i <= hFin;)
            {
                hora = i.Hours.ToString("00") + ":" + i.Minutes.ToString("00");

                i = i.Add(hIntervalo);
                // The end of the last slot is 24:00, whose Hours property is 0, so it prints as
                // "00:00".
                hora += "/" + i.Hours.ToString("00") + ":" + i.Minutes.ToString("00");

                table.Rows.Add(hora);
            }

            SetSessionObject("horas", table);

            StringBuilder strJavaScript = new StringBuilder();
            strJavaScript.Append("\n<script language='javascript'>\n");
            // numCeldas holds the row count, for example 48 at 30 minutes.
            strJavaScript.Append(" numCeldas = " + table.Rows.Count + " ;");
            strJavaScript.Append("</script>\n");

            ScriptManager.RegisterStartupScript(Page, Page.GetType(), ClientID + "_NumCeldas", strJavaScript.ToString(), false);

        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }

    }

    /// <summary>
    /// Colours one time-slot cell of one room row. A cell is free by default, occupied when it
    /// overlaps any booked range of that room, and current selection when it is still free, lies
    /// within the chosen hours and belongs to the selected room. It also sets widths and client
    /// drag handlers.
    /// </summary>
    protected void rptHoras_ItemDataBound(object sender, DataListItemEventArgs e)
    {
        try
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                Panel contenedor = (Panel)e.Item.FindControl("pnl");
                // Cells start in the free colour. The label's text colour equals its background,
                // so the text is not visible and the colour alone marks the state.
                contenedor.BackColor = lblLibre.BackColor;

                Label lblHoras = (Label)e.Item.FindControl("lbl");
                lblHoras.BackColor = lblLibre.BackColor;
                lblHoras.ForeColor = lblLibre.BackColor;

                string strRangoHoras;
                string strValorFiltroHoraIni = string.Empty;
                // The chosen hours, as text, feed the current-selection test further down.
                if (txtHoraInicio.Hora != null)
                {

                    strValorFiltroHoraIni = txtHoraInicio.Hora.Value.ToString();
                }
                string strValorFiltroHoraFin = string.Empty;
                if (txtHoraFin.Hora != null)
                {
                    strValorFiltroHoraFin = txtHoraFin.Hora.Value.ToString();
                }


                // The hidden lblHora holds the slot range "HH:mm/HH:mm" from the horas table. Its
                // two halves give horaInicio and horaFin.
                Label lbl = (Label)e.Item.FindControl("lblHora");
                lbl.Style.Add("display", "none");

                strRangoHoras = lbl.Text;

                // The room name and id come from the grid row that contains this cell's DataList,
                // reached through the item's parent BindingContainer.
                string strSala = ((Includes_Controles_RalsaraTexto)e.Item.Parent.BindingContainer.FindControl("txtSala")).Text;
                Label lblSala = (Label)e.Item.FindControl("lbl");
                // lblSala is the same control as lblHoras, so the tooltip gains a "Sala:
                // name(previous tooltip)" prefix using the resource text for Sala.
                lblSala.ToolTip = Resources.Resource.Sala + ": " + strSala + "(" + lblSala.ToolTip + ")";
                TimeSpan horaInicio = TimeSpan.Parse(strRangoHoras.Split('/').ElementAt(0).ToString());
                TimeSpan horaFin = TimeSpan.Parse(strRangoHoras.Split('/').ElementAt(1).ToString());

                string strIdSala = ((HtmlInputHidden)e.Item.Parent.BindingContainer.FindControl("txtIdSala")).Value;

                // Booked ranges come from lstSalasDisponibles, which CargarSalas stored just
                // before binding the grid.
                var datosSalas = (List<SALA.RETURN_SALAS_RESERVA>)GetSessionObject("lstSalasDisponibles");

                if (datosSalas != null)
                {
                    var sala = datosSalas.Where(r => r.Codigo == strIdSala).FirstOrDefault();
                    if (sala != null && sala.Horas != null)
                    {
                        foreach (SALA.RETURN_SALAS_RESERVA.HORAS_SALAS_RESERVA horaSala in sala.Horas)
                        {
                            if (horaSala.Hora_Ini != string.Empty && horaSala.Hora_Fin != string.Empty && strRangoHoras != string.Empty)
                            {
                                TimeSpan horaIniOcupada = TimeSpan.Parse(horaSala.Hora_Ini);
                                TimeSpan horaFinOcupada = TimeSpan.Parse(horaSala.Hora_Fin);

                                // The tests catch a start inside the booking, an end inside it, or
                                // a slot covering it. For example, slot 10:00-10:30 against
                                // booking 10:15-11:00 passes the second test (10:30 is above 10:15
                                // and not above 11:00), so the cell is marked occupied.
                                if ((horaInicio >= horaIniOcupada && horaInicio < horaFinOcupada) || (horaFin > horaIniOcupada && horaFin <= horaFinOcupada)
                                    || (horaInicio <= horaIniOcupada && horaFin >= horaFinOcupada))
                                {
                                    contenedor.BackColor = lblOcupado.BackColor;

                                    lblHoras.BackColor = lblOcupado.BackColor;
                                    lblHoras.ForeColor = lblOcupado.BackColor;
                                    string strSolicitante = horaSala.Solicitante;
                                    // When the booking has a solicitor, the occupied cell's
                                    // tooltip shows it in front of the previous tooltip.
                                    if (strSolicitante.Trim() != string.Empty)
                                    {
                                        string tooltip = lblHoras.ToolTip;
                                        lblHoras.ToolTip = Resources.Resource.Solicitante + ": " + strSolicitante + "(" + tooltip + ")";
                                    }
                                }
                            }
                        }
                    }
                }

                // The current-selection colour applies only to a cell still free, and only when
                // both hour boxes have values; an occupied cell keeps its occupied colour.
                if (lblHoras.ForeColor == lblLibre.BackColor && strValorFiltroHoraFin != string.Empty && strValorFiltroHoraIni != string.Empty)
                {
                    TimeSpan horaIniFiltro = TimeSpan.Parse(strValorFiltroHoraIni);
                    TimeSpan horaFinFiltro = TimeSpan.Parse(strValorFiltroHoraFin);
                    string strIdSalaSeleccionada = string.Empty;
                    if (cboSala.SelectedValue != string.Empty)
                    {
                        strIdSalaSeleccionada = cboSala.SelectedValue.ToString();
                    }

                    if ((horaInicio >= horaIniFiltro && horaInicio < horaFinFiltro) || (horaFin > horaIniFiltro && horaFin <= horaFinFiltro)
                        || (horaInicio <= horaIniFiltro && horaFin >= horaFinFiltro))
                    {
                        // The selection colour appears only in the row of the room chosen in the
                        // room list.
                        if (strIdSalaSeleccionada == strIdSala)
                        {

                            contenedor.BackColor = lblSeleccionActual.BackColor;
                            lblHoras.BackColor = lblSeleccionActual.BackColor;
                            lblHoras.ForeColor = lblSeleccionActual.BackColor;
                        }
                    }
                }

                lblHoras.Style.Add("horizontal-align", "center");


                // Mouse down and up on a cell call Principio and Final with the cell's client id,
                // and hovering calls marcarCelda with the same id.
                var idCelda = ((Panel)e.Item.FindControl("pnl")).ClientID.ToString();
                contenedor.Attributes.Add("onmousedown", "Principio('" + idCelda + "');");
                contenedor.Attributes.Add("onmouseup", "Final('" + idCelda + "');");
                contenedor.Attributes.Add("onmouseover", "marcarCelda('" + ((Panel)e.Item.FindControl("pnl")).ClientID.ToString() + "');");


                // Cell width follows the slot length. A right border is drawn at each hour
                // boundary: every 4th cell at 15 minutes, every 2nd at 30, none at 45, and on
                // every cell at 60 or any other value.
                int intervalo = int.Parse(ConfigurationManager.AppSettings["IntervaloMinutos"].ToString());

                switch (intervalo)
                {
                    // At 15 minutes the border goes on ItemIndex 3, 7, 11 and so on, which end at
                    // the full hour.
                    case 15:
                        contenedor.Width = new Unit(14);
                        lblHoras.Width = new Unit(14);

                        if (e.Item.ItemIndex > 0 && ((e.Item.ItemIndex + 1) % 4) == 0)
                        {
                            contenedor.Style.Add("border-right", " medium outset black");
                        }
                        break;
                    case 30:
                        contenedor.Width = new Unit(28);
                        lblHoras.Width = new Unit(28);

                        if (e.Item.ItemIndex > 0 && ((e.Item.ItemIndex + 1) % 2) == 0)
                        {
                            contenedor.Style.Add("border-right", " medium outset black");
                        }
                        break;
                    case 45:
                        contenedor.Width = new Unit(43);
                        lblHoras.Width = new Unit(43);
                        break;
                    default:
                        contenedor.Width = new Unit(60);
                        lblHoras.Width = new Unit(60);
                        contenedor.Style.Add("border-right", " medium outset black");
                        break;
                }

            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }



    /// <summary>
    /// The header row gets hourly labels, and each data row gets its slot cells, whose binding
    /// fires rptHoras_ItemDataBound once per slot.
    /// </summary>
    protected void grdSalas_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            switch (e.Row.RowType)
            {
                // The header uses its own hourly table of 24 labels from "00:00" to "23:00",
                // regardless of IntervaloMinutos.
                case DataControlRowType.Header:
                    System.Data.DataTable table = new System.Data.DataTable("HORAS");
                    System.Data.DataColumn column;
                    column = new System.Data.DataColumn("hora", System.Type.GetType("System.String"));
                    table.Columns.Add(column);

                    TimeSpan hInicio = new TimeSpan(0, 0, 0);
                    TimeSpan hFin = new TimeSpan(23, 59, 0);
                    TimeSpan hIntervalo = new TimeSpan(0, 60, 0);
                    string hora;
                    // Stepping by 60 minutes ends after 23:00, because the next start would be
                    // 24:00.
                    for (TimeSpan i = hInicio; i <= hFin;)
                    {
                        hora = i.Hours.ToString("00") + ":" + i.Minutes.ToString("00");
                        i = i.Add(hIntervalo);

                        table.Rows.Add(hora);
                    }
                    DataList dtl = (DataList)e.Row.FindControl("dtlHoras");
                    dtl.DataSource = table;
                    dtl.DataBind();
                    break;
                case DataControlRowType.DataRow:
                    Includes_Controles_RalsaraTexto txt = (Includes_Controles_RalsaraTexto)e.Row.FindControl("txtSala");
                    // The room name box stays in the row for rptHoras_ItemDataBound to read but is
                    // hidden from view.
                    txt.Style.Add("display", "none");

                    var datosSalas = (List<SALA.RETURN_SALAS_RESERVA>)GetSessionObject("lstSalasDisponibles");



                    if (datosSalas != null)
                    {
                        string idSalaActual = ((HtmlInputHidden)e.Row.FindControl("txtIdSala")).Value;
                        SALA.RETURN_SALAS_RESERVA sala = datosSalas.Where(r => r.Codigo == idSalaActual).FirstOrDefault();
                        if (sala != null && sala.Horas != null)
                        {
                            // Each non-empty Hora_Ini and Hora_Fin is written in turn, so the
                            // row's hidden boxes end with the last non-empty pair.
                            foreach (SALA.RETURN_SALAS_RESERVA.HORAS_SALAS_RESERVA horaSala in sala.Horas)
                            {
                                if (horaSala != null)
                                {
                                    if (horaSala.Hora_Ini != string.Empty)
                                    {
                                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraIni")).Text = horaSala.Hora_Ini;
                                    }

                                    if (horaSala.Hora_Fin != string.Empty)
                                    {
                                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text = horaSala.Hora_Fin;
                                    }
                                }
                            }
                        }
                    }

                    // Each room row's slot list binds to the "horas" table built in Page_PreInit,
                    // so every row has the same number of cells as numCeldas.
                    System.Data.DataTable valor = (System.Data.DataTable)GetSessionObject("horas");

                    DataList dtlHoras = ((DataList)e.Row.FindControl("rptHora"));
                    dtlHoras.DataSource = valor;
                    dtlHoras.DataBind();
                    break;
            }
        }
        catch (Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }
    #endregion
}
