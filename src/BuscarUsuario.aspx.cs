/*
 * Shows a search page for users with a filtered, sortable and paged grid, and passes the chosen
 * row either to the edit page or to a parent window's script. Page_Load restores the sort and
 * filter state, dispatches the client's row click through ExecuteEvent, and runs the first search.
 * The query comes from USUARIO.Listar and is kept in session under "ListadoUsuario", so paging and
 * the Excel export reuse it. Sort state lives in the session keys "IsAscending" and
 * "OrdenadoPorAnterior", or "OrdenadoPorAnteriorLista" in list mode. GuardarFiltro saves the
 * search and sort state into "FiltroAnterior" before leaving the page, and EstablecerFiltro puts
 * it back once when the page is reopened with existeFiltro.
 */
using System; 
using System.Configuration;
using System.Data;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Configuration;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Globalization;
using Ralsara.LOG;
using RALVAVEX.GRSalas.BC;
using System.Web.Profile;
using Ralsara.ExceptionManagement;

// <summary>
// Busqueda de Usuarios 
// </summary>
public class BuscarUsuario : PageBase, System.Web.SessionState.IRequiresSessionState
{
    #region CONTROLES
    protected Includes_Toolbar ToolbarBusqueda;
    protected Includes_Controles_RalsaraTexto txtNombre;
    protected Includes_Controles_RalsaraTexto txtApellidos;
    protected Includes_Controles_RalsaraTexto txtEmail;
    protected CheckBox chkActivo;
    protected Label lblNumRegistros;
    protected GridView grdBuscar;
    #endregion

    #region PROPIEDADES
    /// <summary>
    /// Direct casts of the context profile and application to their typed classes; if the runtime
    /// object is of another type, the cast throws InvalidCastException.
    /// </summary>
    protected new DefaultProfile Profile
    {
        get { return (DefaultProfile)this.Context.Profile; }
    }
    protected new Global ApplicationInstance
    {
        get { return (Global)this.Context.ApplicationInstance; }
    }
    #endregion

    #region PAGE EVENTOS
    /// <summary>
    /// Page_PreInit
    /// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
        // Theme and master page can only be changed in PreInit, so both are chosen here. A missing
        // "theme" setting makes ToString throw a NullReferenceException.
        this.Theme = ConfigurationManager.AppSettings["theme"].ToString();

        if (Request.UserAgent != null && ((Request.UserAgent.IndexOf("AppleWebKit") > 0) || (Request.UserAgent.IndexOf("Unknown") > 0) || (Request.UserAgent.IndexOf("Chrome") > 0)))
        {
            // With the browser's adapters cleared, controls fall back to their default rendering
            // for these user agents.
            Request.Browser.Adapters.Clear();
        }

        // "lista" means the page runs inside a modal hosted by a parent window (see
        // window.parent.$.modal.close), so it gets the empty master. Any other value, or none,
        // gets the full master.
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

    /// <summary>
    /// Carga e inicialización de la página.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Response.Redirect(url) ends the response, so nothing below runs for a new session.
        if (Session.IsNewSession)
        {
            Response.Redirect("SessionTimeOut.aspx");
        }

        CompruebaUsuario();

        this.EstablecerApariencia();

