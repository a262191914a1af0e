/*
 * Edits the recurrence pattern (daily, weekly or monthly) of the RESERVA object kept in session
 * under "RESERVA", and seeds it from the ReservasDTO under "RESERVADTO" while that reservation is
 * new and not yet saved from here. On first load the page sets the culture, fills the controls
 * from those objects and attaches client handlers to every input that affects dates. Each request
 * then passes the posted __EVENTTARGET_FNC value to ExecuteEvent, whose "calcularDatos" case runs
 * CalculaDatos to recompute the start and end dates. CalculaDatos hands weekly patterns to
 * CalculaDia and "nth weekday" monthly patterns to CalculaDiaMensual. On save, ActualizaObjDatos
 * copies the controls into the RESERVA and calls CalculaDatos(true) so that AgregarRepeticion
 * rebuilds the RESERVA_REPETICION list. The reservation is then validated and a startup script
 * closes the parent's modal.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Configuration;
using System.Data.Linq;
using RALVAVEX.GRSalas.BC;
using Ralsara.ExceptionManagement;
using Ralsara.LOG;
using System.Globalization;
using System.Threading;
using RALVAVEX.DTO;
using RALVAVEX.GraphService.dto;

/// <summary>
/// IRequiresSessionState gives the page read/write session access, which every method here needs
/// because the RESERVA is read from and written back to session on each step.
/// </summary>
public class Periodicidad : PageBase, System.Web.SessionState.IRequiresSessionState
{
	/// <summary>
	/// Date format for the jQuery date picker, chosen in InicializarCampos from the culture's short
	/// date pattern; it keeps this initial value until that method runs.
	/// </summary>
	private string formatoFechaDTPicker = "dd/MM/yyyy";

	#region CONTROLES
	/// <summary>
	/// Server controls bound from the markup by ID; the Includes_* user controls expose nullable
	/// values (Numero, Hora, Fecha), so code that calls .Value on them throws when the box is
	/// empty.
	/// </summary>
	protected Includes_Toolbar ToolbarEdicion;
	protected Includes_Controles_RalsaraHora txtHoraInicio;
	protected Includes_Controles_RalsaraHora txtHoraFin;
	protected DropDownList cboFrecuencia;
	protected Includes_Controles_RalsaraNumerico txtIntervaloDias;
	protected HtmlGenericControl divDiario;
	protected Includes_Controles_RalsaraNumerico txtIntervaloSemanas;
	protected CheckBox chkLunes;
	protected CheckBox chkMartes;
	protected CheckBox chkMiercoles;
	protected CheckBox chkJueves;
	protected CheckBox chkViernes;
	protected CheckBox chkSabado;
	protected CheckBox chkDomingo;
	protected HtmlGenericControl divSemanal;
	protected RadioButton rdbMensualOpcion1;
	/// <summary>
	/// Day of month for monthly option 1 ("day N every M months"); its month interval is
	/// txtIntervaloMesesElDia.
	/// </summary>
	protected Includes_Controles_RalsaraNumerico txtDiaMes;
	protected Includes_Controles_RalsaraNumerico txtIntervaloMesesElDia;
	protected RadioButton rdbMensualOpcion2;
	protected DropDownList cboOrdenMes;
	protected DropDownList cboDiasSemana;
	/// <summary>
	/// Month interval for monthly option 2 ("nth weekday every M months"), kept separate from
	/// txtIntervaloMesesElDia, which serves option 1.
	/// </summary>
	protected Includes_Controles_RalsaraNumerico txtInteravaloMeses;
	protected HtmlGenericControl divMensual;
	protected Includes_DatePickerJQ dpFechaInicio;
	protected Includes_Controles_RalsaraNumerico txtNumeroRepeticiones;
	protected Includes_Controles_RalsaraTexto txtFechaFin;
	#endregion //CONTROLES

	#region PROPIEDADES
	/// <summary>
	/// Strongly typed access to the profile of the current request.
	/// </summary>
	protected System.Web.Profile.DefaultProfile Profile
	{
		get { return ((System.Web.Profile.DefaultProfile)Context.Profile); }
	}

	/// <summary>
	/// The running HttpApplication cast to the site's Global class.
	/// </summary>
	protected Global ApplicationInstance
	{
		get {	return (Global)Context.ApplicationInstance; }
	}
	#endregion //PROPIEDADES

	#region EVENTOS
	/// <summary>
	/// PreInit is the last stage at which Page.Theme may be set; if the "theme" appSettings key is
	/// missing, AppSettings returns null and ToString throws.
	/// </summary>
	protected void Page_PreInit(object sender, EventArgs e)
	{
		//Cargar el tema con el que se ha de visualizar la página por defecto
		Page.Theme = ConfigurationManager.AppSettings["theme"].ToString();
	}

	protected void Page_Load(object sender, EventArgs e)
	{
        // Runs on every request, postbacks included, so resource strings used later (such as the
        // weekend confirmation text) come out in the session language.
        Resources.Resource.Culture = new System.Globalization.CultureInfo(Session["IDIOMA"].ToString());
        // Dispatches before the IsPostBack check, so a posted event is handled on every load; on a
        // plain GET both request values are null, and a null target matches no case in the switch.
        ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);
		// Controls are only filled on the first load; on postbacks their values come back from
		// view state and must not be overwritten.
		if (!Page.IsPostBack)
		{
			//Inicializar los campos
			InicializarCampos();
			
			//Cargar los datos
			BuscarDatos();

            // Every input that changes the computed dates gets the same client handler pair, so an
            // edit recalculates at once; checkboxes use onclick because that fires as soon as the
            // box is toggled.
            dpFechaInicio.TextBoxResultado.Attributes.Add("onchange", "CalcularDatos();");
            txtIntervaloDias.txtNumero.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");
            txtIntervaloSemanas.txtNumero.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");
            txtInteravaloMeses.txtNumero.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");
            txtNumeroRepeticiones.txtNumero.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");
            txtDiaMes.txtNumero.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");
            txtIntervaloMesesElDia.txtNumero.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");
            cboOrdenMes.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");
            cboDiasSemana.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");
            chkDomingo.Attributes.Add("onclick", "ValorDefecto(this);CalcularDatos();");
            chkLunes.Attributes.Add("onclick", "ValorDefecto(this);CalcularDatos();");
            chkMartes.Attributes.Add("onclick", "ValorDefecto(this);CalcularDatos();");
            chkMiercoles.Attributes.Add("onclick", "ValorDefecto(this);CalcularDatos();");
            chkJueves.Attributes.Add("onclick", "ValorDefecto(this);CalcularDatos();");
            chkViernes.Attributes.Add("onclick", "ValorDefecto(this);CalcularDatos();");
            chkSabado.Attributes.Add("onclick", "ValorDefecto(this);CalcularDatos();");
		}
	}
	#endregion //EVENTOS

	#region METODOS
	#region INICIALIZAR
	/// <summary>
	/// Inicializar los datos de los controles de la página
	/// </summary>
	private void InicializarCampos()
	{
		// Sets the thread cultures and the picker format, and hides the booking buttons of the
		// shared toolbar; it must run before BuscarDatos so the dates written there use the
		// session culture.
		try
		{
            System.Globalization.CultureInfo x = new System.Globalization.CultureInfo(Session["IDIOMA"].ToString());
			// CreateSpecificCulture turns a neutral code such as "es" into a specific culture,
			// which formatting with CurrentCulture requires.
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(Session["IDIOMA"].ToString());
			System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Session["IDIOMA"].ToString());
			// The UI culture's short date pattern decides whether the picker is month-first or
			// day-first.
			formatoFecha = System.Threading.Thread.CurrentThread.CurrentUICulture.DateTimeFormat.ShortDatePattern.ToString();
            // Each month-first pattern listed (for example "M/d/yyyy" in en-US) maps to
            // "mm/dd/yyyy" in jQuery UI notation, where lowercase mm is the two-digit month; any
            // other pattern, such as "dd/MM/yyyy", falls to the day-first default.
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
			// This page edits only the recurrence, so the toolbar's booking link and button are
			// hidden.
			this.ToolbarEdicion.LinkReservar.Visible=false;
			this.ToolbarEdicion.BotonReservar.Visible=false;
		}
		catch (System.Exception ex)
		{
			// Rethrows a plain Exception that carries only the message, so the original type
			// (including BusinessException) and its stack trace do not reach the caller.
			throw new Exception(ex.Message);
		}
	}
	#endregion //INICIALIZAR

	#region EJECUCION
	/// <summary>
	/// Runs the server action named by the client-posted target; eventArg is not read by any case.
	/// </summary>
	public void ExecuteEvent(String eventTarget, String eventArg)
	{
		try
		{
			// A null target also passes this test, but a switch on a null string matches no case,
			// so nothing runs.
			if (eventTarget != string.Empty)
			{
				switch (eventTarget)
				{
					case "calcularDatos":
                        // Preview only: dates and controls are recomputed without building the
                        // repetition list.
                        CalculaDatos(false);
						break;
					// The confirmation script emitted by GrabaDatos calls a client GuardarSalir
					// function. This case saves and validates again without repeating the weekend
					// check, so the user's acceptance is honored.
					case "GuardarSalir":		//GUARDAR - SALIR
						//Construir el objeto con la información de la página
						RESERVA objReserva = (RESERVA)GetSessionObject("RESERVA");
						// Besides copying the controls, this also calls CalculaDatos(true), so the
						// repetition list is rebuilt before Validar runs.
						ActualizaObjDatos(objReserva);
						//Grabar datos y comprobar si los datos son correctos
						if (objReserva.Validar(false, null))
                        {
                            //Salir de la página
                            Salir(true);
                        }
						break;
				}
			}
		}
		catch (BusinessException be)
		{
			// Business rule failures are shown to the user through MostrarMensajeError instead of
			// ending the request.
			this.MostrarMensajeError(be.Message, "605", "405");
		}
		catch (Exception ex)
		{
			throw new Exception(ex.Message);
		}
	}
	#endregion //EJECUCION

	#region BUSCAR DATOS
	/// <summary>
	/// Fills the controls from the session RESERVA. When the reservation is new (ID_RESERVA == -1)
	/// and its DTO has not been marked actualizado by GrabaDatos, values come from the DTO's
	/// recurrence pattern instead.
	/// </summary>
	private void BuscarDatos()
	{
        RESERVA objReserva = (RESERVA)GetSessionObject("RESERVA");
        ReservasDTO objReservaOutlook = (ReservasDTO)GetSessionObject("RESERVADTO");
        //Obtener el objeto
        if (objReservaOutlook == null)
        {
            // An empty DTO lets the later actualizado checks run when no DTO is in session.
            objReservaOutlook = new ReservasDTO();
        }
        // With no RESERVA in session, every control keeps the value it has in the markup.
        if (objReserva != null)
        {
            // MinValue serves as the "not set" marker for times and dates, so unset values leave
            // the control untouched.
            if (objReserva.HORA_INI != TimeSpan.MinValue)
            {
                this.txtHoraInicio.Hora = objReserva.HORA_INI;
            }
            if (objReserva.HORA_FIN != TimeSpan.MinValue)
            {
                this.txtHoraFin.Hora = objReserva.HORA_FIN;
            }
            if (objReserva.FECHA_FIN != DateTime.MinValue)
            {
                // Written with the current culture set in InicializarCampos; ActualizaObjDatos
                // reads it back with DateTime.Parse in that same culture.
                this.txtFechaFin.Text = objReserva.FECHA_FIN.ToShortDateString();
            }
            if (objReserva.FECHA_INI != DateTime.MinValue)
            {
                this.dpFechaInicio.Fecha = objReserva.FECHA_INI.Date;
            }
            if (objReserva.REPETICIONES != null)
            {
                // A new reservation whose DTO has not been saved from this page yet takes the
                // repetition count from the DTO pattern.
                if (objReserva.ID_RESERVA == -1 && objReservaOutlook.actualizado == false)
                {
                    this.txtNumeroRepeticiones.Numero = objReservaOutlook.patronRecurrencia.numeroRepeticiones;
                }
                else
                {
                    // Converts the nullable stored value to int by way of its string form.
                    this.txtNumeroRepeticiones.Numero = int.Parse(objReserva.REPETICIONES.Value.ToString());
                }
            }
            else
            {
                // Without a stored count, the pattern defaults to a single occurrence.
                this.txtNumeroRepeticiones.Numero = 1;
            }
            if (objReserva.TIPO_FRECUENCIA != null)
            {
                // Maps the DTO's pattern letters to this page's combo values: "W" becomes "S"
                // (weekly), "D" and "M" stay the same, and any other letter keeps the "D" default.
                if (objReserva.ID_RESERVA == -1 && objReservaOutlook.actualizado == false) {
                    string frecuencia = "D";
                    switch (objReservaOutlook.patronRecurrencia.tipo)
                    {
                        case "D" :
                            frecuencia = "D";
                            break;
                        case "W":
                            frecuencia = "S";
                            break;
                        case "M" :
                            frecuencia = "M";
                            break;
                    }
                    this.cboFrecuencia.SelectedValue = frecuencia;
                }
                else
                {
                    this.cboFrecuencia.SelectedValue = objReserva.TIPO_FRECUENCIA.Value.ToString();
                }
                // The matching panel is made visible before its fields are filled.
                CargarCamposFrecuencia();
                // ToUpper makes the case labels match whichever letter case the combo values use.
                switch (this.cboFrecuencia.SelectedValue.ToUpper())
                {
                    case "D":
                        if (objReserva.INTERVALO != null)
                        {
                            // Daily takes its interval only from the RESERVA, even when the DTO
                            // supplies the frequency.
                            this.txtIntervaloDias.Numero = int.Parse(objReserva.INTERVALO.Value.ToString());
                        }
                        else
                        {
                            this.txtIntervaloDias.Numero = 1;
                        }
                        // A daily pattern clears the weekday boxes and resets the day of month, so
                        // the hidden panels hold neutral values when the user switches frequency.
                        this.chkDomingo.Checked = false;
                        this.chkJueves.Checked = false;
                        this.chkLunes.Checked = false;
                        this.chkMartes.Checked = false;
                        this.chkMiercoles.Checked = false;
                        this.chkSabado.Checked = false;
                        this.chkViernes.Checked = false;
                        this.txtDiaMes.Numero = 1;
                        break;
                    case "S":
                        if (objReserva.INTERVALO != null)
                        {
                            if (objReserva.ID_RESERVA == -1 && objReservaOutlook.actualizado == false)
                            {
                                // New DTO-backed reservations take the week interval from the DTO,
                                // but only when the RESERVA already has an INTERVALO.
                                this.txtIntervaloSemanas.Numero = objReservaOutlook.patronRecurrencia.interval;
                            }
                            else {
                                this.txtIntervaloSemanas.Numero = int.Parse(objReserva.INTERVALO.Value.ToString());
                            }
                        }
                        else
                        {
                            this.txtIntervaloSemanas.Numero = 1;
                        }
                        if (objReserva.ID_RESERVA == -1 && objReservaOutlook.actualizado == false)
                        {
                            if (objReservaOutlook.patronRecurrencia.daysOfWeek != null)
                            {
                                // The DTO lists weekdays as English day names; each name found
                                // ticks its checkbox, and unknown names are ignored.
                                for(int i = 0 ; i < objReservaOutlook.patronRecurrencia.daysOfWeek.Count ; i ++)
                                {
                                    string day = objReservaOutlook.patronRecurrencia.daysOfWeek[i];
                                    switch (day)
                                    {
                                        case "Monday" :
                                            this.chkLunes.Checked = true;
                                            break;
                                        case "Tuesday":
                                            this.chkMartes.Checked = true;
                                            break;
                                        case "Wednesday" :
                                            this.chkMiercoles.Checked = true;
                                            break;
                                        case "Thursday" :
                                        // Both spellings tick the Thursday box.
                                        case "Thrusday" :
                                            this.chkJueves.Checked = true;
                                            break;
                                        case "Friday" :
                                            this.chkViernes.Checked = true;
                                            break;
                                        case "Saturday" :
                                            this.chkSabado.Checked = true;
                                            break;
                                        case "Sunday" :
                                            this.chkDomingo.Checked = true;
                                            break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Each stored flag is applied only when it has a value; a null flag
                            // leaves that checkbox as it is.
                            if (objReserva.DIAS_SEMANA_SU != null)
                            {
                                this.chkDomingo.Checked = objReserva.DIAS_SEMANA_SU.Value;
                            }
                            if (objReserva.DIAS_SEMANA_TH != null)
                            {
                                this.chkJueves.Checked = objReserva.DIAS_SEMANA_TH.Value;
                            }
                            if (objReserva.DIAS_SEMANA_MO != null)
                            {
                                this.chkLunes.Checked = objReserva.DIAS_SEMANA_MO.Value;
                            }
                            if (objReserva.DIAS_SEMANA_TU != null)
                            {
                                this.chkMartes.Checked = objReserva.DIAS_SEMANA_TU.Value;
                            }
                            if (objReserva.DIAS_SEMANA_WE != null)
                            {
                                this.chkMiercoles.Checked = objReserva.DIAS_SEMANA_WE.Value;
                            }
                            if (objReserva.DIAS_SEMANA_SA != null)
                            {
                                this.chkSabado.Checked = objReserva.DIAS_SEMANA_SA.Value;
                            }
                            if (objReserva.DIAS_SEMANA_FR != null)
                            {
                                this.chkViernes.Checked = objReserva.DIAS_SEMANA_FR.Value;
                            }
                        }
                        this.txtDiaMes.Numero = 1;
                        break;
                    case "M":
                        // A stored ORDEN_MES selects option 2 (nth weekday of the month);
                        // otherwise option 1 (fixed day of the month) is used.
                        if (objReserva.ORDEN_MES != null)	//MENSUAL
                        {
                            this.rdbMensualOpcion2.Checked = true;
                            this.rdbMensualOpcion1.Checked = false;
                            if (objReserva.INTERVALO != null)
                            {
                                this.txtInteravaloMeses.Numero = int.Parse(objReserva.INTERVALO.Value.ToString());
                            }
                            else
                            {
                                this.txtInteravaloMeses.Numero = 1;
                            }
                            // The interval box of the unused option is reset to 1 so that it holds
                            // a valid number if the user switches option.
                            this.txtIntervaloMesesElDia.Numero = 1;
                            if (objReserva.ORDEN_MES != null)
                            {
                                // ActualizaObjDatos stores -1 for combo values above 4, so this
                                // can set the combo to "-1".
                                this.cboOrdenMes.SelectedValue = objReserva.ORDEN_MES.Value.ToString();
                            }
                        }
                        else
                        {
                            this.rdbMensualOpcion2.Checked = false;
                            this.rdbMensualOpcion1.Checked = true;

                                if (objReserva.ID_RESERVA == -1 && objReservaOutlook.actualizado == false)
                                {
                                    // In the DTO, zero means the value was not supplied, so the
                                    // control keeps its current value (day) or falls back to 1
                                    // (interval).
                                    if (objReservaOutlook.patronRecurrencia.DiaMes != 0)
                                    {
                                        this.txtDiaMes.Numero = objReservaOutlook.patronRecurrencia.DiaMes;
                                    }
                                    if (objReservaOutlook.patronRecurrencia.interval != 0)
                                    {
                                        this.txtIntervaloMesesElDia.Numero = objReservaOutlook.patronRecurrencia.interval;
                                    }
                                    else
                                    {
                                        this.txtIntervaloMesesElDia.Numero = 1;
                                    }
                                }
                                else 
                                {
                                    if (objReserva.DIA_MES != null)
                                    {
                                        this.txtDiaMes.Numero = int.Parse(objReserva.DIA_MES.Value.ToString());
                                    }
                                    if (objReserva.INTERVALO != null)
                                    {
                                        this.txtIntervaloMesesElDia.Numero = int.Parse(objReserva.INTERVALO.Value.ToString());
                                    }
                                    else
                                    {
                                        this.txtIntervaloMesesElDia.Numero = 1;
                                    }
                                }
                            // Resets the interval of the unused option 2 so it holds a valid
                            // number.
                            this.txtInteravaloMeses.Numero = 1;
                        }
                        // Monthly patterns do not use weekday boxes, so all of them are cleared.
                        this.chkDomingo.Checked = false;
                        this.chkJueves.Checked = false;
                        this.chkLunes.Checked = false;
                        this.chkMartes.Checked = false;
                        this.chkMiercoles.Checked = false;
                        this.chkSabado.Checked = false;
                        this.chkViernes.Checked = false;
                        break;
                }
            }
        }
	}
	#endregion //BUSCAR DATOS

	#region CALCULAR FECHAS
    /// <summary>
    /// Recomputes the start and end dates shown for the selected frequency and writes the session
    /// RESERVA back at the end. With guardarRepeticiones true (from ActualizaObjDatos) it also
    /// builds one RESERVA_REPETICION per occurrence; with false (preview from ExecuteEvent or the
    /// frequency combo) it only updates the controls.
    /// </summary>
    private void CalculaDatos(bool guardarRepeticiones)
    {
        try
        {
            RESERVA objReserva = (RESERVA)GetSessionObject("RESERVA");
            // The list is cleared first, so repeated calculations never pile up occurrences.
            objReserva.RESERVA_REPETICION = null;
            DateTime? dtValue = dpFechaInicio.Fecha;
            int dtInterval = 1;
            int dtNumber = 1;
            // Without a start date nothing is calculated, but the cleared RESERVA is still stored.
            if (dtValue != null)
            {
                switch (cboFrecuencia.SelectedValue.ToLower())
                {
                    #region DIARIO
                    case "d":
                        // Numero.Value throws when the box is empty; the exception is rethrown as
                        // a plain Exception by the catch below.
                        dtInterval = int.Parse(txtIntervaloDias.Numero.Value.ToString());
                        dtNumber = int.Parse(txtNumeroRepeticiones.Numero.Value.ToString());
                        DateTime fecha = dtValue.Value;
                        // Example: start on the 10th, interval 2, 3 repetitions adds the 10th,
                        // 12th and 14th; dtValue keeps the first date.
                        for (int i = 0 ; i < dtNumber ; i ++)
                        {
                            if (i == 0)
                            { 
                                dtValue = fecha;
                            }
                            if (guardarRepeticiones == true)
                            {
                                this.AgregarRepeticion(fecha);
                            }
                            fecha = fecha.AddDays(dtInterval);
                        }
                        // One repetition at interval 1 ends on the start date itself.
                        if (dtNumber == 1 && dtInterval == 1)
                        {
                            this.txtFechaFin.Text = dtValue.Value.ToShortDateString();
                        }
                        else
                        {
                            DateTime fechaFin = dtValue.Value;
                            fechaFin.AddDays(dtInterval * (dtNumber - 1));
                            // End = start + interval × (count − 1); for the example above, 10 + 2
                            // × 2 = the 14th.
                            this.txtFechaFin.Text = fechaFin.AddDays(dtInterval * (dtNumber - 1)).ToShortDateString();
                        }
                        this.dpFechaInicio.TextBoxResultado.Text = dtValue.Value.ToShortDateString();
                        // The start date is rebuilt from year, month and day, so any time part is
                        // dropped.
                        this.dpFechaInicio.Fecha = new DateTime(dtValue.Value.Year, int.Parse(dtValue.Value.Month.ToString("00")), int.Parse(dtValue.Value.Day.ToString("00")));
                        break;
                    #endregion

                    #region SEMANAL
                    case "s":
                        // In this branch dtNumber still holds its initial 1 and is not read from
                        // the repetition box, so control goes to CalculaDia, which reads the count
                        // itself.
                        if (dtNumber > 0)
                        {
                            // The checkboxes are rotated so that the first argument is the start
                            // date's weekday; CalculaDia offsets the k-th box by k−1 days.
                            // Example: for a Wednesday start, chkMiercoles gets offset 0,
                            // chkJueves 1, and so on round to chkMartes at offset 6.
                            switch (dtValue.Value.DayOfWeek)
                            {
                                case DayOfWeek.Monday:
                                    CalculaDia(chkLunes, chkMartes, chkMiercoles, chkJueves, chkViernes, chkSabado, chkDomingo, guardarRepeticiones);
                                    break;
                                case DayOfWeek.Tuesday:
                                    CalculaDia(chkMartes, chkMiercoles, chkJueves, chkViernes, chkSabado, chkDomingo, chkLunes, guardarRepeticiones);
                                    break;
                                case DayOfWeek.Wednesday:
                                    CalculaDia(chkMiercoles, chkJueves, chkViernes, chkSabado, chkDomingo, chkLunes, chkMartes, guardarRepeticiones);
                                    break;
                                case DayOfWeek.Thursday:
                                    CalculaDia(chkJueves, chkViernes, chkSabado, chkDomingo, chkLunes, chkMartes, chkMiercoles, guardarRepeticiones);
                                    break;
                                case DayOfWeek.Friday:
                                    CalculaDia(chkViernes, chkSabado, chkDomingo, chkLunes, chkMartes, chkMiercoles, chkJueves, guardarRepeticiones);
                                    break;
                                case DayOfWeek.Saturday:
                                    CalculaDia(chkSabado, chkDomingo, chkLunes, chkMartes, chkMiercoles, chkJueves, chkViernes, guardarRepeticiones);
                                    break;
                                case DayOfWeek.Sunday:
                                    CalculaDia(chkDomingo, chkLunes, chkMartes, chkMiercoles, chkJueves, chkViernes, chkSabado, guardarRepeticiones);
                                    break;
                            }
                        }
                        else
                        {
                            this.txtFechaFin.Text = dtValue.Value.ToShortDateString();
                        }
                        break;
                    #endregion

                    #region MENSUAL
                    case "m":
                        // Option 1: the same day number every dtInterval months.
                        if (rdbMensualOpcion1.Checked == true)	//TODAS LAS VECES DETERMINADAS MESES
                        {
                            // If either box is empty nothing is calculated, and the previous end
                            // date stays on screen.
                            if (txtDiaMes.Numero != null && txtIntervaloMesesElDia.Numero != null)
                            {
                                int dia = int.Parse(txtDiaMes.Numero.Value.ToString());
                                dtInterval = int.Parse(txtIntervaloMesesElDia.Numero.Value.ToString());
                                dtNumber = int.Parse(txtNumeroRepeticiones.Numero.Value.ToString());
                                // The start day decides whether the chosen day is still ahead in
                                // the start month.
                                int cont = dtValue.Value.Day;
                                // Days past the month's end are clamped: day 31 with a February
                                // 2024 start gives the 29th.
                                DateTime fechaDiaMes = new DateTime(dtValue.Value.Year, dtValue.Value.Month, Math.Min(dia, DateTime.DaysInMonth(dtValue.Value.Year, dtValue.Value.Month)));
                                int continua = 0;
                                for(int i = 0 ; i < dtNumber ; i ++)
                                {
                                    // The first occurrence stays in the start month only if the
                                    // chosen day is not before the start day; otherwise every
                                    // occurrence, the first included, moves on by the interval.
                                    // Example: start 20 March, day 15, interval 1, 2 repetitions
                                    // gives 15 April and 15 May, while day 25 gives 25 March and
                                    // 25 April.
                                    if (dia >= cont && continua == 0)
                                    {
                                        dtValue = fechaDiaMes;
                                    }
                                    else
                                    {
                                        fechaDiaMes = fechaDiaMes.AddMonths(dtInterval);
                                        // AddMonths clamps on its own, so after a short month the
                                        // wanted day must be restored. Example: day 31, 31 January
                                        // 2024 + 1 month = 29 February, + 1 month = 29 March,
                                        // which this line turns back into 31 March.
                                        fechaDiaMes = new DateTime(fechaDiaMes.Year, fechaDiaMes.Month, Math.Min(dia, DateTime.DaysInMonth(fechaDiaMes.Year, fechaDiaMes.Month)));
                                        dtValue = fechaDiaMes;
                                    }
                                    if (guardarRepeticiones == true)
                                    {
                                        AgregarRepeticion(dtValue.Value);
                                    }
                                    // The first occurrence becomes the displayed start date, so a
                                    // start before the chosen day snaps forward to it.
                                    if (continua == 0)
                                    {
                                        dpFechaInicio.TextBoxResultado.Text = fechaDiaMes.ToShortDateString();
                                        dpFechaInicio.Fecha = new DateTime(fechaDiaMes.Year, int.Parse(fechaDiaMes.Month.ToString("00")), int.Parse(fechaDiaMes.Day.ToString("00")));
                                    }
                                    continua += 1;
                                }
                                // dtValue now holds the last occurrence, which becomes the end
                                // date.
                                this.txtFechaFin.Text = dtValue.Value.ToShortDateString();
                            }
                        }
                        else if (rdbMensualOpcion2.Checked == true)	//EL DIA DEL MES DETERMINADO
                        {
                            // Option 2 reads the picker's Fecha.Value, which throws if the picker
                            // is empty.
                            CalculaDiaMensual(dpFechaInicio.Fecha.Value, guardarRepeticiones);
                        }
                        break;
                    #endregion
                }
            }
            // Stores the reservation whose repetition list was cleared at the top of this method.
            SetSessionObject("RESERVA", objReserva);
        }
        catch (System.Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Appends one occurrence on the given date to the session RESERVA's repetition list and writes
    /// the reservation back to session. It uses the current hour controls, the reservation's ID and
    /// room, and the next sequence number.
    /// </summary>
    private void AgregarRepeticion(DateTime fecha)
    {
        try
        {
            RESERVA objReserva = (RESERVA)GetSessionObject("RESERVA");
            int contadorRepeticiones = 1;
            // IDs are numbered from 1 in the order occurrences are added: an empty or null list
            // gives 1, a list of 3 gives 4.
            if (objReserva.RESERVA_REPETICION != null && objReserva.RESERVA_REPETICION.Count > 0)
            {
                contadorRepeticiones = objReserva.RESERVA_REPETICION.Count + 1;
            }
            RESERVA_REPETICION objReservaRepeticion = new RESERVA_REPETICION();
            objReservaRepeticion.FECHA = fecha;
            // Empty hour controls leave that hour at the occurrence's default.
            if (txtHoraInicio.Hora.HasValue)
            {
                objReservaRepeticion.HORA_INI = txtHoraInicio.Hora.Value;
            }
            if (txtHoraFin.Hora.HasValue)
            {
                objReservaRepeticion.HORA_FIN = txtHoraFin.Hora.Value;
            }
            objReservaRepeticion.ID_RESERVA = objReserva.ID_RESERVA;
            objReservaRepeticion.ID_REPETICION = contadorRepeticiones;
            objReservaRepeticion.ID_SALA = objReserva.ID_SALA;
            // Each new occurrence starts with ESTADO 'P'.
            objReservaRepeticion.ESTADO = char.Parse("P");
            objReserva.RESERVA_REPETICION.Add(objReservaRepeticion);
            SetSessionObject("RESERVA", objReserva);
        }
        catch (System.Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Builds the "nth weekday every interval months" pattern. For each repetition it scans one
    /// month day by day for the weekday chosen in cboDiasSemana and stops at the ordenMes-th match,
    /// or at the last match when ordenMes is negative. If the first match falls before fechaInicio,
    /// the whole calculation restarts from the first of a later month by a recursive call.
    /// </summary>
    private void CalculaDiaMensual(DateTime fechaInicio, bool guardarRepeticiones)
    {
        try
        {
            DateTime fecha = fechaInicio;

            int numeroreps = 1;
            int interval = 1;
            // A negative ordenMes means "last"; no positive day count can equal it, so the scan
            // runs to the month's end and stops on the last matching weekday.
            int ordenMes = int.Parse(cboOrdenMes.SelectedValue);
            string diaSemana = cboDiasSemana.SelectedValue;
            interval = int.Parse(txtInteravaloMeses.Numero.Value.ToString());
            numeroreps = int.Parse(txtNumeroRepeticiones.Numero.Value.ToString());
            bool cambioMesPrincipio = false;

            // Scanning starts at day 1 so that matches are counted from the start of the month.
            fecha = new DateTime(fecha.Year, fecha.Month, 1);
            DateTime? fechaInicioValue = null;
            for (int i = 0; i < numeroreps; i++)
            {
                int contDias = 1;
                if (i > 0)
                {
                    // Moves by interval months; only year and month matter afterwards, because the
                    // scan rebuilds each date from day 1, whatever day fecha held.
                    fecha = fecha.AddMonths(1 + (interval - 1));
                }
                // Set when the wanted match is found, or when a restart is needed; it ends the day
                // scan.
                bool fin = false;
                for (int j = 1 ; j <= DateTime.DaysInMonth(fecha.Year, fecha.Month) ; j ++)
                {
                    DateTime fechaActual = new DateTime(fecha.Year, fecha.Month, j);
                    //Es el día de la semana de orden ordenMes del mes (o el último), el que se compara con la fecha de inicio
                    bool diaElegido = ordenMes < 0 ? j + 7 > DateTime.DaysInMonth(fecha.Year, fecha.Month) : (j - 1) / 7 + 1 == ordenMes;
                    // The combo values 1 to 7 stand for Monday to Sunday, as the case comments
                    // show.
                    switch (int.Parse(diaSemana))
                    {
                        case 1:	//Lunes
                            if (fechaActual.DayOfWeek == DayOfWeek.Monday)
                            {
                                // fecha follows each matching weekday, so when the scan ends it
                                // holds the nth (or last) match.
                                fecha = new DateTime(fecha.Year, fecha.Month, j);
                                if (i == 0 && fechaInicioValue == null && diaElegido)
                                {
                                    fechaInicioValue = fecha;
                                    // If the first candidate falls before the requested start,
                                    // this month is abandoned and a restart is flagged.
                                    if (fechaInicioValue < fechaInicio)
                                    {
                                        cambioMesPrincipio = true;
                                        fin = true;
                                        break;
                                    }
                                }
                                // contDias counts matching weekdays seen so far in this month;
                                // reaching ordenMes completes the search.
                                if (contDias == ordenMes)
                                {
                                    fin = true;
                                }
                                else
                                {
                                    contDias ++;
                                }
                                // Records the chosen weekday on the session reservation, which is
                                // fetched, changed and written back each time it is flagged.
                                RESERVA reserva = (RESERVA)GetSessionObject("RESERVA");
                                reserva.DIAS_SEMANA_MO = true;
                                SetSessionObject("RESERVA", reserva);
                            }
                            break;
                        case 2:	//Martes
                            if (fechaActual.DayOfWeek == DayOfWeek.Tuesday)
                            {
                                if (contDias == ordenMes)
                                {
                                    fin = true;
                                }
                                else
                                {
                                    contDias ++;
                                }
                                // In the Tuesday to Sunday cases the count is updated before the
                                // start-date check; in the Monday case it comes after.
                                fecha = new DateTime(fecha.Year, fecha.Month, j);
                                if (i == 0 && fechaInicioValue == null && diaElegido)
                                {
                                    fechaInicioValue = fecha;
                                    if (fechaInicioValue < fechaInicio)
                                    {
                                        cambioMesPrincipio = true;
                                        fin = true;
                                        break;
                                    }
                                }
                                RESERVA reserva = (RESERVA)GetSessionObject("RESERVA");
                                reserva.DIAS_SEMANA_TU = true;
                                SetSessionObject("RESERVA", reserva);
                            }
                            break;
                        case 3:	//Miercoles
                            if (fechaActual.DayOfWeek == DayOfWeek.Wednesday)
                            {
                                if (contDias == ordenMes)
                                {
                                    fin = true;
                                }
                                else
                                {
                                    contDias ++;
                                }
                                fecha = new DateTime(fecha.Year, fecha.Month, j);
                                if (i == 0 && fechaInicioValue == null && diaElegido)
                                {
                                    fechaInicioValue = fecha;
                                    if (fechaInicioValue < fechaInicio)
                                    {
                                        cambioMesPrincipio = true;
                                        fin = true;
                                        break;
                                    }
                                }
                                RESERVA reserva = (RESERVA)GetSessionObject("RESERVA");
                                reserva.DIAS_SEMANA_WE = true;
                                SetSessionObject("RESERVA", reserva);
                            }
                            break;
                        case 4:	//Jueves
                            if (fechaActual.DayOfWeek == DayOfWeek.Thursday)
                            {
                                if (contDias == ordenMes)
                                {
                                    fin = true;
                                }
                                else
                                {
                                    contDias ++;
                                }
                                fecha = new DateTime(fecha.Year, fecha.Month, j);
                                if (i == 0 && fechaInicioValue == null && diaElegido)
                                {
                                    fechaInicioValue = fecha;
                                    if (fechaInicioValue < fechaInicio)
                                    {
                                        cambioMesPrincipio = true;
                                        fin = true;
                                        break;
                                    }
                                }
                                RESERVA reserva = (RESERVA)GetSessionObject("RESERVA");
                                reserva.DIAS_SEMANA_TH = true;
                                SetSessionObject("RESERVA", reserva);
                            }
                            break;
                        case 5:	//Viernes
                            if (fechaActual.DayOfWeek == DayOfWeek.Friday)
                            {
                                if (contDias == ordenMes)
                                {
                                    fin = true;
                                }
                                else
                                {
                                    contDias ++;
                                }
                                fecha = new DateTime(fecha.Year, fecha.Month, j);
                                if (i == 0 && fechaInicioValue == null && diaElegido)
                                {
                                    fechaInicioValue = fecha;
                                    if (fechaInicioValue < fechaInicio)
                                    {
                                        cambioMesPrincipio = true;
                                        fin = true;
                                        break;
                                    }
                                }
                                RESERVA reserva = (RESERVA)GetSessionObject("RESERVA");
                                reserva.DIAS_SEMANA_FR = true;
                                SetSessionObject("RESERVA", reserva);
                            }
                            break;
                        case 6:	//Sabado
                            if (fechaActual.DayOfWeek == DayOfWeek.Saturday)
                            {
                                if (contDias == ordenMes)
                                {
                                    fin = true;
                                }
                                else
                                {
                                    contDias ++;
                                }
                                fecha = new DateTime(fecha.Year, fecha.Month, j);
                                if (i == 0 && fechaInicioValue == null && diaElegido)
                                {
                                    fechaInicioValue = fecha;
                                    if (fechaInicioValue < fechaInicio)
                                    {
                                        cambioMesPrincipio = true;
                                        fin = true;
                                        break;
                                    }
                                }
                                RESERVA reserva = (RESERVA)GetSessionObject("RESERVA");
                                reserva.DIAS_SEMANA_SA = true;
                                SetSessionObject("RESERVA", reserva);
                            }
                            break;
                        case 7:	//Domingo
                            if (fechaActual.DayOfWeek == DayOfWeek.Sunday)
                            {
                                if (contDias == ordenMes)
                                {
                                    fin = true;
                                }
                                else
                                {
                                    contDias ++;
                                }
                                fecha = new DateTime(fecha.Year, fecha.Month, j);
                                if (i == 0 && fechaInicioValue == null && diaElegido)
                                {
                                    fechaInicioValue = fecha;
                                    if (fechaInicioValue < fechaInicio)
                                    {
                                        cambioMesPrincipio = true;
                                        fin = true;
                                        break;
                                    }
                                }
                                RESERVA reserva = (RESERVA)GetSessionObject("RESERVA");
                                reserva.DIAS_SEMANA_SU = true;
                                SetSessionObject("RESERVA", reserva);
                            }
                            break;
                    }
                    // Leaves the day loop once the match is found or a restart is flagged.
                    if (fin)
                    {
                        break;
                    }
                }
                // Once a restart is flagged, no month in this call is stored; the recursive call
                // below produces all occurrences.
                if(!cambioMesPrincipio)
                {
                    if (guardarRepeticiones == true)
                    {
                        this.AgregarRepeticion(fecha);
                    }
                }
            }
            // The last month's match is the end date; after a restart the recursive call
            // overwrites it.
            this.txtFechaFin.Text = fecha.ToShortDateString();
            // The first chosen-week match becomes the displayed start date, with any time part
            // dropped.
            if (fechaInicioValue != null)
            {
                dpFechaInicio.TextBoxResultado.Text = fechaInicioValue.Value.ToShortDateString();
                dpFechaInicio.Fecha = new DateTime(fechaInicioValue.Value.Year, int.Parse(fechaInicioValue.Value.Month.ToString("00")), int.Parse(fechaInicioValue.Value.Day.ToString("00")));
            }
            // Stores the chosen weekday in session under "DiaSemana".
            SetSessionObject("DiaSemana", diaSemana);
            if (cambioMesPrincipio == true)
            {
                // Restarts from the first of the month interval months after the requested start.
                // Example: start 20 May, second Tuesday 14 May falls before it, so with interval 1
                // the calculation reruns from 1 June. No day of a month comes before its first
                // day, so the recursion goes at most one level deep.
                DateTime inicio = fechaInicio.AddMonths(interval).Date;
                inicio = new DateTime(inicio.Year, inicio.Month, 1);
                CalculaDiaMensual(inicio, guardarRepeticiones);
            }
        }
        catch (System.Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
	#endregion //CALCULAR FECHAS

	#region CALCULA DIA
	/// <summary>
	/// Builds the weekly pattern from the start date. Week block n (contador) starts at start +
	/// (n−1)×7×intervalo days, and the k-th checkbox, counted from the start weekday, falls k−1
	/// days into the block. Example: Monday 3rd start, interval 2, 3 repetitions, Monday and
	/// Wednesday ticked gives the 3rd, 5th and 17th, and the end date is the 17th.
	/// </summary>
	private void CalculaDia(CheckBox primerDia, CheckBox segundoDia, CheckBox tercerDia, CheckBox cuartoDia, CheckBox quintoDia, CheckBox sextoDia, CheckBox septimoDia, bool guardarRepeticiones)
    {
        try
        {
            // Fecha.Value throws if the picker is empty; the catch rethrows it as a plain
            // Exception.
            DateTime? dtValue = dpFechaInicio.Fecha;
            DateTime fecha = dtValue.Value;
            int intervalo = int.Parse(txtIntervaloSemanas.Numero.Value.ToString());
            int numeroreps = int.Parse(txtNumeroRepeticiones.Numero.Value.ToString());
            // contador numbers the week blocks from 1; contReps counts the occurrences produced so
            // far.
            int contador = 1, contReps = 0;
            bool cambioMes = false;
            DateTime? fechaInicioValue = null;
            // At most numeroreps + 1 week blocks are visited; with no box ticked nothing is
            // produced, and the end date stays the start date.
            for (int j = 0 ; j <= numeroreps ; j++)
            {
                if (primerDia.Checked)
                {
                    if (contReps < numeroreps)
                    {
                        // Both branches give the same date in the first block, because (contador −
                        // 1) is 0 there.
                        if (contador > 1)
                        {
                            fecha = dtValue.Value.AddDays((contador - 1) * 7 * intervalo);
                            // Only the first block can set the displayed start date, so the
                            // earliest ticked day of the first week replaces it.
                            if (j == 0 && fechaInicioValue == null)
                            {
                                fechaInicioValue = fecha;
                            }
                        }
                        else
                        {
                            fecha = dtValue.Value.AddDays(((contador - 1) * 7));
                            if (j == 0 && fechaInicioValue == null)
                            {
                                fechaInicioValue = fecha;
                            }
                        }
                        // Occurrences are stored only on save; a preview only moves fecha forward.
                        if (guardarRepeticiones == true)
                        {
                            this.AgregarRepeticion(fecha);
                        }
                    }
                    else
                    {
                        // The count is already reached, so this ends the outer loop.
                        cambioMes = true;
                        break;
                    }
                    contReps += 1;
                    // When this day reaches the requested count, the break leaves the week loop
                    // directly, so later ticked days are skipped.
                    if (contReps + 1 > numeroreps)
                    {
                        cambioMes = true;
                        break;
                    }
                }
                if (segundoDia.Checked)
                {
                    if (contReps < numeroreps)
                    {
                        if (contador > 1)
                        {
                            fecha = dtValue.Value.AddDays((contador-1) * 7 * intervalo + 1);
                            if (j == 0 && fechaInicioValue == null)
                            {
                                fechaInicioValue = fecha;
                            }
                        }
                        else
                        {
                            fecha = dtValue.Value.AddDays(((contador - 1) * 7) + 1);
                            if (j == 0 && fechaInicioValue == null)
                            {
                                fechaInicioValue = fecha;
                            }
                        }
                        if (guardarRepeticiones == true)
                        {
                            this.AgregarRepeticion(fecha);
                        }
                    }
                    else
                    {
                        cambioMes = true;
                        break;
                    }
                    contReps += 1;
                    if (contReps + 1 > numeroreps)
                    {
                        cambioMes = true;
                        break;
                    }
                }
                if (tercerDia.Checked)
                {
                    if (contReps < numeroreps)
                    {
                        if (contador > 1)
                        {
                            fecha = dtValue.Value.AddDays((contador-1) * 7 * intervalo + 2);
                            if (j == 0 && fechaInicioValue == null)
                            {
                                fechaInicioValue = fecha;
                            }
                        }
                        else
                        {
                            fecha = dtValue.Value.AddDays(((contador - 1) * 7) +2);
                            if (j == 0 && fechaInicioValue == null)
                            {
                                fechaInicioValue = fecha;
                            }
                        }
                        if (guardarRepeticiones == true)
                        {
                            this.AgregarRepeticion(fecha);
                        }
                    }
                    else
                    {
                        cambioMes = true;
                        break;
                    }
                    contReps += 1;
                    if (contReps + 1 > numeroreps)
                    {
                        cambioMes = true;
                        break;
                    }
                }
                if (cuartoDia.Checked)
                {
                    if (contReps < numeroreps)
                    {
                        if (contador > 1)
                        {
                            fecha = dtValue.Value.AddDays((contador-1) * 7 * intervalo + 3);
                            if (j == 0 && fechaInicioValue == null)
                            {
                                fechaInicioValue = fecha;
                            }
                        }
                        else
                        {
                            fecha = dtValue.Value.AddDays(((contador - 1) * 7) + 3);
                            if (j == 0 && fechaInicioValue == null)
                            {
                                fechaInicioValue = fecha;
                            }
                        }
                        if (guardarRepeticiones == true)
                        {
                            this.AgregarRepeticion(fecha);
                        }
                    }
                    else
                    {
                        cambioMes = true;
                        break;
                    }
                    contReps += 1;
                    if (contReps + 1 > numeroreps)
                    {
                        cambioMes = true;
                        break;
                    }
                }
                if (quintoDia.Checked)
                {
                    if (contReps < numeroreps)
                    {
                        if (contador > 1)
                        {
                            fecha = dtValue.Value.AddDays((contador-1) * 7 * intervalo + 4);
                            if (j == 0 && fechaInicioValue == null)
                            {
                                fechaInicioValue = fecha;
                            }
                        }
                        else
                        {
                            fecha = dtValue.Value.AddDays(((contador - 1) * 7) + 4);
                            if (j == 0 && fechaInicioValue == null)
                            {
                                fechaInicioValue = fecha;
                            }
                        }
                        if (guardarRepeticiones == true)
                        {
                            this.AgregarRepeticion(fecha);
                        }
                    }
                    else
                    {
                        cambioMes = true;
                        break;
                    }
                    contReps += 1;
                    if (contReps + 1 > numeroreps)
                    {
                        cambioMes = true;
                        break;
                    }
                }
                if (sextoDia.Checked)
                {
                    if (contReps < numeroreps)
                    {
                        if (contador > 1)
                        {
                            fecha = dtValue.Value.AddDays((contador-1) * 7 * intervalo + 5);
                            if (j == 0 && fechaInicioValue == null)
                            {
                                fechaInicioValue = fecha;
                            }
                        }
                        else
                        {
                            fecha = dtValue.Value.AddDays(((contador - 1) * 7) + 5);
                            if (j == 0 && fechaInicioValue == null)
                            {
                                fechaInicioValue = fecha;
                            }
                        }
                        if (guardarRepeticiones == true)
                        {
                            this.AgregarRepeticion(fecha);
                        }
                    }
                    else
                    {
                        cambioMes = true;
                        break;
                    }
                    contReps += 1;
                    if (contReps + 1 > numeroreps)
                    {
                        cambioMes = true;
                        break;
                    }
                }
                if (septimoDia.Checked)
                {
                    if (contReps < numeroreps)
                    {
                        if (contador > 1)
                        {
                            fecha = dtValue.Value.AddDays((contador-1) * 7 * intervalo + 6);
                            if (j == 0 && fechaInicioValue == null)
                            {
                                fechaInicioValue = fecha;
                            }
                        }
                        else
                        {
                            fecha = dtValue.Value.AddDays(((contador - 1) * 7) + 6);
                            if (j == 0 && fechaInicioValue == null)
                            {
                                fechaInicioValue = fecha;
                            }
                        }
                        if (guardarRepeticiones == true)
                        {
                            this.AgregarRepeticion(fecha);
                        }
                    }
                    else
                    {
                        cambioMes = true;
                        break;
                    }
                    contReps += 1;
                    if (contReps + 1 > numeroreps)
                    {
                        cambioMes = true;
                        break;
                    }
                }
                // Moves on to the next week block, intervalo weeks later.
                contador = contador + 1;
                if (cambioMes == true)
                {
                    break;
                }
            }
            // fecha holds the last occurrence produced, which becomes the end date.
            this.txtFechaFin.Text = fecha.ToShortDateString();
            if (fechaInicioValue != null)
            {
                dpFechaInicio.TextBoxResultado.Text = fechaInicioValue.Value.ToShortDateString();
                dpFechaInicio.Fecha = new DateTime(fechaInicioValue.Value.Year, int.Parse(fechaInicioValue.Value.Month.ToString("00")), int.Parse(fechaInicioValue.Value.Day.ToString("00")));
            }
        }
        catch (System.Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
	#endregion //CALCULA DIA

	#region FRECUENCIA
	/// <summary>
	/// Switching frequency shows the matching panel and recalculates the preview from the controls'
	/// current values.
	/// </summary>
	protected void cboFrecuencia_SelectedIndexChanged(object sender, EventArgs e)
	{
		try
		{
			CargarCamposFrecuencia();
            CalculaDatos(false);
		}
		catch (System.Exception ex)
		{
			throw new Exception(ex.Message);
		}
	}

	/// <summary>
	/// Shows only the panel of the selected frequency; an unknown value leaves every panel's
	/// visibility as it was.
	/// </summary>
	private void CargarCamposFrecuencia()
	{
		try
		{
			switch (cboFrecuencia.SelectedValue.ToLower())
			{
				case "d":
					divDiario.Visible = true;
					divSemanal.Visible = false;
					divMensual.Visible = false;
					break;
				case "s":
					divDiario.Visible = false;
					divSemanal.Visible = true;
					divMensual.Visible = false;
					break;
				case "m":
					divDiario.Visible = false;
					divSemanal.Visible = false;
					divMensual.Visible = true;
					break;
			}
		}
		catch (System.Exception ex)
		{
			throw new Exception(ex.Message);
		}
	}
	#endregion //FRECUENCIA

	#region SALIR / GUARDAR
	/// <summary>
	/// Closes the modal without asking the parent page to refresh.
	/// </summary>
	protected void Salir_Click(object sender, EventArgs e)
	{
        Salir(false);
	}

    /// <summary>
    /// Registers a startup script that closes the parent window's modal; with actualizarDatos true
    /// it first calls the parent's ActualizarDatos. The 1 ms setTimeout runs the close after the
    /// page's scripts have loaded.
    /// </summary>
    private void Salir(bool actualizarDatos)
    {
        try
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\n<script language='javascript'>\n");
            sb.Append("function setMensaje() {");
            if (actualizarDatos == true)
            {
                sb.Append("  window.parent.ActualizarDatos();");
            }
            sb.Append("  window.parent.$.modal.close();");
            sb.Append("}");
            sb.Append("window.setTimeout('setMensaje()', 1);\n");
            sb.Append("</script>\n");
            // ScriptManager registration also emits the script on partial (async) postbacks.
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), ClientID + "_Cerrar", sb.ToString(), false);
        }
        catch (System.Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

	/// <summary>
	/// The save button goes through the weekend check; the "GuardarSalir" event goes straight to
	/// validation.
	/// </summary>
	protected void Guardar_Click(object sender, EventArgs e) 
	{
		GrabaDatos();
	}

	/// <summary>
	/// Marks the DTO as actualizado, copies the controls into the session RESERVA and checks for
	/// non-reservable weekend days. If any are found it asks the user to confirm; otherwise it
	/// validates and closes the modal. Only BusinessException is caught here; other exceptions
	/// propagate.
	/// </summary>
	private void GrabaDatos()
	{
		try
		{
			RESERVA objReserva = (RESERVA)GetSessionObject("RESERVA");
            ReservasDTO objOutlook = (ReservasDTO)GetSessionObject("RESERVADTO");
            if (objOutlook != null)
            {
                // Once set, BuscarDatos stops taking values from the DTO and uses the RESERVA.
                objOutlook.actualizado = true;
                this.SetSessionObject("RESERVADTO", objOutlook);
            }
			// Must run before the weekend check, because it rebuilds the repetition list that the
			// check looks at.
			ActualizaObjDatos(objReserva);
            bool incluyeFinDeSemana = false;
            // A non-empty result means some occurrences fall on non-reservable weekend days.
            StringBuilder dias = new StringBuilder(objReserva.ValidarFinesSemanaNoReservables(ref incluyeFinDeSemana));
            if (dias != null && dias.Length > 0)
            {
                StringBuilder sbMessage = new StringBuilder();
                sbMessage.Append("\n<script language='javascript'>\n");
                sbMessage.Append("function setMensaje() {");
                // Accepting the localized confirmation calls the client GuardarSalir, which leads
                // to the "GuardarSalir" case of ExecuteEvent; declining leaves the modal open.
                sbMessage.Append("  if(confirm('" + Resources.Resource.Val_PeriodicidadFinDeSemana + "')) {");
                sbMessage.Append("GuardarSalir();");
                sbMessage.Append("}");
                sbMessage.Append("}");
                sbMessage.Append("window.setTimeout('setMensaje()', 1);\n");
                sbMessage.Append("</script>\n");
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), ClientID + "_Cerrar", sbMessage.ToString(), false);
            }
            else
            {
                // The modal closes, and the parent refreshes, only when validation passes; a
                // failure surfaces as BusinessException.
                if (objReserva.Validar(false, null))
                {
                    Salir(true);
                }
            }
		}
        catch (BusinessException be)
        {
            MostrarMensajeError(be.Message, "605", "405");
        }
	}

	/// <summary>
	/// Copies the control values into obj, clears the fields that do not apply to the chosen
	/// frequency, then recomputes with guardarRepeticiones true so that the repetition list matches
	/// the saved pattern before obj goes back to session.
	/// </summary>
	private void ActualizaObjDatos(RESERVA obj)
	{
		try
		{
			if (txtHoraInicio.Hora.HasValue)
			{
				obj.HORA_INI = txtHoraInicio.Hora.Value;
			}
			if (txtHoraFin.Hora.HasValue)
			{
				obj.HORA_FIN = txtHoraFin.Hora.Value;
			}
            if (dpFechaInicio.Fecha.HasValue)
            {
                obj.FECHA_INI = dpFechaInicio.Fecha.Value;
            }
			// An empty end date leaves FECHA_FIN as it was.
			if (txtFechaFin.Text != string.Empty)
			{
				// Parses in the current culture, matching the ToShortDateString used to write the
				// box.
				obj.FECHA_FIN = DateTime.Parse(txtFechaFin.Text);
			}
			// char.Parse needs the combo value to be exactly one character, as with "D", "S" and
			// "M".
			obj.TIPO_FRECUENCIA = char.Parse(cboFrecuencia.SelectedValue);
			switch (cboFrecuencia.SelectedValue.ToUpper())
			{
				case "D":
					obj.INTERVALO = int.Parse(txtIntervaloDias.Numero.Value.ToString());
					// Weekday flags and monthly fields are nulled so a saved daily pattern carries
					// no leftover values from another frequency.
					obj.DIAS_SEMANA_FR = null;
					obj.DIAS_SEMANA_MO = null;
					obj.DIAS_SEMANA_SA = null;
					obj.DIAS_SEMANA_SU = null;
					obj.DIAS_SEMANA_TH = null;
					obj.DIAS_SEMANA_TU = null;
					obj.DIAS_SEMANA_WE = null;
					obj.ORDEN_MES = null;
					obj.DIA_MES = null;
					break;
				case "S":
					obj.INTERVALO = int.Parse(txtIntervaloSemanas.Numero.Value.ToString());
					// Weekly saves all seven flags as true or false, never null, which BuscarDatos
					// later reads back one by one.
					obj.DIAS_SEMANA_SU = chkDomingo.Checked;
					obj.DIAS_SEMANA_MO = chkLunes.Checked;
					obj.DIAS_SEMANA_TU = chkMartes.Checked;
					obj.DIAS_SEMANA_WE = chkMiercoles.Checked;
					obj.DIAS_SEMANA_TH = chkJueves.Checked;
					obj.DIAS_SEMANA_FR = chkViernes.Checked;
					obj.DIAS_SEMANA_SA = chkSabado.Checked;
					obj.ORDEN_MES = null;
					obj.DIA_MES = null;
					break;
				case "M":
					obj.DIAS_SEMANA_FR = null;
					obj.DIAS_SEMANA_MO = null;
					obj.DIAS_SEMANA_SA = null;
					obj.DIAS_SEMANA_SU = null;
					obj.DIAS_SEMANA_TH = null;
					obj.DIAS_SEMANA_TU = null;
					obj.DIAS_SEMANA_WE = null;
					// Option 1 stores the day and its interval and clears ORDEN_MES, which
					// BuscarDatos reads to tell the two monthly options apart.
					if (rdbMensualOpcion1.Checked)
					{
						obj.DIA_MES = int.Parse(txtDiaMes.Numero.Value.ToString());
						obj.INTERVALO = int.Parse(txtIntervaloMesesElDia.Numero.Value.ToString());
						obj.ORDEN_MES = null;
					}
					else
					{
                        int orden = int.Parse(cboOrdenMes.SelectedValue);
						// Combo values above 4 are stored as -1, the "last" marker; BuscarDatos
						// later writes that value back into the combo.
						if (orden > 4)
						{
							obj.ORDEN_MES = -1;
						}
						else
						{
							obj.ORDEN_MES = orden;
						}
						obj.DIA_MES = null;
						obj.INTERVALO = int.Parse(txtInteravaloMeses.Numero.Value.ToString());
					}
					break;
			}
			// Numero.Value throws when the repetition box is empty.
			obj.REPETICIONES = int.Parse(txtNumeroRepeticiones.Numero.Value.ToString());
            // Runs after every field is set, so the recalculation and AgregarRepeticion see the
            // final hours and pattern.
            this.CalculaDatos(true);
			SetSessionObject("RESERVA", obj);
		}
		catch (System.Exception ex)
		{
			throw new Exception(ex.Message);
		}
	}
	#endregion //SALIR
	#endregion //METODOS
}
