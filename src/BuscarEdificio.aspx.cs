/*
 * Runs a building search page: it filters buildings by name, a deregistered flag, country and time
 * zone, shows them in a sortable, paged grid, and passes a clicked row either to the Edificio.aspx
 * editor or to a parent window's callback. Page_PreInit chooses the master page from TipoBusqueda.
 * Page_Load dispatches client-posted row clicks through ExecuteEvent, and on first load fills the
 * dropdowns, runs a default search and may restore a saved filter. Session keys tie the methods
 * together: IsAscending and OrdenadoPorAnterior(Lista) hold the sort state, ListadoEdificio holds
 * the last result for paging and Excel, and FiltroAnterior carries the filter to the editor and
 * back.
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
using System.Xml.Linq;
using System.Text;
using System.IO;
using RALVAVEX.GRSalas.BC;
using RALVAVEX.GRSalas.BC.WSRalvavexBuscador;

public partial class BuscarEdificio : PageBase
{
    #region Eventos
    protected void Page_PreInit(object sender, EventArgs e)
    {
        // The theme has to be set in PreInit. ToString on a missing "theme" key throws
        // NullReferenceException.
        this.Theme = ConfigurationManager.AppSettings["theme"].ToString();
        // IndexOf > 0 only matches a token that appears after the first character of the agent
        // string. Clearing the adapters makes these browsers render controls with their default
        // markup.
        if (Request.UserAgent != null && (Request.UserAgent.IndexOf("AppleWebKit") > 0 || Request.UserAgent.IndexOf("Unknown") > 0 || Request.UserAgent.IndexOf("Chrome") > 0))
        {
            Request.Browser.Adapters.Clear();
        }

        // "lista" selects an empty master so the page can sit inside a modal in a parent window,
        // which the scripts below close. Any other value, or none, uses the full master.
        // MasterPageFile can only be changed in PreInit.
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

        // A new session has lost the country list and the saved filter, so the user is sent to the
        // timeout page. The default Redirect ends the request.
        if (this.Session.IsNewSession)
        {
            this.Response.Redirect("SessionTimeOut.aspx");
        }
               
        CompruebaUsuario();

        EstablecerApariencia();

        // These fields are posted by the onclick that grdBuscar_RowDataBound adds to each row. The
        // call runs before the IsPostBack check, so clicks are handled on postbacks. An absent
        // field gives null, which matches no case.
        this.ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);

        if (!Page.IsPostBack)
        {
            if (Request.Params["TipoBusqueda"] != null)
            {
                if (Request.Params["TipoBusqueda"].ToString() == "lista")
                {
                    // This seeds the list-mode previous column, which OrdenarPor reads without a
                    // null check. The lowercase value still matches "Descripcion" because that
                    // comparison ignores case.
                    SetSessionObject("OrdenadoPorAnteriorLista", "descripcion");
                }
            }

            // InicializarCampos has to run before BuscarDatos, because the search parses the
            // dropdown selections it sets up.
            InicializarCampos();
            BuscarDatos("Descripcion");

            // existeFiltro=false discards the saved filter, any other value restores it, and an
            // absent parameter leaves it untouched.
            if (Request.Params["existeFiltro"] != null)
            {
                if (Request.Params["existeFiltro"].ToString() == "false")
                {
                    SetSessionObject("FiltroAnterior", null);
                }
                else
                {
                    EstablecerFiltro();
                }
            }
        }
    }
    #endregion

    #region Metodos
    /// <summary>
    /// Fills the time zone and country dropdowns and resets the sort state to ascending with no
    /// previous column. Each list gets a leading empty-valued "all" item, which BuscarDatos turns
    /// into a null filter.
    /// </summary>
    private void InicializarCampos()
    {
        try
        {
            //CargaZonaHoraria
            this.cboZonaHoraria.DataSource = TIME_ZONE.Listar();
            this.cboZonaHoraria.DataValueField = "Codigo";
            this.cboZonaHoraria.DataTextField = "Descripcion";            
            this.cboZonaHoraria.DataBind();
            this.cboZonaHoraria.Items.Insert(0, new ListItem(Resources.Resource.Todas.ToString(), ""));
                        

            // The countries come from session. Entries with blank descriptions are dropped before
            // binding.
            var paises = (WsPais[])GetSessionObject("PAISES_SESION");
            if (paises != null)
            {
                cboPais.Items.Clear();

                cboPais.DataSource = (from R in paises
                                      where R.DESC_PAIS.Trim() != string.Empty
                                      select R);

                cboPais.DataValueField = "ID_PAIS";
                cboPais.DataTextField = "DESC_PAIS";
                cboPais.DataBind();
                cboPais.Items.Insert(0, new ListItem(Resources.Resource.Todos, ""));
            }
            else
            {
                cboPais.Items.Clear();
                // Without a country array, the only item has value "-1". BuscarDatos parses this
                // to -1 rather than null.
                cboPais.Items.Insert(0, new ListItem(Resources.Resource.Todos, "-1"));
            }

            SetSessionObject("IsAscending", " asc");
            SetSessionObject("OrdenadoPorAnterior", "");

        }
        catch (Exception ex)
        {
            // Rethrows as a plain Exception that carries only the original message.
            throw new Exception(ex.Message);
        }
    }

    private void EstablecerApariencia()
    {
        this.Page.Title = this.rmGlobal("BusquedaEdificios");
        this.ToolbarBusqueda.Titulo = this.rmGlobal("BusquedaEdificios");
    }

    /// <summary>
    /// Only the "filaSeleccionada" target is handled. eventArg is the row index within the grid's
    /// current page.
    /// </summary>
    public void ExecuteEvent(string eventTarget, string eventArg)
    {
        if (eventTarget != string.Empty)
        {
            switch (eventTarget)
            {
                case "filaSeleccionada":
                    {
                        string idFila = eventArg;
                        SeleccionRegistro(idFila);
                        break;
                    }
            }
        }
    }

    private void SeleccionRegistro(string idFila)
    {
        // The index is parsed and looked up outside the try. A non-numeric index throws
        // FormatException, and one outside the current page's rows throws
        // ArgumentOutOfRangeException. The hidden txtCodigo box holds the building id.
        String id = ((TextBox)this.grdBuscar.Rows[int.Parse(idFila)].FindControl("txtCodigo")).Text;

        try
        {
            if (Request.Params["TipoBusqueda"] != null)
            {
                if (Request.Params["TipoBusqueda"].ToString() == "lista")
                {
                    // In list mode the page does nothing unless Fnc_Actualiza_Busqueda is present.
                    // When it is, a script is emitted that closes the parent's modal. Only
                    // "ActualizaUsuario" also calls a parent callback first.
                    if (Request.Params["Fnc_Actualiza_Busqueda"] != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        StringWriter sw = new StringWriter(sb);
                        sw.WriteLine("<script>");

                        switch (Request.Params["Fnc_Actualiza_Busqueda"].ToString())
                        {
                            case "ActualizaUsuario":
                                {
                                    // The id must be numeric. For example, "42" emits
                                    // window.parent.ActualizaBusquedaAbogado(42,'ActualizaAbogado');
                                    sw.WriteLine("window.parent.ActualizaBusquedaAbogado(" + int.Parse(id) + ",'ActualizaAbogado');");
                                    break;
                                }
                        }
                        sw.WriteLine("window.parent.$.modal.close();");
                        sw.WriteLine("</script>");

                        if (!this.Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTareasBusq"))
                        {
                            // A startup script runs once the postback response loads in the frame.
                            // The false argument is needed because the string already contains its
                            // script tags.
                            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), this.ClientID + "ScriptActualizaTareasBusq", sw.ToString(), false);
                        }

                    }
                }
                else
                {
                    // Any TipoBusqueda other than "lista" opens the editor, just as when the
                    // parameter is missing.
                    this.AbrirEdicion(id);
                }
            }
            else
            {
                this.AbrirEdicion(id);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Saves the filter before leaving so that the return to this page with existeFiltro=true can
    /// rebuild the grid. The building id travels in session key "ID". Redirect with false does not
    /// abort the thread, so the page lifecycle finishes.
    /// </summary>
    private void AbrirEdicion(string id)
    {
        try
        {
            GuardarFiltro();
            SetSessionObject("ID", id);
            this.Response.Redirect("Edificio.aspx?existeFiltro=true", false);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// OrdenadoPor goes straight to EDIFICIO.Listar as a sort expression, for example "Descripcion"
    /// or "Descripcion  desc" from EstablecerFiltro.
    /// </summary>
    private void BuscarDatos(string OrdenadoPor)
    {
        try
        {

            int? idPais = null;
            // An empty value is the "all" item and means no country filter.
            if (this.cboPais.SelectedValue != string.Empty)
            {
                idPais = int.Parse(this.cboPais.SelectedValue);
            }

            int? idZonaHoraria = null;
            if (this.cboZonaHoraria.SelectedValue != string.Empty)
            {
                idZonaHoraria = int.Parse(this.cboZonaHoraria.SelectedValue);
            }

            // A fresh search clears the remembered header sort. EstablecerFiltro therefore sets it
            // again after calling this method.
            SetSessionObject("IsAscending", " asc");
            SetSessionObject("OrdenadoPorAnterior", "");

            var listEdificios = EDIFICIO.Listar(this.txtNombre.Text, this.chkBaja.Checked, idPais, idZonaHoraria, OrdenadoPor);
            this.grdBuscar.DataSource = listEdificios;
            // The result is cached so paging and the Excel export can reuse it without a new
            // query.
            this.Session["ListadoEdificio"] = listEdificios;
            // PageCount still reflects the previous binding here. Resetting the page to 0 makes
            // new results start on the first page.
            if (this.grdBuscar.PageCount > 0)
            {
                grdBuscar.PageIndex = 0;
            }
            this.grdBuscar.DataBind();

            this.lblNumRegistros.Text = string.Empty;
            // With no rows the label stays empty. With 12 rows it shows the result text, then
            // "[12", two spaces and the records text, then "]".
            if (listEdificios.Count() > 0)
            {
                this.lblNumRegistros.Text = Resources.Resource.ResultadoBusqueda + " [" + listEdificios.Count().ToString() + "  " + Resources.Resource.Registros + "]";
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }


    #endregion

    #region Eventos Formulario
    /// <summary>
    /// Any TipoBusqueda value, not only "lista", is treated as a modal and simply closed. Otherwise
    /// the cached list is dropped and the user goes to Default.aspx.
    /// </summary>
    protected void Salir_Click(object sender, EventArgs e)
    {
        if (Request.Params["TipoBusqueda"] != null)
        {
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            sw.WriteLine("<script>");
            sw.WriteLine("window.parent.$.modal.close();");
            sw.WriteLine("</script>");

            if (!this.Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTareas"))
            {
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), this.ClientID + "ScriptActualizaTareas", sw.ToString(), false);
            }
        }
        else
        {
            this.Session.Remove("ListadoEdificio");
            this.Response.Redirect("Default.aspx");
        }
    }

    protected void Buscar_Click(object sender, EventArgs e)
    {
        this.BuscarDatos("Descripcion");
    }

    /// <summary>
    /// The filter is saved here as well, so coming back from a new building restores the search.
    /// </summary>
    protected void Nuevo_Click(object sender, EventArgs e)
    {
        GuardarFiltro();
        this.Response.Redirect("Edificio.aspx?existeFiltro=true");
    }

    /// <summary>
    /// The export reads the cached list, so it reflects the last search or sort, not the current
    /// form values.
    /// </summary>
    protected void Excel_Click(object sender, EventArgs e)
    {
        if (GetSessionObject("ListadoEdificio") == null)
        {
            MostrarMensajeError("No se ha encontrado la fuente de datos para exportar a Excel");
        }
        else
        {
            //Configuración del datasource se ejecutará al abrir la ventana hija en el evento "page_load" del navegador
            this.Session.Add("__dataToExportToExcel__", GetSessionObject("ListadoEdificio"));

            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            sw.WriteLine("<script>");
            // The 900x650 window is centred. With availHeight 1050, Top = (1050 - 650) / 2 = 200.
            sw.WriteLine("var Top = (screen.availHeight - 650) / 2;");
            sw.WriteLine("var Left = (screen.availWidth - 900) / 2;");
            sw.WriteLine("FrmBusquedaCtrlPadre = window.open('Includes/ExcelReport.aspx', 'FrmExcelReport', 'titlebar=yes,status=yes, resizable=yes, menubar=yes, height=650px,width=900px,top=' + Top + ',left=' + Left);");
            sw.WriteLine("</script>");

            if (!this.Page.ClientScript.IsClientScriptBlockRegistered("ScriptExcel"))
            {
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "ScriptExcel", sw.ToString(), false);
            }
        }
    }

    /// <summary>
    /// Takes a snapshot of the form fields, the sort column, the sort direction and the grid page
    /// into FiltroAnterior. The direction is normalised: anything other than " asc" is stored as "
    /// desc", and a missing value becomes " asc".
    /// </summary>
    private void GuardarFiltro()
    {
        try
        {
            FiltroEdificio filtro = new FiltroEdificio();
            filtro.NOMBRE = this.txtNombre.Text;
            filtro.BAJA = this.chkBaja.Checked;

            filtro.ID_PAIS = null;
            if (this.cboPais.SelectedValue != string.Empty)
            {
                filtro.ID_PAIS = int.Parse(this.cboPais.SelectedValue);
            }

            filtro.ID_ZONA_HORARIA = null;
            if (this.cboZonaHoraria.SelectedValue != string.Empty)
            {
                filtro.ID_ZONA_HORARIA = int.Parse(this.cboZonaHoraria.SelectedValue);
            }

            if (GetSessionObject("OrdenadoPorAnterior") != null)
            {
                filtro.OrderColumn = GetSessionObject("OrdenadoPorAnterior").ToString();
            }
            else
            {
                filtro.OrderColumn = "";
            }

            if (GetSessionObject("IsAscending") != null)
            {
                if (GetSessionObject("IsAscending").ToString() == " asc")
                {
                    filtro.OrderDirection = " asc";
                }
                else
                {
                    filtro.OrderDirection = " desc";
                }
            }
            else
            {
                filtro.OrderDirection = " asc";
            }

            filtro.PageIndex = grdBuscar.PageIndex;

            SetSessionObject("FiltroAnterior", filtro);

        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Restores a filter saved by GuardarFiltro, reruns the search with its sort, moves to its
    /// page, and then clears it so it applies only once.
    /// </summary>
    private void EstablecerFiltro()
    {
        try
        {
            if (GetSessionObject("FiltroAnterior") != null)
            {
                FiltroEdificio filtro = (FiltroEdificio)GetSessionObject("FiltroAnterior");
                this.txtNombre.Text = filtro.NOMBRE.ToString();
                // GuardarFiltro always sets BAJA, so Value is present for filters it saved.
                this.chkBaja.Checked = filtro.BAJA.Value;

                if (filtro.ID_PAIS.HasValue)
                {
                    this.cboPais.SelectedValue = filtro.ID_PAIS.Value.ToString();
                }
                else
                {
                    this.cboPais.SelectedValue = string.Empty;
                }

                if (filtro.ID_ZONA_HORARIA.HasValue)
                {
                    this.cboZonaHoraria.SelectedValue = filtro.ID_ZONA_HORARIA.Value.ToString();
                }
                else
                {
                    this.cboZonaHoraria.SelectedValue = string.Empty;
                }


                // An empty OrderColumn means no header sort was used, so the default column
                // applies.
                string colSorted = "Descripcion";
                if (filtro.OrderColumn != string.Empty)
                {
                    colSorted = filtro.OrderColumn;
                }

                string orderSorted = " asc";
                if (filtro.OrderDirection != string.Empty)
                {
                    orderSorted = filtro.OrderDirection;
                }

                // The direction already starts with a space, so "Descripcion" plus " desc" gives
                // "Descripcion  desc".
                colSorted = colSorted + " " + orderSorted;
                this.BuscarDatos(colSorted);
                // BuscarDatos has just reset the sort state, so the saved column and direction are
                // written back for the header marker and the next toggle.
                SetSessionObject("OrdenadoPorAnterior", filtro.OrderColumn);
                SetSessionObject("IsAscending", orderSorted);
                // The page is set after the search, which forced page 0, and then the grid is
                // rebound to show it.
                this.grdBuscar.PageIndex = filtro.PageIndex;
                this.grdBuscar.DataBind();

                SetSessionObject("FiltroAnterior", null);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Handles a sort header LinkButton. Clicking the same column again toggles the direction, and
    /// a different column starts ascending. For example, if the previous sort was "Descripcion"
    /// asc, clicking it gives " desc", while clicking "Pais" gives " asc".
    /// </summary>
    public void OrdenarPor(object sender, EventArgs e)
    {
        string IsAscending = " asc";
        if (GetSessionObject("IsAscending") != null)
        {
            IsAscending = GetSessionObject("IsAscending").ToString();
        }
        string ordenadoPorAnterior = "";
        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
            {
                // List mode keeps its previous column under a separate key, seeded in Page_Load.
                ordenadoPorAnterior = GetSessionObject("OrdenadoPorAnteriorLista").ToString();
            }
            else
            {
                ordenadoPorAnterior = GetSessionObject("OrdenadoPorAnterior").ToString();
            }
        }
        else
        {
            if (GetSessionObject("OrdenadoPorAnterior") != null)
            {
                ordenadoPorAnterior = GetSessionObject("OrdenadoPorAnterior").ToString();
            }
        }

        string nombreColumna = ((LinkButton)sender).CommandName.ToString();

        // Stored directions start with a space, which is why this test checks " desc".
        if (IsAscending.StartsWith(" desc"))
        {
            SetSessionObject("IsAscending", " asc");
            IsAscending = " asc";
        }
        else
        {
            SetSessionObject("IsAscending", " desc");
            IsAscending = " desc";
        }

        // The comparison ignores case, so the seeded "descripcion" matches a "Descripcion"
        // command.
        if (nombreColumna.ToLower() != ordenadoPorAnterior.ToLower())
        {
            SetSessionObject("IsAscending", " asc");
            IsAscending = " asc";
        }

        //Ordenamos el Datagrid por medio de la clausula OrderBy del linq
        string Ordenacion = ((LinkButton)sender).CommandName.ToString() + IsAscending;


        int? idPais = null;
        if (this.cboPais.SelectedValue != string.Empty)
        {
            idPais = int.Parse(this.cboPais.SelectedValue);
        }

        int? idZonaHoraria = null;
        if (this.cboZonaHoraria.SelectedValue != string.Empty)
        {
            idZonaHoraria = int.Parse(this.cboZonaHoraria.SelectedValue);
        }


        // The query is run again with the current form values instead of re-sorting the cached
        // list.
        var listEdificios = EDIFICIO.Listar(this.txtNombre.Text, this.chkBaja.Checked, idPais, idZonaHoraria, Ordenacion);

        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
            {
                SetSessionObject("OrdenadoPorAnteriorLista", nombreColumna);
            }
            else
            {
                SetSessionObject("OrdenadoPorAnterior", nombreColumna);
            }
        }
        else
        {
            SetSessionObject("OrdenadoPorAnterior", nombreColumna);
        }

        this.grdBuscar.DataSource = listEdificios;
        this.Session["ListadoEdificio"] = listEdificios;
        // PageIndex is not reset, so the grid stays on its current page of the re-sorted data.
        this.grdBuscar.DataBind();
    }

    protected void grdBuscar_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            switch (e.Row.RowType)
            {
                case DataControlRowType.Header:
                    {
                        if (this.GetSessionObject("OrdenadoPorAnterior") != null)
                        {
                            if (this.GetSessionObject("OrdenadoPorAnterior").ToString() != string.Empty)
                            {
                                for (int i = 0; i <= e.Row.Cells.Count - 1; i++)
                                {
                                    // Each header cell's second control is cast to LinkButton. A
                                    // header laid out differently throws InvalidCastException.
                                    // Matching is by substring of the command name.
                                    string commandName = ((LinkButton)e.Row.Cells[i].Controls[1]).CommandName;
                                    // Only the non-list key is read here, so in list mode header
                                    // sorts set no marker.
                                    if (commandName.Contains(this.GetSessionObject("OrdenadoPorAnterior").ToString()))
                                    {
                                        // Trim and lower-case turn the stored " asc" into "asc"
                                        // for this comparison.
                                        if (this.GetSessionObject("IsAscending").ToString().Trim().ToLower() == "asc")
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
                    }
                case DataControlRowType.DataRow:
                    {
                        e.Row.Style.Add("cursor", "hand");
                        e.Row.Attributes.Add("onmouseover", "this.style.backgroundColor='#DBDDDE'");
                        e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=''");
                        // RowIndex counts rows within the current page, which matches the
                        // grdBuscar.Rows lookup in SeleccionRegistro.
                        e.Row.Attributes.Add("onclick", "FilaSeleccionada(" + e.Row.RowIndex.ToString() + ");");

                        string idPais = ((TextBox)e.Row.FindControl("txtIdPais")).Text;
                        if (idPais != string.Empty)
                        {                            
                            var paises = (WsPais[])GetSessionObject("PAISES_SESION");
                            // The country description is looked up from session. If nothing
                            // matches, or there is no list, the box shows "[7]" and two spaces,
                            // with no name after them.
                            var descPais = paises == null ? null : paises.Where(r => r.ID_PAIS == int.Parse(idPais)).Select(r => r.DESC_PAIS).FirstOrDefault();
                            ((TextBox)e.Row.FindControl("txtDescPais")).Text = "[" + idPais + "]  " + descPais;                          
                        }
                        break;
                    }
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Paging rebinds the cached list instead of querying again, and leaves any edit mode first.
    /// </summary>
    protected void grdBuscar_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        this.grdBuscar.PageIndex = e.NewPageIndex;

        if (this.grdBuscar.EditIndex != -1)
        {
            this.grdBuscar.EditIndex = -1;
        }

        this.grdBuscar.DataSource = this.Session["ListadoEdificio"];
        this.grdBuscar.DataBind();
    }
    #endregion    
}