        // This runs on every load. On a plain GET both values are null; null is not equal to
        // string.Empty, but switching on null matches no case, so nothing happens.
        ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);

        if (!Page.IsPostBack)
        {
            // List mode seeds this key because OrdenarPor calls ToString on it without a null
            // check.
            if (Request.Params["TipoBusqueda"] != null && Request.Params["TipoBusqueda"].ToString() == "lista")
            {
                SetSessionObject("OrdenadoPorAnteriorLista", "descripcion");
            }
            SetSessionObject("IsAscending", " asc");
            SetSessionObject("OrdenadoPorAnterior", "");
            // This search uses the still-empty text boxes. When a saved filter exists,
            // EstablecerFiltro searches again with the restored values.
            this.BuscarDatos("Descripcion");

            // existeFiltro=false discards any saved filter. With no parameter at all,
            // "FiltroAnterior" is left as it is.
            if (Request.Params["existeFiltro"] != null)
            {
                if (Request.Params["existeFiltro"].ToString() == "false")
                {
                    SetSessionObject("FiltroAnterior", null);
                }
                else
                {
                    this.EstablecerFiltro();
                }
            }
        }
    }
    #endregion

    #region METODOS

    /// <summary>
    /// Establece la apariencia generica de la pantalla
    /// </summary> 
    private void EstablecerApariencia()
    {
        Page.Title = this.rmGlobal("BusquedaUsuariosAdministradores");
        ToolbarBusqueda.Titulo = this.rmGlobal("BusquedaUsuariosAdministradores");
    }
    #endregion
    
    #region EVENTOS CONTROLES
    /// <summary>
    /// Control de eventos
    /// </summary>
    public void ExecuteEvent(string eventTarget, string eventArg)
    {
        if (eventTarget != string.Empty)
        {
            switch (eventTarget)
            {
                case "filaSeleccionada":
                    string SeleccionFila = eventArg;
                    this.SeleccionRegistro(SeleccionFila);
                    break;
            }
        }
    }

    /// <summary>
    /// Evento que selecciona una fila del listado
    /// </summary>
    private void SeleccionRegistro(string idFila)
    {
        // idFila is the row index sent by the client onclick handler, relative to the grid's
        // current page, because Rows holds only the visible page. The record key is read from the
        // row's "txtCodigo" TextBox, and a non-numeric idFila makes int.Parse throw.
        string id = ((TextBox)grdBuscar.Rows[int.Parse(idFila)].FindControl("txtCodigo")).Text;

        try
        {
            if (Request.Params["TipoBusqueda"] != null)
            {
                if (Request.Params["TipoBusqueda"].ToString() == "lista")
                {
                    if (Request.Params["Fnc_Actualiza_Busqueda"] != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        StringWriter sw = new StringWriter(sb);

                        // The script tags are written by hand because RegisterStartupScript is
                        // called with addScriptTags false.
                        sw.WriteLine("<script>");
                        string accion = Request.Params["Fnc_Actualiza_Busqueda"].ToString();
                        switch (accion)
                        {
                            case "ActualizaUsuario":
                                // For the "ActualizaUsuario" action, the parent window receives
                                // the id and a fixed action name. Any other action value skips
                                // this call and only closes the modal.
                                sw.WriteLine("window.parent.ActualizaBusquedaAbogado(" + ValorScript(id) + ",'ActualizaAbogado');");
                                break;
                        }
                        sw.WriteLine("window.parent.$.modal.close();");
                        sw.WriteLine("</script>");

                        if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTareasBusq"))
                        {
                            ScriptManager.RegisterStartupScript(Page, Page.GetType(), this.ClientID + "ScriptActualizaTareasBusq", sw.ToString(), false);
                        }
                    }
                }
                else
                {
                    this.AbrirEdicion(id);
                }
            }
            else
            {
                this.AbrirEdicion(id);
            }
        }
        catch (Exception Ex)
        {
            throw new System.Exception(Ex.Message);
        }
    }

    /// <summary>
    /// Devuelve el identificador como literal de script
    /// </summary>
    private static string ValorScript(string id)
    {
        // A numeric id becomes a bare number literal, for example "42" gives 42. Anything else
        // becomes a quoted, escaped JavaScript string, for example A7 gives "A7".
        long numero;
        if (long.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out numero))
        {
            return numero.ToString(CultureInfo.InvariantCulture);
        }
        return HttpUtility.JavaScriptStringEncode(id, true);
    }

    /// <summary>
    /// Abrir Edicion
    /// </summary>
    private void AbrirEdicion(string id)
    {
        try
        {
            // The filter is saved before redirecting so that Usuario.aspx can come back with
            // existeFiltro=true and restore the search. Redirect with false does not end the
            // response, so the rest of the page lifecycle still runs.
            GuardarFiltro();
            SetSessionObject("ID", id);
            Response.Redirect("Usuario.aspx?existeFiltro=true", false);
        }
        catch (Exception Ex)
        {
            throw new System.Exception(Ex.Message);
        }
    }

    /// <summary>
    /// Realiza la busqueda de datos
    /// </summary>    
    private void BuscarDatos(string OrdenadoPor)
    {
        try
        {
            // Every search resets the sort state to the default; EstablecerFiltro applies the
            // saved values again after calling this method.
            SetSessionObject("IsAscending", " asc");
            SetSessionObject("OrdenadoPorAnterior", "");

            // OrdenadoPor is passed through as an order string, either a bare column such as
            // "Descripcion" or one with a direction, as built in EstablecerFiltro.
            IQueryable ListadoUsuario = USUARIO.Listar(txtNombre.Text, txtApellidos.Text, txtEmail.Text, chkActivo.Checked, OrdenadoPor);
            grdBuscar.DataSource = ListadoUsuario;
            // The query object is kept in session so that paging and the Excel export rebind the
            // same result without calling Listar again.
            Session["ListadoUsuario"] = ListadoUsuario;
            // A new search always starts on the first page.
            if (grdBuscar.PageCount > 0) { grdBuscar.PageIndex = 0; }
            grdBuscar.DataBind();

            this.lblNumRegistros.Text = string.Empty;
            if (ListadoUsuario.Count() > 0)
            {
                this.lblNumRegistros.Text = Resources.Resource.ResultadoBusqueda + " [" + ListadoUsuario.Count().ToString() + "  " + Resources.Resource.Registros + "]";
            }
        }
        catch (Exception Ex)
        {
            throw new System.Exception(Ex.Message);
        }
    }

    /// <summary>
    /// Cierra la busqueda
    /// </summary>    
    protected void Salir_Click(object sender, EventArgs e)
    {
        // Inside a modal, exit only closes the parent's modal. Otherwise the cached result is
        // dropped and the user goes back to the home page.
        if (Request.Params["TipoBusqueda"] != null)
        {
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);

            sw.WriteLine("<script>");
            sw.WriteLine("window.parent.$.modal.close();");
            sw.WriteLine("</script>");

            if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTareas"))
            {
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), this.ClientID + "ScriptActualizaTareas", sw.ToString(), false);
            }
        }
        else
        {
            Session.Remove("ListadoUsuario");
            Response.Redirect("Default.aspx");
        }
    }

    /// <summary>
    /// Busca los objetos que cumplen la condición de la búsqueda
    /// </summary>
    protected void Buscar_Click(object sender, EventArgs e)
    {
        this.BuscarDatos("Descripcion");
    }

    /// <summary>
    /// Evento que espera la señal de creación de un Usuario.
    /// </summary>
    protected void Nuevo_Click(object sender, EventArgs e)
    {
        // Unlike AbrirEdicion, this path does not set the "ID" session value before going to
        // Usuario.aspx.
        GuardarFiltro();
        Response.Redirect("Usuario.aspx?existeFiltro=true");
    }

    /// <summary>
    /// Se invoca al pulsar en el boton de Excel
    /// </summary>
    protected void Excel_Click(object sender, EventArgs e)
    {
        // Export needs a previous search, because the exported data is the cached query copied to
        // the key the export page reads.
        if (GetSessionObject("ListadoUsuario") == null)
        {
            this.MostrarMensajeError("No se ha encontrado la fuente de datos para exportar a Excel");
            return;
        }

        Session.Add("__dataToExportToExcel__", this.GetSessionObject("ListadoUsuario"));

        StringBuilder sb = new StringBuilder();
        StringWriter sw = new StringWriter(sb);

        sw.WriteLine("<script>");
        // Centres a 900x650 window. For example, with an available height of 1050, Top = (1050 -
        // 650) / 2 = 200.
        sw.WriteLine("var Top = (screen.availHeight - 650) / 2;");
        sw.WriteLine("var Left = (screen.availWidth - 900) / 2;");
        sw.WriteLine("FrmBusquedaCtrlPadre = window.open('Includes/ExcelReport.aspx', 'FrmExcelReport', 'titlebar=yes,status=yes, resizable=yes, menubar=yes, height=650px,width=900px,top=' + Top + ',left=' + Left);");
        sw.WriteLine("</script>");

        if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptExcel"))
        {
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "ScriptExcel", sw.ToString(), false);
        }
    }

    /// <summary>
    /// Guardar el filtro para ésta página
    /// </summary>
    private void GuardarFiltro()
    {
        try
        {
            // The direction is normalised to exactly " asc" or " desc", and a missing value counts
            // as ascending. EstablecerFiltro depends on this leading-space form.
            FiltroUsuario Filtro = new FiltroUsuario();
            Filtro.NOMBRE = this.txtNombre.Text;
            Filtro.APELLIDOS = this.txtApellidos.Text;
            Filtro.EMAIL = this.txtEmail.Text;
            Filtro.ACTIVO = chkActivo.Checked;

            if (GetSessionObject("OrdenadoPorAnterior") != null)
            {
                Filtro.OrderColumn = this.GetSessionObject("OrdenadoPorAnterior").ToString();
            }
            else
            {
                Filtro.OrderColumn = "";
            }
            if (GetSessionObject("IsAscending") != null)
            {
                if (this.GetSessionObject("IsAscending").ToString() == " asc")
                {
                    Filtro.OrderDirection = " asc";
                }
                else
                {
                    Filtro.OrderDirection = " desc";
                }
            }
            else
            {
                Filtro.OrderDirection = " asc";
            }
            // The current page is saved so the user comes back to the same grid page.
            Filtro.PageIndex = grdBuscar.PageIndex;
            SetSessionObject("FiltroAnterior", Filtro);
        }
        catch (Exception Ex)
        {
            throw new System.Exception(Ex.Message);
        }
    }

    /// <summary>
    /// Establecer el filtro para ésta página
    /// </summary>
    private void EstablecerFiltro()
    {
        try
        {
            if (GetSessionObject("FiltroAnterior") != null)
            {
                FiltroUsuario Filtro = (FiltroUsuario)GetSessionObject("FiltroAnterior");
                this.txtNombre.Text = Filtro.NOMBRE.ToString();
                this.txtApellidos.Text = Filtro.APELLIDOS.ToString();
                this.txtEmail.Text = Filtro.EMAIL.ToString();
                // The cast assumes ACTIVO was stored as a bool, which GuardarFiltro always does.
                this.chkActivo.Checked = (bool)Filtro.ACTIVO;
                string Orden = "Descripcion";
                if (Filtro.OrderColumn != string.Empty)
                {
                    Orden = Filtro.OrderColumn;
                }
                string tipoOrden = " asc";
                if (Filtro.OrderDirection != string.Empty)
                {
                    tipoOrden = Filtro.OrderDirection;
                }
                // For example, a stored column "Nombre" with direction " desc" gives "Nombre" plus
                // a space plus " desc". An empty column falls back to "Descripcion".
                Orden = Orden + " " + tipoOrden;
                BuscarDatos(Orden);
                // BuscarDatos deja el orden y la página por defecto: se vuelven a poner los del filtro
                SetSessionObject("OrdenadoPorAnterior", Filtro.OrderColumn);
                SetSessionObject("IsAscending", tipoOrden);
                // BuscarDatos set the page to 0, so the saved page is applied and the grid is
                // bound again with the data source BuscarDatos left in place.
                this.grdBuscar.PageIndex = Filtro.PageIndex;
                this.grdBuscar.DataBind();
                // Clearing the saved filter makes the restore happen only once.
                this.SetSessionObject("FiltroAnterior", null);
            }
        }
        catch (Exception Ex)
        {
            throw new System.Exception(Ex.Message);
        }
    }

    /// <summary>
    /// Evento que permite ordenar por una columna el Grid
    /// </summary>
    public void OrdenarPor(object sender, EventArgs e)
    {
        string txtIsAscending = " asc";
        if (GetSessionObject("IsAscending") != null)
        {
            txtIsAscending = this.GetSessionObject("IsAscending").ToString();
        }
        string sOrdenadoPorAnterior = "";
        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
            {
                sOrdenadoPorAnterior = this.GetSessionObject("OrdenadoPorAnteriorLista").ToString();
            }
            else
            {
                sOrdenadoPorAnterior = this.GetSessionObject("OrdenadoPorAnterior").ToString();
            }
        }
        else
        {
            if (this.GetSessionObject("OrdenadoPorAnterior") != null)
            {
                sOrdenadoPorAnterior = this.GetSessionObject("OrdenadoPorAnterior").ToString();
            }
        }

        // The sender must be a LinkButton whose CommandName is the column to sort by; any other
        // control makes the cast throw.
        string sOrderColumn = ((LinkButton)sender).CommandName.ToString();
        // The direction flips on each click. Example: stored " asc", previous "Nombre", clicked
        // "Nombre" gives " desc" and the order "Nombre desc".
        if (txtIsAscending.StartsWith(" desc"))
        {
            SetSessionObject("IsAscending", " asc");
            txtIsAscending = " asc";
        }
        else
        {
            SetSessionObject("IsAscending", " desc");
            txtIsAscending = " desc";
        }
        // Clicking a different column always starts ascending. Example: previous "Nombre", clicked
        // "Email" gives "Email asc", whatever was stored.
        if (sOrderColumn.ToLower() != sOrdenadoPorAnterior.ToLower())
        {
            SetSessionObject("IsAscending", " asc");
            txtIsAscending = " asc";
        }
        string txtOrdenadoPor = ((LinkButton)sender).CommandName.ToString() + txtIsAscending;
        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
            {
                SetSessionObject("OrdenadoPorAnteriorLista", sOrderColumn);
            }
            else
            {
                SetSessionObject("OrdenadoPorAnterior", sOrderColumn);
            }
        }
        else
        {
            SetSessionObject("OrdenadoPorAnterior", sOrderColumn);
        }

        // Unlike BuscarDatos, this does not reset PageIndex, so the grid stays on its current page
        // with the new order.
        IQueryable ListadoUsuario = USUARIO.Listar(txtNombre.Text, txtApellidos.Text, txtEmail.Text, chkActivo.Checked, txtOrdenadoPor);
        grdBuscar.DataSource = ListadoUsuario;
        Session["ListadoUsuario"] = ListadoUsuario;
        grdBuscar.DataBind();
    }

    /// <summary>
    /// Se lanza al enlazar cada fila del grid
    /// </summary>   
    protected void grdBuscar_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            switch (e.Row.RowType)
            {
                case DataControlRowType.Header:
                    if (GetSessionObject("OrdenadoPorAnterior") != null)
                    {
                        if (this.GetSessionObject("OrdenadoPorAnterior").ToString() != string.Empty)
                        {
                            for (int index = 0; index <= e.Row.Cells.Count - 1; index++)
                            {
                                // Each header cell is expected to hold a LinkButton at
                                // Controls[1]; any other layout makes the cast throw, which is
                                // then rethrown.
                                string valorComprobacion = ((System.Web.UI.WebControls.LinkButton)(e.Row.Cells[index].Controls[1])).CommandName;
                                // Contains is a substring test, so a stored "Nombre" also marks a
                                // header whose CommandName merely includes that text.
                                if (valorComprobacion.Contains(this.GetSessionObject("OrdenadoPorAnterior").ToString()))
                                {
                                    // Trimming turns the stored " asc" into "asc", which becomes
                                    // the header's CSS class; anything else is shown as "desc".
                                    if ((this.GetSessionObject("IsAscending")).ToString().Trim().ToLower() == "asc")
                                    {
                                        e.Row.Cells[index].CssClass = "asc";
                                    }
                                    else
                                    {
                                        e.Row.Cells[index].CssClass = "desc";
                                    }
                                }
                            }
                        }
                    }
                    break;
                case DataControlRowType.DataRow:
                    e.Row.Style.Add("cursor", "hand");
                    e.Row.Attributes.Add("onmouseover", "this.style.backgroundColor='#DBDDDE'");
                    e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=''");
                    // The client function FilaSeleccionada receives the page-relative row index,
                    // which comes back through ExecuteEvent as "filaSeleccionada" and goes to
                    // SeleccionRegistro.
                    e.Row.Attributes.Add("onclick", "FilaSeleccionada(" + e.Row.RowIndex.ToString() + ");");
                    break;
            }
        }
        catch (Exception Ex)
        {
            throw new System.Exception(Ex.Message);
        }
    }

    /// <summary>
    /// Se lanza al cambiar de página en el grid
    /// </summary>   
    protected void grdBuscar_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        // The grid must take the new index itself because it is bound manually, not through a data
        // source control.
        grdBuscar.PageIndex = e.NewPageIndex;
        // Si está MODIFICANDO Y AVANZAMOS DE PÁGINA, PASA DE MODIFICANDO A LEER
        if (grdBuscar.EditIndex != -1)
        {
            grdBuscar.EditIndex = -1;
        }
        // Paging rebinds the query cached in session, so the filter and sort of the last search or
        // sort click are kept.
        grdBuscar.DataSource = Session["ListadoUsuario"];
        grdBuscar.DataBind();
    }
    #endregion
}
