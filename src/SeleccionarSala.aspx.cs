/*
 * Lets a user pick a meeting room for a reservation kept in session, from inside a modal dialog
 * opened by a parent page. On first load it reads a repeating reservation or a single one from
 * session, fills the country and building lists, restores the date and hours, stores a table of
 * time slots in session and binds the rooms returned for the chosen building and date into a grid.
 * Each grid row nests a DataList of slot cells, coloured occupied or free against that row's start
 * and end hours. Selecting a row validates the date and hours, writes room, date and hours back
 * into the session reservation, and closes the modal after telling the parent page to refresh.
 */
using Ralsara.ExceptionManagement;
using RALVAVEX.GRSalas.BC;
using RALVAVEX.GRSalas.BC.WSRalvavexBuscador;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Profile;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

/// <summary>
/// Code-behind for the room picker; every request passes through ExecuteEvent first, and the grid's
/// row binding depends on the slot table that CargarDatosSalas leaves in session.
/// </summary>
public class SeleccionarSala : PageBase
{
    protected Includes_Toolbar ToolbarEdicion;
    protected DropDownList cboPais;
    protected DropDownList cboEdificio;
    /// <summary>
    /// lblLibre, lblOcupado and lblSeleccionada act as the colour palette: InicializarCampos paints
    /// their BackColor from app settings and rptHoras_ItemDataBound copies those colours onto each
    /// slot cell.
    /// </summary>
    protected Label lblLibre;
    protected Label lblVerde;
    protected Label lblOcupado;
    protected Label lblRojo;
    protected Label lblSeleccionada;
    protected Label lblAzul;
    protected Includes_DatePickerJQ dpFechaInicio;
    protected Includes_Controles_RalsaraHora txtHoraInicio;
    protected Includes_Controles_RalsaraHora txtHoraFin;
    protected Label lbl;
    protected GridView grdSalas;
    protected Panel Panel1;
    protected HtmlGenericControl salas;

    protected DefaultProfile Profile
    {
        // Casts the request's profile to the application's generated profile type so its typed
        // properties can be used.
        get { return (DefaultProfile)Context.Profile; }
    }
    protected Global ApplicationInstance
    {
        get { return (Global)Context.ApplicationInstance; }
    }

    //Aplicamos el tema personalizado.
    protected void Page_PreInit(object sender, EventArgs e)
    {
        // Themes can only be applied during PreInit, so the theme name from app settings must be
        // set here and not in Page_Load.
        Page.Theme = ConfigurationManager.AppSettings["theme"].ToString();            
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        // Runs on every request, postback or not; a missing form field gives null, which passes
        // the empty check and matches no case, so nothing happens.
        ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);
        
