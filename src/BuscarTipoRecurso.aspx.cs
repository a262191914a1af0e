/*
 * Code-behind for a search page over resource types: it lists them in a grid, filtered by
 * description, an active checkbox and the session language, with sortable columns, paging, Excel
 * export and row selection. Every query goes through RALVAVEX.GRSalas.BC.TIPO_RECURSO.Listar, and
 * its result is cached in Session["ListadoTipoRecurso"] so paging and export reuse it without
 * querying again. Sort state lives in the session keys "IsAscending", "OrdenadoPorAnterior" and
 * "OrdenadoPorAnteriorLista". The filter is saved to "FiltroAnterior" before leaving for
 * TipoRecurso.aspx and restored when the page is reopened with existeFiltro=true. With
 * TipoBusqueda=lista the page runs inside a parent window's modal and reports its selection to
 * that window through script.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq.Dynamic.Core;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using System.IO;
using System.Linq;

public partial class BuscarTipoRecurso : PageBase
{

   /// <summary>
   /// Theme and master page can only be assigned in PreInit, which is why this work happens here
   /// and not in Page_Load. IndexOf(...) &gt; 0 only matches when the token is not at the very
   /// start of the user agent string.
   /// </summary>
   protected void Page_PreInit(object sender, EventArgs e)
    {
        this.Theme = ConfigurationManager.AppSettings["theme"].ToString();
        if (Request.UserAgent != null && (Request.UserAgent.IndexOf("AppleWebKit") > 0 || Request.UserAgent.IndexOf("Unknown") > 0 || Request.UserAgent.IndexOf("Chrome") > 0))
        {
            Request.Browser.Adapters.Clear();
        }
        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
            {
                // The "lista" mode uses the empty master because the page is shown embedded in a
                // parent modal, which the scripts below close through window.parent.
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

    #region Metodos de la pagina

    /// <summary>
    /// Carga de la pagina
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Response.Redirect with a single argument ends the response, so nothing below runs for an
        // expired session.
        if (Session.IsNewSession)
        {
            Response.Redirect("SessionTimeOut.aspx");
        }

        base.CompruebaUsuario();

        EstablecerApariencia();

        // Runs on every request, postback or not, before the first-load search, so a row selection
        // posted back is handled against the grid rebuilt from view state.
        ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);

        if (!Page.IsPostBack)
        {
            //Obligado la inicialización de estas variables
            // para poder ordenar por descripcion cuando se abra el control desde la pantalla lista de usuarios
            if (Request.Params["TipoBusqueda"] != null)
            {
                if (Request.Params["TipoBusqueda"].ToString() == "lista")
                {
                    // In list mode the previous sort column starts as "descripcion", so the first
                    // header click on Descripcion is treated as the same column and flips to
                    // descending instead of resetting to ascending.
                    SetSessionObject("OrdenadoPorAnteriorLista", "descripcion");
                }
            }

            SetSessionObject("IsAscending", " asc");
            SetSessionObject("OrdenadoPorAnterior", "");
            // The first load always runs a search sorted by Descripcion; when a saved filter is
            // then restored, EstablecerFiltro runs a second search with the saved values.
            BuscarDatos("Descripcion");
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

    #region Metodos privados

    /// <summary>
    /// Procedimiento que establece los literales en la pagina.
    /// </summary>
    private void EstablecerApariencia()
    {
        this.Page.Title = base.rmGlobal("BusquedaRecursoSala");
        ToolbarBusqueda.Titulo = base.rmGlobal("BusquedaRecursoSala");
    }

    /// <summary>
    /// Procedimiento que ejecuta el evento. 
    /// </summary>
    /// <param name="eventTarget">__EVENTTARGET_FNC</param>
    public void ExecuteEvent(string eventTarget, string eventArg)
    {
        // Only "filaSeleccionada" triggers an action; any other target, including a missing one,
        // falls through and does nothing.
        if (eventTarget != string.Empty)
        {
            switch (eventTarget)
            {
                case "filaSeleccionada":
                    SeleccionRegistro(eventArg);
                    break;
            }
        }
    }

    /// <summary>
    /// Procedimiento al seleccionar un registro de la GridView.
    /// </summary>
    private void SeleccionRegistro(string idFila)
    {
        // idFila is an index into the rows of the current grid page, the same RowIndex written
        // into each row's onclick; a non-numeric or out-of-range value throws here, before the try
        // block.
        string codigo = ((TextBox)grdBuscar.Rows[int.Parse(idFila)].FindControl("txtCodigo")).Text;

        try
        {
            if (Request.Params["TipoBusqueda"] != null)
            {
                if (Request.Params["TipoBusqueda"].ToString() == "lista")
                {
                    if (Request.Params["Fnc_Actualiza_Busqueda"] != null)
                    {
                        StringBuilder builder = new StringBuilder();
                        StringWriter writer = new StringWriter(builder);
                        writer.WriteLine("<script>");

                        switch (Request.Params["Fnc_Actualiza_Busqueda"].ToString())
                        {
                            case "Actualiza":
                                // Calls the parent window's Actualiza function with the numeric
                                // code and the literal 'Actualiza'; int.Parse means a non-numeric
                                // code throws a FormatException, which the catch below rethrows.
                                // Any other Fnc_Actualiza_Busqueda value still writes the script
                                // that closes the modal, but makes no callback.
                                writer.WriteLine("window.parent." + Request.Params["Fnc_Actualiza_Busqueda"].ToString() + "(" + int.Parse(codigo) + ",'Actualiza');");
                                break;
                        }
                        writer.WriteLine("window.parent.$.modal.close();");
                        writer.WriteLine("</script>");
                        if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTareasBusq"))
                        {
                            ScriptManager.RegisterStartupScript(Page, Page.GetType(), this.ClientID + "ScriptActualizaTareasBusq", writer.ToString(), false);
                        }
                    }
                }
                else
                {
                    // Outside list mode a selection leaves this page for the edit page instead of
                    // talking to a parent window.
                    AbrirEdicion(codigo);
                }
            }
            else
            {
                AbrirEdicion(codigo);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Funcion que abre la ventana de edición
    /// </summary>
    /// <param name="id">identificador del registro</param>
    private void AbrirEdicion(string id)
    {
        try
        {
            // The filter is saved before leaving so that, when the page is reopened with
            // existeFiltro=true, Page_Load can restore the search text, checkbox, sort and page.
            GuardarFiltro();
            SetSessionObject("ID", id);
            // Passing false keeps the current request running instead of ending it, so no
            // ThreadAbortException reaches the catch below.
            Response.Redirect("TipoRecurso.aspx?existeFiltro=true", false);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Función que busca registros con los filtros indicados.
    /// </summary>
    private void BuscarDatos(string OrdenadoPor)
    {
        try

        {
            string m_idioma = GetSessionObject("IDIOMA").ToString();
            int idIdioma = 0;
            // The language code kept in the session is turned into its numeric id; idIdioma stays
            // 0 unless a record is built.
            RALVAVEX.GRSalas.BC.IDIOMA idiomaRegistro = new RALVAVEX.GRSalas.BC.IDIOMA(m_idioma);
            if (idiomaRegistro != null)
                idIdioma = idiomaRegistro.ID_IDIOMA;
            // Resets the sort state to ascending with no previous column on every search, so a
            // restore must write its own sort values back after calling this method, as
            // EstablecerFiltro does.
            SetSessionObject("IsAscending", " asc");
            SetSessionObject("OrdenadoPorAnterior", "");
            var m_listado = RALVAVEX.GRSalas.BC.TIPO_RECURSO.Listar(txtDescripcion.Text, chkBaja.Checked, idIdioma, OrdenadoPor);
            grdBuscar.DataSource = m_listado;
            // The cached list is what paging rebinds to and what Excel_Click exports, so both
            // follow the last search and not the current contents of the filter controls.
            Session["ListadoTipoRecurso"] = m_listado;
            
            if (grdBuscar.PageCount > 0)
                grdBuscar.PageIndex = 0;
            grdBuscar.DataBind();
            lblNumRegistros.Text = string.Empty;
            if (m_listado.Count() > 0)
                lblNumRegistros.Text = Resources.Resource.ResultadoBusqueda + " [" + m_listado.Count().ToString() + "  " + Resources.Resource.Registros + "]";
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    #endregion

    #region Controles


    /// <summary>
    /// Procedimiento que vuelve a la pagina principal.
    /// </summary>
    protected void Salir_Click(object sender, EventArgs e)
    {
        // Any TipoBusqueda value, not just "lista", counts as modal mode here, so exiting only
        // closes the parent modal and leaves the cached list in the session.
        if (Request.Params["TipoBusqueda"] != null)
        {
            StringBuilder builder = new StringBuilder();
            StringWriter writer = new StringWriter(builder);
            writer.WriteLine("<script>");
            writer.WriteLine("window.parent.$.modal.close();");
            writer.WriteLine("</script>");
            if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTareas"))
            {
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), this.ClientID + "ScriptActualizaTareas", writer.ToString(), false);
            }
        }
        else
        {
            Session.Remove("ListadoTipoRecurso");
            Response.Redirect("Default.aspx");
        }
    }

    /// <summary>
    /// Procedimiento que realiza una búsqueda.
    /// </summary>
    protected void Buscar_Click(object sender, EventArgs e)
    {
        BuscarDatos("Descripcion");
    }

    /// <summary>
    /// Procedimiento que lanza la carga de una nueva solicitud.
    /// </summary>
    protected void Nuevo_Click(object sender, EventArgs e)
    {
        // Saves the filter like AbrirEdicion but sets no "ID" session value, and this one-argument
        // redirect ends the response.
        GuardarFiltro();
        Response.Redirect("TipoRecurso.aspx?existeFiltro=true");
    }

    /// <summary>
    /// Procedimiento para la exportación de lo buscado a Excel.
    /// </summary>
    protected void Excel_Click(object sender, EventArgs e)
    {   
        if (GetSessionObject("ListadoTipoRecurso") == null)
        {
            MostrarMensajeError("No se ha encontrado la fuente de datos para exportar a Excel");
            return;
        }
        // The export page gets the data through this session key, not through the query string.
        Session.Add("__dataToExportToExcel__", GetSessionObject("ListadoTipoRecurso"));

        StringBuilder builder = new StringBuilder();
        StringWriter writer = new StringWriter(builder);
        writer.WriteLine("<script>");
        // Centres a 900x650 window: with availHeight 1050 and availWidth 1600, Top = (1050 - 650)
        // / 2 = 200 and Left = (1600 - 900) / 2 = 350.
        writer.WriteLine("var Top = (screen.availHeight - 650) / 2;");
        writer.WriteLine("var Left = (screen.availWidth - 900) / 2;");
        writer.WriteLine("FrmBusquedaCtrlPadre = window.open('Includes/ExcelReport.aspx', 'FrmExcelReport', 'titlebar=yes,status=yes, resizable=yes, menubar=yes, height=650px,width=900px,top=' + Top + ',left=' + Left);");
        writer.WriteLine("</script>");
        if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptExcel"))
        {
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "ScriptExcel", writer.ToString(), false);
        }
    }

    /// <summary>
    /// Guardar filtro de buscar.
    /// </summary>
    private void GuardarFiltro()
    {
        try
        {
            FiltroTipoRecurso filtro = new FiltroTipoRecurso();
            filtro.DESCRIPCION = txtDescripcion.Text;
            filtro.ACTIVO = chkBaja.Checked;
            if (GetSessionObject("OrdenadoPorAnterior") != null)
                filtro.OrderColumn = GetSessionObject("OrdenadoPorAnterior").ToString();
            else
                filtro.OrderColumn = "";

            // The direction is reduced to exactly " asc" or " desc": any stored value other than "
            // asc" is saved as " desc", and a missing one as " asc".
            if (GetSessionObject("IsAscending") != null)
            {
                if (GetSessionObject("IsAscending").ToString() == " asc")
                    filtro.OrderDirection = " asc";
                else
                    filtro.OrderDirection = " desc";
            }
            else
                filtro.OrderDirection = " asc";

            filtro.PageIndex = grdBuscar.PageIndex;
            SetSessionObject("FiltroAnterior", filtro);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Recuperar filtro de buscar.
    /// </summary>
    private void EstablecerFiltro()
    {
        try
        {
            // Does nothing when there is no saved filter, which is the case after a restore since
            // the filter is cleared at the end of this method.
            if (GetSessionObject("FiltroAnterior") != null)
            {
                FiltroTipoRecurso filtro = (FiltroTipoRecurso)GetSessionObject("FiltroAnterior");
                txtDescripcion.Text = filtro.DESCRIPCION.ToString();
                // ACTIVO is read through .Value, so the saved filter must hold a value there, as
                // GuardarFiltro always sets one.
                chkBaja.Checked = filtro.ACTIVO.Value;
               
                string orden = "Descripcion";
                if (filtro.OrderColumn != string.Empty)
                    orden = filtro.OrderColumn;
                string direccion = " asc";
                if (filtro.OrderDirection != string.Empty)
                    direccion = filtro.OrderDirection;

                // Joins the column and direction with an extra space, so an empty column with "
                // desc" gives "Descripcion" + " " + " desc".
                orden = orden + " " + direccion;
                BuscarDatos(orden);
                // These session writes must follow BuscarDatos, which resets the sort state, or
                // the header arrows and the next header click would lose the restored order.
                SetSessionObject("OrdenadoPorAnterior", filtro.OrderColumn);
                SetSessionObject("IsAscending", direccion);
                // BuscarDatos bound page 0; setting the saved page and binding again reuses the
                // DataSource assigned in this same request.
                grdBuscar.PageIndex = filtro.PageIndex;
                grdBuscar.DataBind();

                SetSessionObject("FiltroAnterior", null);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Funcion de ordenacion
    /// </summary>
    public void OrdenarPor(object sender, EventArgs e)
    {
        // The direction is toggled first and then forced back to ascending if the column changed.
        // Example: stored " asc", previous "Descripcion", click on "Descripcion" gives " desc" and
        // an order of "Descripcion desc"; a click on another column gives that column plus " asc".
        string direccion = " asc";
        if (GetSessionObject("IsAscending") != null)
            direccion = GetSessionObject("IsAscending").ToString();

        string ordenadoPorAnterior = "";

        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
                ordenadoPorAnterior = GetSessionObject("OrdenadoPorAnteriorLista").ToString();
            else
                ordenadoPorAnterior = GetSessionObject("OrdenadoPorAnterior").ToString();
        }
        else if (GetSessionObject("OrdenadoPorAnterior") != null)
            ordenadoPorAnterior = GetSessionObject("OrdenadoPorAnterior").ToString();


        string ordenadoPor = ((LinkButton)sender).CommandName.ToString();

        if (direccion.StartsWith(" desc"))
        {
            SetSessionObject("IsAscending", " asc");
            direccion = " asc";
        }
        else
        {
            SetSessionObject("IsAscending", " desc");
            direccion = " desc";
        }

        // The comparison ignores case, so "descripcion" seeded in Page_Load matches a CommandName
        // of "Descripcion".
        if (ordenadoPor.ToLower() != ordenadoPorAnterior.ToLower())
        {
            SetSessionObject("IsAscending", " asc");
            direccion = " asc";
        }
        string m_orden = ((LinkButton)sender).CommandName.ToString() + direccion;

        string m_idioma = GetSessionObject("IDIOMA").ToString();
        int idIdioma = 0;
        RALVAVEX.GRSalas.BC.IDIOMA idiomaRegistro = new RALVAVEX.GRSalas.BC.IDIOMA(m_idioma);
        if (idiomaRegistro != null)
            idIdioma = idiomaRegistro.ID_IDIOMA;

        // Stored after the comparison above, so the next click compares against this column.
        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
                SetSessionObject("OrdenadoPorAnteriorLista", ordenadoPor);
            else
                SetSessionObject("OrdenadoPorAnterior", ordenadoPor);
        }
        else
            SetSessionObject("OrdenadoPorAnterior", ordenadoPor);
        
        // Unlike BuscarDatos, this does not reset the page index or refresh the record count
        // label.
        var m_listado = RALVAVEX.GRSalas.BC.TIPO_RECURSO.Listar(txtDescripcion.Text, chkBaja.Checked, idIdioma,m_orden);
        grdBuscar.DataSource = m_listado;
        Session["ListadoTipoRecurso"] = m_listado;
        grdBuscar.DataBind();
    }

    /// <summary>
    /// Funcion que establece el comportamiento de la GridView ResultadoBusquedaa
    /// </summary>
    protected void grdBuscar_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            switch (e.Row.RowType)
            {
                case DataControlRowType.Header:
                    // Only the generic "OrdenadoPorAnterior" key is read here, so a column sorted
                    // in list mode gets no header class.
                    if (GetSessionObject("OrdenadoPorAnterior") != null && GetSessionObject("OrdenadoPorAnterior").ToString() != string.Empty)
                        for (int i = 0; i <= e.Row.Cells.Count - 1; i++)
                        {
                            // Each header cell is expected to hold a LinkButton as its second
                            // control; the cast throws otherwise.
                            string content = ((LinkButton)e.Row.Cells[i].Controls[1]).CommandName;
                            // A substring match, so any header whose CommandName contains the
                            // stored column name gets the class.
                            if (content.Contains(GetSessionObject("OrdenadoPorAnterior").ToString()))
                            {
                                // The stored value carries a leading space, so it is trimmed
                                // before comparing with "asc".
                                if (GetSessionObject("IsAscending").ToString().Trim().ToLower() == "asc")
                                    e.Row.Cells[i].CssClass = "asc";
                                else
                                    e.Row.Cells[i].CssClass = "desc";
                            }
                        }
                    break;
                case DataControlRowType.DataRow:
                    e.Row.Style.Add("cursor", "hand");
                    e.Row.Attributes.Add("onmouseover", "this.style.backgroundColor='#DBDDDE'");
                    e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=''");
                    // Embeds the page-relative row index that SeleccionRegistro later uses to find
                    // the row in grdBuscar.Rows.
                    e.Row.Attributes.Add("onclick", "FilaSeleccionada(" + e.Row.RowIndex.ToString() + ");");
                    break;
                default:
                    break;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Funcion que establece el cambio de Página.
    /// </summary>
    protected void grdBuscar_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        grdBuscar.PageIndex = e.NewPageIndex;
        // Any row left in edit mode is cleared so the new page opens in display mode.
        if (grdBuscar.EditIndex != -1)
            grdBuscar.EditIndex = -1;
        // Rebinds from the cached result of the last search or sort instead of querying again,
        // keeping its order and filter.
        grdBuscar.DataSource = Session["ListadoTipoRecurso"];
        grdBuscar.DataBind();
    }


    #endregion
}
