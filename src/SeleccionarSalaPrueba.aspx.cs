/*
 * Lets the user pick a room for the reservation stored in session under "RESERVA", on a page that
 * runs inside a modal of a parent window. On first load it fills the country and building lists
 * from session, restores the date and times from the reservation, builds the "horas" slot table
 * from the IntervaloMinutos setting and binds the rooms that SALA.ListarSalasDisponibles returns
 * for the chosen building and date to grdSalas. Each grid row binds the slot table into a nested
 * list whose cells turn red where they overlap that row's start and end times, green otherwise.
 * Selecting a row validates the inputs, copies the room, date and times into the session
 * reservation and closes the modal through parent-window script.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Web.UI.WebControls;
using RALVAVEX.GRSalas.BC;

public class SeleccionarSalaPrueba : PageBase
{
    protected Includes_Toolbar ToolbarEdicion;
    protected System.Web.UI.WebControls.DropDownList cboPais;
    protected System.Web.UI.WebControls.DropDownList cboEdificio;
    protected Includes_DatePickerJQ dpFechaInicio;
    protected Includes_Controles_RalsaraHora txtHoraInicio;
    protected Includes_Controles_RalsaraHora txtHoraFin;
    protected System.Web.UI.WebControls.Label lbl;
    /// <summary>
    /// One row per room returned by CargarSalas; the header holds an hourly label list and each
    /// data row holds a list of interval slots.
    /// </summary>
    protected System.Web.UI.WebControls.GridView grdSalas;
    protected System.Web.UI.WebControls.Panel Panel1;
    protected System.Web.UI.HtmlControls.HtmlGenericControl salas;

    /// <summary>
    /// Page.Theme may only be assigned during PreInit, so the "theme" app setting is applied here;
    /// if that key is missing, ToString on null throws.
    /// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
        this.Theme = System.Configuration.ConfigurationManager.AppSettings["theme"].ToString();
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Runs on every request, postbacks included, and dispatches on the custom
        // __EVENTTARGET_FNC / __EVENTARGUMENT_FNC form fields instead of the standard postback
        // fields.
        ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);

        if (!Page.IsPostBack)
        {
            // Without a reservation in session there is nothing to edit, so the modal is closed
            // straight away.
            if (GetSessionObject("RESERVA") != null)
            {
                InicializarCampos();
                // RellenaCampos relies on the lists that InicializarCampos has just filled,
                // because it selects country and building values inside them.
                RellenaCampos();
                // Must run before the final CargarSalas, because every data row binds the session
                // "horas" table that this call stores.
                CargarDatosSalas();
                CargarSalas();

                // Attaches a page-wide mouse-up handler to the form.
                this.Form.Attributes.Add("onmouseup", "vaciarVariableComienzo();");
            }
            else
            {
                Salir();
            }
        }
    }

    #region Event Handlers
    public void ExecuteEvent(string eventTarget, string eventArg)
    {
        // A missing field gives null, which passes this check but matches no case, so nothing
        // runs.
        if (eventTarget != String.Empty)
            switch (eventTarget)
            {
                case "CalcularSalas":
                    // CargarSalas only queries rooms once a date is set, so without one the grid
                    // is left as it is rather than rebound.
                    if (dpFechaInicio.Fecha.HasValue)
                    {
                        CargarSalas();
                    }
                    break;
            }
    }

    protected void Salir_Click(object sender, EventArgs e)
    {
        Salir();
    }
    #endregion

    #region Metodos privados
    /// <summary>
    /// Registers a startup script that calls the parent window's ActualizarDatos and closes its
    /// jQuery modal; the 1 ms setTimeout makes that call run after the current script block
    /// finishes.
    /// </summary>
    private void Salir()
    {
        try
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append("\n<script language='javascript'>\n");
            sb.Append("function setMensaje() {");
            sb.Append("  window.parent.ActualizarDatos();");
            sb.Append("  window.parent.$.modal.close();");
            sb.Append("}");
            sb.Append("window.setTimeout('setMensaje()', 1);\n");
            sb.Append("</script>\n");

            // Startup scripts are keyed by page type and key, and CargarDatosSalas and
            // grdSalas_SelectedIndexChanged use this same ClientID + "_Cerrar" key.
            System.Web.UI.ScriptManager.RegisterStartupScript(Page, Page.GetType(), ClientID + "_Cerrar", sb.ToString(), false);
        }

        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    private void GuardarDatos()
    {
        try
        {
            RESERVA reservaUsuario = (RESERVA)GetSessionObject("RESERVA");
        }

        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Sets the page and toolbar titles and fills the country list from the "PAISES_SESION" session
    /// array. Whether or not that array exists, the list starts with an empty-valued "Seleccione"
    /// entry.
    /// </summary>
    private void InicializarCampos()
    {
        try
        {
            Page.Title = Resources.Resource.SeleccionarSala;
            ToolbarEdicion.Titulo = Resources.Resource.SeleccionarSala;

            //PAISES
            RALVAVEX.GRSalas.BC.WSRalvavexBuscador.WsPais[] paises = (RALVAVEX.GRSalas.BC.WSRalvavexBuscador.WsPais[])GetSessionObject("PAISES_SESION");

            if (paises != null)
            {
                cboPais.Items.Clear();
                cboPais.DataSource = paises;
                cboPais.DataValueField = "ID_PAIS";
                cboPais.DataTextField = "DESC_PAIS";
                cboPais.DataBind();
                cboPais.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }
            else
            {
                cboPais.Items.Clear();
                cboPais.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }

            // Changing the date box calls the client function CalcularSalas, which has the same
            // name as the event that ExecuteEvent handles.
            dpFechaInicio.TextBoxResultado.Attributes.Add("onchange", "CalcularSalas();");
        }

        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Restores the previous selections from session: the country, then the buildings of that
    /// country, then the building, date and times.
    /// </summary>
    private void RellenaCampos()
    {
        try
        {
            RESERVA reservaUsuario = (RESERVA)GetSessionObject("RESERVA");

            if (reservaUsuario != null)
            {
                //PAIS
                cboPais.SelectedValue = GetSessionObject("idPais").ToString();
                //EDIFICIO
                RellenaEdificios(cboPais.SelectedValue);
                cboEdificio.SelectedValue = GetSessionObject("idEdificio").ToString();

                // Both keys are read once and then removed, so they must be put back in session
                // before the next initial load of this page.
                Session.Remove("idPais");
                Session.Remove("idEdificio");
                // The date is assigned only after this call, so the grid binds rooms only if the
                // picker already had a date; Page_Load reloads the rooms once the date is set.
                CargarSalas();

                //FECHA INICIO 
                if (reservaUsuario.FECHA_INI > DateTime.MinValue)
                {
                    this.dpFechaInicio.Fecha = reservaUsuario.FECHA_INI.Date;
                }

                //HORA INICIO
                if (reservaUsuario.HORA_INI > TimeSpan.MinValue)
                {
                    this.txtHoraInicio.Hora = reservaUsuario.HORA_INI;
                }

                //HORA FIN
                if (reservaUsuario.HORA_FIN > TimeSpan.MinValue)
                {
                    this.txtHoraFin.Hora = reservaUsuario.HORA_FIN;
                }
            }
            else
            {
                Salir();
            }
        }

        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    protected void cboPais_SelectedIndexChanged(object sender, EventArgs e)
    {
        RellenaEdificios(cboPais.SelectedValue);
    }

    /// <summary>
    /// Rebuilds the building list for a country id and then reloads the rooms. An empty id leaves
    /// only the placeholder, and with that empty value selected CargarSalas binds no rooms; a
    /// non-numeric id makes int.Parse throw.
    /// </summary>
    private void RellenaEdificios(string idPais)
    {
        try
        {
            cboEdificio.Items.Clear();

            if (idPais != String.Empty)
            {
                cboEdificio.Items.Clear();
                // The first argument is an empty string, the second false, the third the country
                // id as an int and the fourth null.
                cboEdificio.DataSource = EDIFICIO.ListarEdificios("", false, int.Parse(idPais), null);
                cboEdificio.DataValueField = "ID_EDIFICIO";
                cboEdificio.DataTextField = "DESC_EDIFICIO";
                cboEdificio.DataBind();

                cboEdificio.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }
            else
            {
                cboEdificio.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }

            CargarSalas();
        }

        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// A new building selection rebinds the room grid for the current date.
    /// </summary>
    protected void cboEdificio_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            CargarSalas();
        }

        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Binding a null source empties the grid.
    /// </summary>
    private void VaciarSalas()
    {
        grdSalas.DataSource = null;
        grdSalas.DataBind();
    }

    /// <summary>
    /// Builds the slot table that every data row of grdSalas binds, stores it in session as "horas"
    /// and emits its row count to client script as numCeldas.
    /// </summary>
    private void CargarDatosSalas()
    {
        try
        {
           // IntervaloMinutos must be a positive whole number of minutes; with 0 the increment is
           // zero and the slot loop would not advance.
           int mins = int.Parse(System.Configuration.ConfigurationManager.AppSettings["IntervaloMinutos"].ToString());

            //DATA TABLE PARA LAS HORAS
            DataTable dtHoras = new DataTable("HORAS");
            DataColumn dcolHora = new DataColumn("hora", System.Type.GetType("System.String"));
            dtHoras.Columns.Add(dcolHora);
            TimeSpan timeIni = new TimeSpan(0, 0, 0);
            TimeSpan timeEnd = new TimeSpan(23, 59, 0);
            TimeSpan timeInc = new TimeSpan(0, mins, 0);
            // Each pass formats the slot start, advances current by one interval and appends the
            // end after a '/'. With 30 minutes this gives "00:00/00:30", "00:30/01:00" … and 48
            // rows in all. TimeSpan.Hours wraps at a full day, so the last row reads
            // "23:30/00:00".
            for (TimeSpan current = timeIni; current <= timeEnd;)
            {
                string FormatoHora = current.Hours.ToString("00") + ":" + current.Minutes.ToString("00");

                current = current.Add(timeInc);
                FormatoHora += "/" + current.Hours.ToString("00") + ":" + current.Minutes.ToString("00");

                dtHoras.Rows.Add(new object[] { FormatoHora });
                current.Add(timeInc);
            }

            SetSessionObject("horas", dtHoras);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("\n<script language='javascript'>\n");
            // Client script receives the slot count, for example numCeldas = 48 for 30-minute
            // slots or 96 for 15-minute ones.
            sb.Append(" numCeldas = " + dtHoras.Rows.Count + " ;");
            sb.Append("</script>\n");
            System.Web.UI.ScriptManager.RegisterStartupScript(Page, Page.GetType(), ClientID + "_Cerrar", sb.ToString(), false);
        }

        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Binds grdSalas to the rooms for the selected building and date, or to null (an empty grid)
    /// when either one is missing.
    /// </summary>
    private void CargarSalas()
    {
        try
        {
            IQueryable salas = null;

            if (cboEdificio.SelectedValue != String.Empty)
            {
                if (dpFechaInicio.Fecha.HasValue)
                {
                    int idEdificio = int.Parse(cboEdificio.SelectedValue);
                    DateTime fechaInicio = dpFechaInicio.Fecha.Value;

                    salas = SALA.ListarSalasDisponibles(idEdificio, fechaInicio);
                }
            }

            grdSalas.DataSource = salas;
            grdSalas.DataBind();
        }

        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Fills the grid's header with hourly labels and prepares each data row: it formats that row's
    /// start and end times and binds the session slot table into the row's list.
    /// </summary>
    protected void grdSalas_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            switch (e.Row.RowType)
            {
                case DataControlRowType.Header:

                    DataTable dtHoras = new DataTable("HORAS");
                    DataColumn dcolHora = new DataColumn("hora", System.Type.GetType("System.String"));
                    dtHoras.Columns.Add(dcolHora);
                    TimeSpan timeIni = new TimeSpan(0, 0, 0);
                    TimeSpan timeEnd = new TimeSpan(23, 59, 0);
                    // The header uses fixed one-hour steps whatever IntervaloMinutos says, giving
                    // 24 labels "00:00" to "23:00".
                    TimeSpan timeInc = new TimeSpan(0, 60, 0);
                    for (TimeSpan current = timeIni; current <= timeEnd;)
                    {
                        string FormatoHora = current.Hours.ToString("00") + ":" + current.Minutes.ToString("00");
                        current = current.Add(timeInc);

                        dtHoras.Rows.Add(new object[] { FormatoHora });
                        current.Add(timeInc);
                    }

                    DataList DtlHoras = (DataList)e.Row.FindControl("dtlHoras");
                    DtlHoras.DataSource = dtHoras;
                    DtlHoras.DataBind();

                    break;

                case DataControlRowType.DataRow:

                    string row = e.Row.RowIndex.ToString();
                    var sala = (Includes_Controles_RalsaraTexto)e.Row.FindControl("txtSala");

                    // The row's hour and minute fields are merged into "HH:mm" text, for example
                    // "9" and "5" become "09:05". An hour without a numeric minute makes int.Parse
                    // throw.
                    string IniHora = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraIni")).Text;
                    string IniMin = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtMinIni")).Text;
                    if (IniHora != string.Empty)
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraIni")).Text = (int.Parse(IniHora)).ToString("00") + ":" + (int.Parse(IniMin)).ToString("00");
                    }
                    else
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraIni")).Text = String.Empty;
                    }

                    string FinHora = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text;
                    string FinMin = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtMinFin")).Text;
                    if (FinHora != string.Empty)
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text = (int.Parse(FinHora)).ToString("00") + ":" + (int.Parse(FinMin)).ToString("00");
                    }
                    else
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text = String.Empty;
                    }

                    // This comes after the time formatting because the nested list's item handler
                    // reads txtHoraIni and txtHoraFin from this row and parses them as "HH:mm".
                    // The "horas" table must already be in session, which CargarDatosSalas ensures
                    // on first load.
                    DataTable horas = (DataTable)GetSessionObject("horas");
                    var dtlHoras = (DataList)e.Row.FindControl("rptHora");

                    dtlHoras.DataSource = horas;
                    dtlHoras.DataBind();

                    break;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Runs when a grid row is selected. Validation failures come back as a BusinessException and
    /// are shown through MostrarMensajeError; any other exception is rethrown with only its
    /// message.
    /// </summary>
    protected void grdSalas_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (ValidarDatos())
            {
                string idSala = ((Includes_Controles_RalsaraTexto)this.grdSalas.SelectedRow.FindControl("txtIdSala")).Text;

                if (idSala != String.Empty)
                {
                    RESERVA reservaUsuario = (RESERVA)GetSessionObject("RESERVA");
                    
                    // salaIn loads the stored room by id; a new SALA gets its properties copied
                    // over, but ID_EDIFICIO comes from the building list rather than from salaIn.
                    SALA salaIn = new SALA(int.Parse(idSala));
                    SALA sala = new SALA();

                    sala.ID_SALA = int.Parse(idSala);
                    sala.ID_EDIFICIO = int.Parse(cboEdificio.SelectedValue);
                    sala.DESC_SALA = salaIn.DESC_SALA;
                    sala.CAPACIDAD = salaIn.CAPACIDAD;
                    sala.EMAIL_RESPONSABLE = salaIn.EMAIL_RESPONSABLE;
                    sala.IMAGEN = salaIn.IMAGEN;
                    sala.OBSERVACIONES = salaIn.OBSERVACIONES;
                    sala.PREFERENCIAS = salaIn.PREFERENCIAS;
                    sala.REPETICION_DIAS = salaIn.REPETICION_DIAS;
                    sala.REPETICION_VECES = salaIn.REPETICION_VECES;
                    sala.EDIFICIO = salaIn.EDIFICIO;
                    sala.BAJA = salaIn.BAJA;
                    sala.RESERVA = salaIn.RESERVA;
                    sala.RESERVA_REPETICION = salaIn.RESERVA_REPETICION;
                    sala.RESERVABLE = salaIn.RESERVABLE;
                    sala.RESERVABLE_FIN_DE_SEMANA = salaIn.RESERVABLE_FIN_DE_SEMANA;
                    sala.SALA_TIPO_RECURSO = salaIn.SALA_TIPO_RECURSO;
                    sala.TIPO_SALA = salaIn.TIPO_SALA;
                    sala.UBICACION = salaIn.UBICACION;

                    reservaUsuario.SALA = sala;

                    // Empty inputs are stored as MinValue, which RellenaCampos treats as "not set"
                    // the next time the page opens.
                    if (dpFechaInicio.Fecha.HasValue)
                    {
                        reservaUsuario.FECHA_INI = dpFechaInicio.Fecha.Value;
                    }
                    else
                    {
                        reservaUsuario.FECHA_INI = DateTime.MinValue;
                    }

                    if (txtHoraInicio.Hora.HasValue)
                    {
                        reservaUsuario.HORA_INI = txtHoraInicio.Hora.Value;
                    }
                    else
                    {
                        reservaUsuario.HORA_INI = TimeSpan.MinValue;
                    }

                    if (txtHoraFin.Hora.HasValue)
                    {
                        reservaUsuario.HORA_FIN = txtHoraFin.Hora.Value;
                    }
                    else
                    {
                        reservaUsuario.HORA_FIN = TimeSpan.MinValue;
                    }

                    SetSessionObject("RESERVA", reservaUsuario);
                }
                
                // Runs after any row selection that passes validation, even when the row's id text
                // is empty. It calls the parent's Actualizar and closes the modal.
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                sb.Append("\n<script language='javascript'>\n");
                sb.Append("function setMensaje() {");
                sb.Append("  window.parent.Actualizar();");
                sb.Append("  window.parent.$.modal.close();");
                sb.Append("}");
                sb.Append("window.setTimeout('setMensaje()', 1);\n");
                sb.Append("</script>\n");

                System.Web.UI.ScriptManager.RegisterStartupScript(Page, Page.GetType(), ClientID + "_Cerrar", sb.ToString(), false);
            }
        }

        catch (Ralsara.ExceptionManagement.BusinessException ex)
        {
            MostrarMensajeError(ex.Message);
        }

        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Registers a call to the client function CalcularHorizontalScroll with the current hour times
    /// 250 when the grid has rows, for example 3500 at 14:xx.
    /// </summary>
    private void MoverBarraScroll()
    {
        if (grdSalas.Rows.Count > 0)
        {
            TimeSpan time = DateTime.Now.TimeOfDay;
            int Hours = time.Hours;
            int Mins = int.Parse(System.Configuration.ConfigurationManager.AppSettings["IntervaloMinutos"].ToString());
            int w = 250;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("\n<script language='javascript'>\n");
            sb.Append(" CalcularHorizontalScroll(" + Hours * w + ");");
            sb.Append("</script>\n");
            System.Web.UI.ScriptManager.RegisterStartupScript(Page, Page.GetType(), ClientID + "_Cerrar", sb.ToString(), false);
        }
    }

    /// <summary>
    /// Either returns true or throws a BusinessException whose message is an HTML list of every
    /// problem found. For a missing date plus start 10:00 and end 09:00 the message is
    /// "&lt;UL&gt;&lt;LI&gt;Val_FechaInicio text&lt;/LI&gt;&lt;LI&gt;Val_HoraInicioMayorHoraFin
    /// text&lt;/LI&gt;&lt;/UL&gt;".
    /// </summary>
    private Boolean ValidarDatos()
    {
        try
        {
            Boolean hayErrores = false;
            System.Text.StringBuilder errorValidacion = new System.Text.StringBuilder();

            if (!this.dpFechaInicio.Fecha.HasValue)
            {
                // hayErrores ensures the "<UL>" opener is written only once, before the first
                // item.
                if (!hayErrores)
                {
                    hayErrores = true;
                    errorValidacion.Append("<UL>");
                }
                errorValidacion.Append("<LI>" + Resources.Resource.Val_FechaInicio + "</LI>");
            }

            if (!this.txtHoraInicio.Hora.HasValue)
            {
                if (!hayErrores)
                {
                    hayErrores = true;
                    errorValidacion.Append("<UL>");
                }
                errorValidacion.Append("<LI>" + Resources.Resource.Val_HoraInicio + "</LI>");
            }

            if (!this.txtHoraFin.Hora.HasValue)
            {
                if (!hayErrores)
                {
                    hayErrores = true;
                    errorValidacion.Append("<UL>");
                }
                errorValidacion.Append("<LI>" + Resources.Resource.Val_HoraFin + "</LI>");
            }

            // The ordering check runs only when both times are present; equal times pass.
            if (this.txtHoraInicio.Hora.HasValue)
            {
                if (this.txtHoraFin.Hora.HasValue)
                {
                    if (this.txtHoraInicio.Hora > this.txtHoraFin.Hora)
                    {
                        if (!hayErrores)
                        {
                            hayErrores = true;
                            errorValidacion.Append("<UL>");
                        }
                        errorValidacion.Append("<LI>" + Resources.Resource.Val_HoraInicioMayorHoraFin + "</LI>");
                    }
                }
            }

            if (hayErrores) errorValidacion.Append("</UL>");

            if (hayErrores)
                throw new Ralsara.ExceptionManagement.BusinessException(errorValidacion.ToString());

            return true;
        }
        catch (Ralsara.ExceptionManagement.BusinessException errEx)
        {
            throw new Ralsara.ExceptionManagement.BusinessException(errEx.Message);
        }
    }

    /// <summary>
    /// Colours one time-slot cell of a room row and sizes it for the configured interval. It also
    /// wires the cell panel's mousedown, mouseup and mouseover events to the client functions
    /// Principio, Final and marcarCelda, passing the panel's ClientID.
    /// </summary>
    protected void rptHoras_ItemDataBound(Object sender, DataListItemEventArgs e)
    {
        try
        {
            // Header, footer and separator items carry no slot and are skipped.
            if ((e.Item.ItemType == ListItemType.Item) || (e.Item.ItemType == ListItemType.AlternatingItem))
            {
                // Parent.BindingContainer reaches the grid row that holds this list, whose time
                // fields RowDataBound has already set to "HH:mm" or to an empty string.
                string horaIni = ((Includes_Controles_RalsaraTexto)e.Item.Parent.BindingContainer.FindControl("txtHoraIni")).Text;
                string horaFin = ((Includes_Controles_RalsaraTexto)e.Item.Parent.BindingContainer.FindControl("txtHoraFin")).Text;

                System.Web.UI.WebControls.Label lblHora = (Label)e.Item.FindControl("lblHora");
                // The slot label is hidden, but its "start/end" text still decides the colour.
                lblHora.Style.Add("display", "none");
                string arrHora = lblHora.Text;

                // A row with no start or end time, or an empty slot label, leaves the cell green.
                if (horaIni != string.Empty && horaFin != string.Empty && arrHora != string.Empty)
                {
                    TimeSpan minCelda;
                    TimeSpan maxCelda;

                    TimeSpan minInicioReserva = TimeSpan.Parse(horaIni);
                    TimeSpan maxFinReserva = TimeSpan.Parse(horaFin);

                    // The label must contain a '/'; without a second part ElementAt(1) throws.
                    minCelda = TimeSpan.Parse(arrHora.Split('/').ElementAt(0).ToString());
                    maxCelda = TimeSpan.Parse(arrHora.Split('/').ElementAt(1).ToString());

                    // Since && binds tighter than ||, the cell is red if its start lies inside the
                    // reservation, its end lies inside it, or it fully covers the reservation.
                    // Example: for slot 09:00/09:30 and a reservation from 09:15 to 10:00, the
                    // second test holds (09:30 > 09:15 and 09:30 <= 10:00), so the cell is red.
                    if (((minCelda >= minInicioReserva) && (minCelda < maxFinReserva)) ||
                        (maxCelda > minInicioReserva) && (maxCelda <= maxFinReserva) ||
                        (minCelda <= minInicioReserva) && (maxCelda >= maxFinReserva))
                    {
                        ((System.Web.UI.WebControls.Panel)e.Item.FindControl("pnl")).BackColor = System.Drawing.Color.Red;
                        ((System.Web.UI.WebControls.Label)e.Item.FindControl("lbl")).BackColor = System.Drawing.Color.Red;
                        ((System.Web.UI.WebControls.Label)e.Item.FindControl("lbl")).ForeColor = System.Drawing.Color.Red;
                    }
                    else
                    {
                        ((System.Web.UI.WebControls.Panel)e.Item.FindControl("pnl")).BackColor = System.Drawing.Color.Green;
                        ((System.Web.UI.WebControls.Label)e.Item.FindControl("lbl")).BackColor = System.Drawing.Color.Green;
                        ((System.Web.UI.WebControls.Label)e.Item.FindControl("lbl")).ForeColor = System.Drawing.Color.Green;
                    }
                }
                else
                {
                    ((System.Web.UI.WebControls.Panel)e.Item.FindControl("pnl")).BackColor = System.Drawing.Color.Green;
                    ((System.Web.UI.WebControls.Label)e.Item.FindControl("lbl")).BackColor = System.Drawing.Color.Green;
                    ((System.Web.UI.WebControls.Label)e.Item.FindControl("lbl")).ForeColor = System.Drawing.Color.Green;
                }

                ((System.Web.UI.WebControls.Label)e.Item.FindControl("lbl")).Style.Add("horizontal-align", "center");
                ((System.Web.UI.WebControls.Panel)e.Item.FindControl("pnl")).Attributes.Add("onmousedown", "Principio('" + ((System.Web.UI.WebControls.Panel)e.Item.FindControl("pnl")).ClientID.ToString() + "');");
                ((System.Web.UI.WebControls.Panel)e.Item.FindControl("pnl")).Attributes.Add("onmouseup", "Final('" + ((System.Web.UI.WebControls.Panel)e.Item.FindControl("pnl")).ClientID.ToString() + "');");
                ((System.Web.UI.WebControls.Panel)e.Item.FindControl("pnl")).Attributes.Add("onmouseover", "marcarCelda('" + ((System.Web.UI.WebControls.Panel)e.Item.FindControl("pnl")).ClientID.ToString() + "');");

                // Cell width follows the interval: 14 px for 15 minutes, 28 for 30, 43 for 45 and
                // 60 for any other value. A right border marks the last cell of each hour.
                int mins = int.Parse(System.Configuration.ConfigurationManager.AppSettings["IntervaloMinutos"].ToString());
                switch (mins)
                {
                    case 15:
                        DataList parent = (DataList)e.Item.Parent.FindControl("dtlHoras");
                        ((System.Web.UI.WebControls.Panel)e.Item.FindControl("pnl")).Width = 14;
                        ((System.Web.UI.WebControls.Label)e.Item.FindControl("lbl")).Width = 14;
                        // With 15-minute slots, index 3 (00:45/01:00) gives (3+1) % 4 == 0, so a
                        // border is drawn after every fourth cell.
                        if ((e.Item.ItemIndex > 0) && (e.Item.ItemIndex + 1) % 4 == 0)
                        {
                            ((Panel)e.Item.FindControl("pnl")).Style.Add("border-right", " medium outset black");
                        }
                        break;
                    case 30:
                        DataList parent2 = (DataList)e.Item.Parent.FindControl("dtlHoras");
                        ((System.Web.UI.WebControls.Panel)e.Item.FindControl("pnl")).Width = 28;
                        ((System.Web.UI.WebControls.Label)e.Item.FindControl("lbl")).Width = 28;
                        // With 30-minute slots, every odd index (the :30 to :00 cell) gets the
                        // border.
                        if ((e.Item.ItemIndex > 0) && (e.Item.ItemIndex + 1) % 2 == 0)
                        {
                            ((Panel)e.Item.FindControl("pnl")).Style.Add("border-right", " medium outset black");
                        }
                        break; 
                    // 45-minute cells get only a width and no border.
                    case 45:
                        DataList parent3 = (DataList)e.Item.Parent.FindControl("dtlHoras");
                        ((System.Web.UI.WebControls.Panel)e.Item.FindControl("pnl")).Width = 43;
                        ((System.Web.UI.WebControls.Label)e.Item.FindControl("lbl")).Width = 43;
                        break;
                    // Every other interval value, 60 included, gets 60 px cells with a border on
                    // each one.
                    default:
                        DataList parent4 = (DataList)e.Item.Parent.FindControl("dtlHoras");
                        ((System.Web.UI.WebControls.Panel)e.Item.FindControl("pnl")).Width = 60;
                        ((System.Web.UI.WebControls.Label)e.Item.FindControl("lbl")).Width = 60;
                        ((Panel)e.Item.FindControl("pnl")).Style.Add("border-right", " medium outset black");
                        break;
                }
            }
        }

        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
    #endregion
}