        if (!(Page.IsPostBack))
        {

            // A repeating reservation in session takes priority over a single one; both branches
            // load the page the same way except for which reservation fills the fields.
            if (GetSessionObject("RESERVA_REPETICION") != null)
            {
                RESERVA_REPETICION reserva = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
                if (reserva != null)
                {
                    InicializarCampos();
                    RellenaCamposRepeticion();
                    // CargarDatosSalas has to run before CargarSalas, because binding the grid
                    // raises grdSalas_RowDataBound, which reads the "horas" table that
                    // CargarDatosSalas stores in session.
                    CargarDatosSalas();
                    CargarSalas();
                    // The form-level mouseup resets the client drag state even when the button is
                    // released outside a slot cell.
                    Form.Attributes.Add("onmouseup", "vaciarVariableComienzo();");
                }
                else
                {
                    // Without a reservation in session there is nothing to assign a room to, so
                    // the modal is simply closed.
                    Salir();
                }
            }
            else
            {
                RESERVA reserva = (RESERVA)GetSessionObject("RESERVA");
                if (reserva != null)
                {
                    InicializarCampos();
                    RellenaCampos();
                    // This is the load that shows rooms, since the date was only set in
                    // RellenaCampos after its own earlier CargarSalas call.
                    CargarDatosSalas();
                    CargarSalas();
                    //Añadimos el evento js para reordenar las clases de las celdas. En caso de que desde en lugar de pichar y arrastrar para pintar la sala
                    //se hayan realizado varias acciones.
                    Form.Attributes.Add("onmouseup", "vaciarVariableComienzo();");
                }
                else
                {
                    Salir();
                }
            }
        }

    }

    #region EVENTOS DE LA VENTANA
    #region EXECUTE EVENT
    public void ExecuteEvent(string eventTarget, string eventArg)
    {
        if (eventTarget != string.Empty)
        {
            switch (eventTarget)
            {
                case "CalcularSalas":
                    // The date picker's onchange calls a client function of this same name, and
                    // rooms are reloaded only when a date could be read.
                    if (dpFechaInicio.Fecha.HasValue)
                    {
                        CargarSalas();
                    }
                    break;
            }

        }
    }
    #endregion

    protected void Salir_Click(object sender, EventArgs e)
    {
        Salir();
    }

    /// <summary>
    /// Closes the dialog on the client by registering a startup script that calls the parent
    /// window's jQuery modal close; the 1 ms timeout defers the call until the page has finished
    /// loading.
    /// </summary>
    private void Salir()
    {
        try
        {
            StringBuilder stb = new StringBuilder();
            stb.Append("\n<script language='javascript'>\n");
            stb.Append("function setMensaje() {");          
            stb.Append("  window.parent.$.modal.close();");
            stb.Append("}");
            stb.Append("window.setTimeout('setMensaje()', 1);\n");
            stb.Append("</script>\n");

            ScriptManager.RegisterStartupScript(Page, Page.GetType(),
                   ClientID + "_Cerrar", stb.ToString(), false);
        }
        catch (Exception ex)
        {
            // Rethrows as a plain Exception carrying only the message text, the same pattern used
            // by every method here.
            throw new Exception(ex.Message);
        }
    }
    #endregion
    #region METODOS DE LA VENTANA
    private void InicializarCampos()
    {
        try
        {
            // Color.FromName takes colour names from app settings; a name it does not recognise
            // yields a colour with all components zero rather than an error.
            lblOcupado.BackColor = System.Drawing.Color.FromName(ConfigurationManager.AppSettings["SalaOcupada"].ToString());
            lblLibre.BackColor = System.Drawing.Color.FromName(ConfigurationManager.AppSettings["SalaLibre"].ToString());
            lblSeleccionada.BackColor = System.Drawing.Color.FromName(ConfigurationManager.AppSettings["SalaSeleccionada"].ToString());

            Page.Title = Resources.Resource.SeleccionarSala;
            ToolbarEdicion.Titulo = Resources.Resource.SeleccionarSala;

            // The country list comes from a session array filled elsewhere; without it only the
            // placeholder item is shown.
            WsPais[] wsPaises = (WsPais[])GetSessionObject("PAISES_SESION");
            if (wsPaises != null)
            {
                cboPais.Items.Clear();
                cboPais.DataSource = wsPaises;
                cboPais.DataValueField = "ID_PAIS";
                cboPais.DataTextField = "DESC_PAIS";
                cboPais.DataBind();
                // The placeholder item has an empty value, and RellenaEdificios and CargarSalas
                // treat an empty value as "nothing selected".
                cboPais.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }
            else
            {
                cboPais.Items.Clear();
                cboPais.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
            }

            // Changing the date calls the client CalcularSalas, which ties into the
            // "CalcularSalas" case in ExecuteEvent.
            dpFechaInicio.TextBoxResultado.Attributes.Add("onchange", "CalcularSalas();");
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Restores country, building, date and hours from the single reservation so the dialog reopens
    /// showing the user's earlier choice.
    /// </summary>
    private void RellenaCampos()
    {
        try
        {
            RESERVA reserva = (RESERVA)GetSessionObject("RESERVA");
            if (reserva != null)
            {
                // The buildings must be reloaded for the country before the building value is set,
                // or the value would not exist in the list.
                cboPais.SelectedValue = GetSessionObject("idPais").ToString();
                RellenaEdificios(cboPais.SelectedValue);
                cboEdificio.SelectedValue = GetSessionObject("idEdificio").ToString();
                // The ids are removed after use, so they only seed the dialog the first time it is
                // shown.
                Session.Remove("idPais");
                Session.Remove("idEdificio");

                // At this point no date is set yet, so this call leaves the grid empty; Page_Load
                // binds the rooms once the date is restored.
                CargarSalas();

                // DateTime.MinValue and TimeSpan.MinValue mean "not set", the same sentinels
                // grdSalas_SelectedIndexChanged writes when a field is empty.
                if (reserva.FECHA_INI > DateTime.MinValue)
                {
                    dpFechaInicio.Fecha = reserva.FECHA_INI.Date;
                }
                if (reserva.HORA_INI > TimeSpan.MinValue)
                {
                    txtHoraInicio.Hora = reserva.HORA_INI;
                }

                if (reserva.HORA_FIN > TimeSpan.MinValue)
                {
                    txtHoraFin.Hora = reserva.HORA_FIN;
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

    /// <summary>
    /// Same as RellenaCampos but for a repeating reservation, whose date is read from FECHA instead
    /// of FECHA_INI.
    /// </summary>
    private void RellenaCamposRepeticion()
    {
        try
        {
            RESERVA_REPETICION reserva = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
            if (reserva != null)
            {
                cboPais.SelectedValue = GetSessionObject("idPais").ToString();
                RellenaEdificios(cboPais.SelectedValue);
                cboEdificio.SelectedValue = GetSessionObject("idEdificio").ToString();
                Session.Remove("idPais");
                Session.Remove("idEdificio");

                CargarSalas();

                if (reserva.FECHA > DateTime.MinValue)
                {
                    dpFechaInicio.Fecha = reserva.FECHA.Date;
                }
                if (reserva.HORA_INI > TimeSpan.MinValue)
                {
                    txtHoraInicio.Hora = reserva.HORA_INI;
                }

                if (reserva.HORA_FIN > TimeSpan.MinValue)
                {
                    txtHoraFin.Hora = reserva.HORA_FIN;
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
    #endregion

    #region LISTAS/DROPDOWNLIST
    protected void cboPais_SelectedIndexChanged(object sender, EventArgs e)
    {
        RellenaEdificios(cboPais.SelectedValue);
    }

    /// <summary>
    /// Rebuilds the building list for a country id and then reloads the rooms; an empty id leaves
    /// only the placeholder, which in turn empties the room grid.
    /// </summary>
    private void RellenaEdificios(string idPais)
    {
        try
        {
            cboEdificio.Items.Clear();
            if (idPais != string.Empty)
            {
                cboEdificio.Items.Clear();
                // Int32.Parse throws on any non-numeric id, so the country list values must be
                // numeric ids.
                cboEdificio.DataSource = EDIFICIO.ListarEdificios("", false, Int32.Parse(idPais));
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
    #endregion

    #region GRIDVIEW
    private void VaciarSalas()
    {
        grdSalas.DataSource = null;
        grdSalas.DataBind();
    }

    /// <summary>
    /// Builds the slot table shared by every grid row and tells the client script how many cells a
    /// row has.
    /// </summary>
    private void CargarDatosSalas()
    {
        try
        {
            // IntervaloMinutos must be a positive whole number of minutes; zero would never move
            // datenew forward.
            int mins = Int32.Parse(ConfigurationManager.AppSettings["IntervaloMinutos"].ToString());
            //Vamos a ver cuantas filas va a haber, en funcion del intrevalo que varian en 15,30 y 60 minutos.            
            DataTable dtHoras = new DataTable("HORAS");
            DataColumn column = new DataColumn("hora", System.Type.GetType("System.String"));
            dtHoras.Columns.Add(column);
            column = new DataColumn("Solicitante", System.Type.GetType("System.String"));
            dtHoras.Columns.Add(column);
            //Se configura el DataTable con los calculos de minutos entre 00:00 y 23:59
            TimeSpan todayStart = new TimeSpan(0, 0, 0);
            TimeSpan todayEnd = new TimeSpan(23, 59, 00);
            TimeSpan interval = new TimeSpan(0, mins, 0);
            // Each row is labelled "start/end"; for 15 minutes the rows run from "00:00/00:15" to
            // "23:45/00:00", since 24:00 has Hours 0, and the loop stops at 24:00 > 23:59, giving
            // 96 rows (24 for 60 minutes).
            for (TimeSpan datenew = todayStart; datenew <= todayEnd; )
            {
                string ini = datenew.Hours.ToString("00") + ":" + datenew.Minutes.ToString("00");
                datenew = datenew.Add(interval);
                string fin = datenew.Hours.ToString("00") + ":" + datenew.Minutes.ToString("00");
                dtHoras.Rows.Add(new object[] { ini + "/" + fin });
                datenew.Add(interval);
            }
            // Kept in session because grdSalas_RowDataBound binds it to every row, including on
            // postbacks where this method is not called.
            SetSessionObject("horas", dtHoras);

            StringBuilder stb = new StringBuilder();
            stb.Append("\n<script language='javascript'>\n");
            // Sets the global numCeldas variable for the client script, e.g. 96 with a 15-minute
            // interval.
            stb.Append(" numCeldas = " + dtHoras.Rows.Count + " ;");
            stb.Append("</script>\n");
            ScriptManager.RegisterStartupScript(Page, Page.GetType(),
                   ClientID + "_Cerrar", stb.ToString(), false);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
    /// <summary>
    /// Binds the available rooms only when both a building and a date are chosen; otherwise it
    /// binds null, which clears the grid.
    /// </summary>
    private void CargarSalas()
    {
        try
        {
            IQueryable salas = null;
            if (cboEdificio.SelectedValue != string.Empty)
            {
                if (dpFechaInicio.Fecha.HasValue)
                {
                    int idEdificio = Int32.Parse(cboEdificio.SelectedValue);
                    DateTime fechaReserva = dpFechaInicio.Fecha.Value;

                    salas = SALA.ListarSalasDisponibles(idEdificio, fechaReserva);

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
    #endregion



    #region DATALIST
    /// <summary>
    /// Colours one slot cell of a room row and wires its mouse handlers; the row's start and end
    /// hours come from the parent grid row's controls.
    /// </summary>
    protected void rptHoras_ItemDataBound(object sender, DataListItemEventArgs e)
    {
        try
        {
            if ((e.Item.ItemType == ListItemType.Item ||
                e.Item.ItemType == ListItemType.AlternatingItem))
            {
                //Recogemos los datos del resto de controles del grid.
                string hIni = ((Includes_Controles_RalsaraTexto)e.Item.Parent.BindingContainer.FindControl("txtHoraIni")).Text;
                string hFin = ((Includes_Controles_RalsaraTexto)e.Item.Parent.BindingContainer.FindControl("txtHoraFin")).Text;

                Label lblHora = (Label)e.Item.FindControl("lblHora");
                // The slot label stays in the markup for its "start/end" text but is hidden from
                // view.
                lblHora.Style.Add("display", "none");

                string hora = lblHora.Text;

                if (hIni != string.Empty && hFin != string.Empty && hora != string.Empty)
                {
                    TimeSpan tHIni = TimeSpan.Parse(hIni);
                    TimeSpan tHFin = TimeSpan.Parse(hFin);
                    // Splits the "start/end" slot text built by CargarDatosSalas into the cell's
                    // start and end times.
                    TimeSpan tHCel = TimeSpan.Parse(hora.Split('/').ElementAt(0).ToString());
                    TimeSpan tHFinCel = TimeSpan.Parse(hora.Split('/').ElementAt(1).ToString());

                    // A cell is occupied when it starts inside the booking, ends inside it, or
                    // covers it. For a 09:00–10:30 booking, the cell 10:00/11:00 is occupied
                    // because 10:00 falls in [09:00, 10:30), while 10:30/11:30 is free because it
                    // only touches the end.
                    if ((tHCel >= tHIni && tHCel < tHFin) || (tHFinCel > tHIni && tHFinCel <= tHFin) || (tHCel <= tHIni && tHFinCel >= tHFin))
                    {   //ocupada..                        
                        ((Panel)e.Item.FindControl("pnl")).BackColor = lblOcupado.BackColor;
                        ((Label)e.Item.FindControl("lbl")).BackColor = lblOcupado.BackColor;
                        ((Label)e.Item.FindControl("lbl")).ForeColor = lblOcupado.BackColor;

                        // For an occupied cell, the applicant from the row's hidden field is put
                        // in front of the existing tooltip, which is kept in brackets.
                        string solicitante = ((HtmlInputHidden)e.Item.Parent.BindingContainer.FindControl("txtSolicitante")).Value;

                        if (solicitante.Trim() != string.Empty)
                        {

                            string titulo = ((Label)e.Item.FindControl("lbl")).ToolTip;
                            ((Label)e.Item.FindControl("lbl")).ToolTip = Resources.Resource.Solicitante + ": " + solicitante + "(" + titulo + ")";
                        }
                    }
                    else
                    {   //Libre
                        ((Panel)e.Item.FindControl("pnl")).BackColor = lblLibre.BackColor;
                        ((Label)e.Item.FindControl("lbl")).BackColor = lblLibre.BackColor;
                        ((Label)e.Item.FindControl("lbl")).ForeColor = lblLibre.BackColor;
                    }
                }
                else
                {   //Libre
                    ((Panel)e.Item.FindControl("pnl")).BackColor = lblLibre.BackColor;
                    ((Label)e.Item.FindControl("lbl")).BackColor = lblLibre.BackColor;
                    ((Label)e.Item.FindControl("lbl")).ForeColor = lblLibre.BackColor;
                }



                ((Label)e.Item.FindControl("lbl")).Style.Add("horizontal-align", "center");
                ((Panel)e.Item.FindControl("pnl")).Attributes.Add("onmousedown", "Principio('" + ((Panel)e.Item.FindControl("pnl")).ClientID.ToString() + "');");
                ((Panel)e.Item.FindControl("pnl")).Attributes.Add("onmouseup", "Final('" + ((Panel)e.Item.FindControl("pnl")).ClientID.ToString() + "');");
                ((Panel)e.Item.FindControl("pnl")).Attributes.Add("onmouseover", "marcarCelda('" + ((Panel)e.Item.FindControl("pnl")).ClientID.ToString() + "');");


                int mins = Int32.Parse(ConfigurationManager.AppSettings["IntervaloMinutos"].ToString());

                // Cell width tracks the slot length so an hour takes roughly the same width at
                // every interval; the right border marks the end of each hour.
                switch (mins)
                {
                    case 15:
                        ((Panel)e.Item.FindControl("pnl")).Width = 14 ;
                        ((Label)e.Item.FindControl("lbl")).Width = 14 ;
                        // With 15-minute slots every fourth cell ends an hour, e.g. item indexes
                        // 3, 7 and 11; with 30 minutes it is every second cell, indexes 1, 3, 5.
                        if (e.Item.ItemIndex > 0 && (e.Item.ItemIndex + 1) % 4 == 0)
                        {
                            ((Panel)e.Item.FindControl("pnl")).Style.Add("border-right"," medium outset black");
                        }
                        break;
                    case 30:
                        ((Panel)e.Item.FindControl("pnl")).Width = 28;
                        ((Label)e.Item.FindControl("lbl")).Width = 28;
                        if (e.Item.ItemIndex > 0 && (e.Item.ItemIndex + 1) % 2 == 0)
                        {
                            ((Panel)e.Item.FindControl("pnl")).Style.Add("border-right", " medium outset black");
                        }
                        break;
                    case 45:
                        ((Panel)e.Item.FindControl("pnl")).Width = 43;
                        ((Label)e.Item.FindControl("lbl")).Width = 43;
                        break;
                    // Any other interval, 60 included, is drawn as hour-wide cells, each with its
                    // own hour border.
                    default:
                        ((Panel)e.Item.FindControl("pnl")).Width = 60;
                        ((Label)e.Item.FindControl("lbl")).Width = 60;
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

    

    /// <summary>
    /// Fills the hour ruler in the header and, for each room row, formats its hours and binds the
    /// slot cells.
    /// </summary>
    protected void grdSalas_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            switch (e.Row.RowType)
            {
                case DataControlRowType.Header:
                    //Rellenamos los datos de las horas
                    DataTable dtHoras = new DataTable("HORAS");
                    DataColumn column = new DataColumn("hora", System.Type.GetType("System.String"));
                    dtHoras.Columns.Add(column);
                    //Se configura el DataTable con los calculos de minutos entre 00:00 y 23:59
                    TimeSpan todayStart = new TimeSpan(0, 0, 0);
                    TimeSpan todayEnd = new TimeSpan(23, 59, 00);
                    // The header ruler always uses one-hour steps whatever IntervaloMinutos is,
                    // giving 24 labels "00:00" to "23:00".
                    TimeSpan interval = new TimeSpan(0, 60, 0);
                    for (TimeSpan datenew = todayStart; datenew <= todayEnd; )
                    {
                        string ini = datenew.Hours.ToString("00") + ":" + datenew.Minutes.ToString("00");
                        datenew = datenew.Add(interval);

                        dtHoras.Rows.Add(new object[] { ini});
                        datenew.Add(interval);
                    }
                    DataList dtl = (DataList)e.Row.FindControl("dtlHoras");
                    dtl.DataSource = dtHoras;
                    dtl.DataBind();
                    break;

                
                case DataControlRowType.DataRow:
                    Includes_Controles_RalsaraTexto txtSala = (Includes_Controles_RalsaraTexto)e.Row.FindControl("txtSala");
    
                    // Hours and minutes arrive in separate controls and are merged into "HH:mm",
                    // e.g. "9" and "5" become "09:05"; the minute text must be numeric whenever
                    // the hour text is present.
                    string fhI = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraIni")).Text;
                    string fmI = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtMinIni")).Text;
                    if (fhI != string.Empty)
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraIni")).Text = int.Parse(fhI).ToString("00") + ":" + int.Parse(fmI).ToString("00");
                    }
                    else
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraIni")).Text = string.Empty;
                    }

                    string fhF = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text;
                    string fmF = ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtMinFin")).Text;
                    if (fhF != string.Empty)
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text = int.Parse(fhF).ToString("00") + ":" + int.Parse(fmF).ToString("00");
                    }
                    else
                    {
                        ((Includes_Controles_RalsaraTexto)e.Row.FindControl("txtHoraFin")).Text = string.Empty;
                    }

                    // Binding here raises rptHoras_ItemDataBound for each slot, which reads the
                    // hour texts just formatted above, so the formatting has to come first.
                    DataTable hora = (DataTable)GetSessionObject("horas");
                    ((DataList)e.Row.FindControl("rptHora")).DataSource = hora;
                    ((DataList)e.Row.FindControl("rptHora")).DataBind();
                    break;

            
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
    /// <summary>
    /// Assigns the clicked room to the session reservation, or shows the validation errors when
    /// ValidarDatos throws.
    /// </summary>
    protected void grdSalas_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (ValidarDatos())
            {
                string idsala = ((Includes_Controles_RalsaraTexto)grdSalas.SelectedRow.FindControl("txtIdSala")).Text;
                if (idsala != string.Empty)
                {
                    RESERVA_REPETICION repeticion = (RESERVA_REPETICION)GetSessionObject("RESERVA_REPETICION");
                    // A single reservation in session is used first, otherwise the one inside the
                    // repeating reservation.
                    RESERVA reserva = (RESERVA)GetSessionObject("RESERVA") ?? repeticion.RESERVA;
                    // Loads the stored room by id; its values are then copied into a new SALA
                    // whose building comes from the current dropdown selection.
                    SALA s = new SALA(Int32.Parse(idsala));

                    SALA sala = new SALA();
                    sala.ID_SALA = Int32.Parse(idsala);
                    sala.ID_EDIFICIO = Int32.Parse(cboEdificio.SelectedValue);
                    sala.DESC_SALA = s.DESC_SALA;
                    sala.CAPACIDAD = s.CAPACIDAD;
                    sala.EMAIL_RESPONSABLE = s.EMAIL_RESPONSABLE;
                    sala.IMAGEN = s.IMAGEN;
                    sala.OBSERVACIONES = s.OBSERVACIONES;
                    sala.PREFERENCIAS = s.PREFERENCIAS;
                    sala.REPETICION_DIAS = s.REPETICION_DIAS;
                    sala.REPETICION_VECES = s.REPETICION_VECES;

                    sala.EDIFICIO = s.EDIFICIO;
                    sala.BAJA = s.BAJA;
                    sala.RESERVA = s.RESERVA;
                    sala.RESERVA_REPETICION = s.RESERVA_REPETICION;
                    sala.RESERVABLE = s.RESERVABLE;
                    sala.RESERVABLE_FIN_DE_SEMANA = s.RESERVABLE_FIN_DE_SEMANA;
                    sala.SALA_TIPO_RECURSO = s.SALA_TIPO_RECURSO;
                    sala.TIPO_SALA = s.TIPO_SALA;
                    sala.UBICACION = s.UBICACION;
                                        
                    reserva.SALA = sala;
                    // A repeating reservation also gets the room and is stored back in session.
                    if (repeticion != null)
                    {
                        repeticion.SALA = sala;
                        SetSessionObject("RESERVA_REPETICION", repeticion);
                    }

                    if (dpFechaInicio.Fecha.HasValue)
                    {
                        reserva.FECHA_INI = dpFechaInicio.Fecha.Value;
                    }
                    else
                    {
                        // Empty fields are stored as MinValue so RellenaCampos can tell them apart
                        // from real values when the dialog is opened again.
                        reserva.FECHA_INI = DateTime.MinValue;
                    }

                    if (txtHoraInicio.Hora.HasValue)
                    {
                        reserva.HORA_INI = txtHoraInicio.Hora.Value;
                    }
                    else
                    {
                        reserva.HORA_INI = TimeSpan.MinValue;
                    }


                    if (txtHoraFin.Hora.HasValue)
                    {
                        reserva.HORA_FIN = txtHoraFin.Hora.Value;
                    }
                    else
                    {
                        reserva.HORA_FIN = TimeSpan.MinValue;
                    }

                    SetSessionObject("RESERVA", reserva);
                }
                // The parent page is asked to refresh through its Actualizar function before the
                // modal closes; this runs even when the row had no room id.
                StringBuilder stb = new StringBuilder();
                stb.Append("\n<script language='javascript'>\n");
                stb.Append("function setMensaje() {");
                stb.Append("  window.parent.Actualizar();");
                stb.Append("  window.parent.$.modal.close();");
                stb.Append("}");
                stb.Append("window.setTimeout('setMensaje()', 1);\n");
                stb.Append("</script>\n");
                ScriptManager.RegisterStartupScript(Page, Page.GetType(),
                       ClientID + "_Cerrar", stb.ToString(), false);
            }
        }
        catch (BusinessException ex)
        {
            MostrarMensajeError(ex.Message);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
    #region VALIDACIONES
        //Ubicamos la barra en la hora actual.
        private void MoverBarraScroll()
        {
            if (grdSalas.Rows.Count > 0)
            {
                TimeSpan horaact=DateTime.Now.TimeOfDay;
                int horactual = horaact.Hours;
                int mins = Int32.Parse(ConfigurationManager.AppSettings["IntervaloMinutos"].ToString());
                int ancho = 250;
                StringBuilder stb = new StringBuilder();
                stb.Append("\n<script language='javascript'>\n");
                stb.Append( " CalcularHorizontalScroll(" + horactual * ancho + ");");
                stb.Append("</script>\n");
                ScriptManager.RegisterStartupScript(Page, Page.GetType(),
                       ClientID + "_Cerrar", stb.ToString(), false);
            }

        }

        /// <summary>
        /// Returns true when the date and both hours are present and the start is not after the
        /// end; otherwise throws a BusinessException holding an HTML list of messages, so it never
        /// returns false.
        /// </summary>
        private bool ValidarDatos()
        {
            bool hayErrores = false;
            StringBuilder sb = new StringBuilder();
            bool retorno = false;
            try
            {
                //Campos obligatorios
                if (!dpFechaInicio.Fecha.HasValue)
                {
                    // The list opens only at the first error, e.g. a missing date and start hour
                    // produce "<UL><LI>…</LI><LI>…</LI></UL>".
                    if (!hayErrores)
                    {
                        hayErrores = true;
                        sb.Append("<UL>");
                    }
                    sb.Append("<LI>" + Resources.Resource.Val_FechaInicio + "</LI>");
                }

                if (!txtHoraInicio.Hora.HasValue)
                {
                    if (!hayErrores)
                    {
                        hayErrores = true;
                        sb.Append("<UL>");
                    }
                    sb.Append("<LI>" + Resources.Resource.Val_HoraInicio + "</LI>");
                }

                if (!txtHoraFin.Hora.HasValue)
                {
                    if (!hayErrores)
                    {
                        hayErrores = true;
                        sb.Append("<UL>");
                    }
                    sb.Append("<LI>" + Resources.Resource.Val_HoraFin + "</LI>");
                }
                // The order check runs only when both hours exist; equal start and end hours pass.
                if (txtHoraInicio.Hora.HasValue)
                {
                    if (txtHoraFin.Hora.HasValue)
                    {
                        if (txtHoraInicio.Hora > txtHoraFin.Hora)
                        {
                            if (!hayErrores)
                            {
                                hayErrores = true;
                                sb.Append("<UL>");
                            }
                            sb.Append("<LI>" + Resources.Resource.Val_HoraInicioMayorHoraFin + "</LI>");
                        }
                    }
                }
                if (hayErrores)
                {
                    sb.Append("</UL>");
                }

                if (hayErrores)
                {
                    throw new BusinessException(sb.ToString());
                }

                retorno = true;
            }
            catch (BusinessException ex)
            {
                throw new BusinessException(ex.Message);
            }
            return retorno;
        }
    #endregion
}
