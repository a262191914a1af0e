/*
 * Runs a room search page: on first load it fills the filter combos, searches sorted by
 * description, and can restore a filter saved before leaving for Sala.aspx. Each search turns the
 * combo values into nullable filters for SALA.Listar, binds the resulting IQueryable to grdBuscar
 * and keeps the same object in session under "ListadoSala" for paging and Excel export. Sort state
 * is shared between requests through the session keys "IsAscending", "OrdenadoPorAnterior" and
 * "OrdenadoPorAnteriorLista". Row clicks come back as a custom target/argument pair that
 * ExecuteEvent dispatches. When TipoBusqueda is "lista" the page runs inside a parent window and
 * sends it script instead of redirecting.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Configuration;

using RALVAVEX.GRSalas.BC;
using RALVAVEX.GRSalas.BC.WSRalvavexBuscador;
using Ralsara.ExceptionManagement;
using Ralsara.LOG;

public partial class BuscarSala : PageBase
{
    /// <summary>
    /// Theme and MasterPageFile can only be assigned in PreInit, which is why both are set here and
    /// not in Page_Load.
    /// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
        //Aprovechamos este evento para cambiar el theme y hacerlo de manera dinamica. Además ponemos también la master page
        Page.Theme = ConfigurationManager.AppSettings["theme"].ToString();

        // IndexOf must be greater than 0, so a token found at position 0 does not count; a usual
        // agent string such as "Mozilla/5.0 ... AppleWebKit ..." matches.
        if (Request.UserAgent != null && (Request.UserAgent.IndexOf("AppleWebKit") > 0 || Request.UserAgent.IndexOf("Unknown") > 0 || Request.UserAgent.IndexOf("Chrome") > 0))
        {
            // Emptying the browser's adapter collection makes server controls render their default
            // markup for these agents instead of going through control adapters.
            Request.Browser.Adapters.Clear();
        }
        // Only the exact value "lista" selects the empty master (the embedded mode the
        // window.parent scripts assume); a missing parameter or any other value uses the full
        // master.
        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
            {
                Page.MasterPageFile = "~/MasterPageEmpty.master";
            }
            else
            {
                Page.MasterPageFile = "~/MasterPage.master";
            }
        }
        else
        {
            Page.MasterPageFile = "~/MasterPage.master";
        }

    }

    /// <summary>
    /// The order matters: the session and user checks come first, ExecuteEvent then runs on every
    /// request including postbacks, and only a first GET initialises the combos and searches.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // A new session lacks values such as "IDIOMA" and "PAISES_SESION" that InicializarCampos
        // reads; Response.Redirect(url) ends the response, so nothing below runs.
        if (Session.IsNewSession)
        {
            Response.Redirect("SessionTimeOut.aspx");
        }
        
        base.CompruebaUsuario();

        this.EstablecerApariencia();
        // On a plain GET both fields are null; null is not string.Empty, so the switch in
        // ExecuteEvent runs but matches no case.
        this.ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);

        if (!Page.IsPostBack)
        {
            //Guardar el ordenado por de la lista
            if (Request.Params["TipoBusqueda"] != null)
            {
                if (Request.Params["TipoBusqueda"].ToString() == "lista")
                {
                    // OrdenarPor calls ToString on this key without a null check in list mode, so
                    // it has to be seeded before any sort click.
                    SetSessionObject("OrdenadoPorAnteriorLista", "descripcion");
                }
            }

            InicializarCampos();

            // The default search always runs first; when a saved filter exists, EstablecerFiltro
            // searches again with the saved values.
            this.BuscarDatos("Descripcion");

            //Comprobar si existe un filtro de búsqueda anterior
            if (Request.Params["existeFiltro"] != null)
            {
                // Only the exact string "false" discards the saved filter; any other value
                // restores it.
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

    private void InicializarCampos()
    {
        try
        {
            // Throws if "IDIOMA" is missing from session; the language code is turned into a
            // numeric id for the resource type query.
            string language = GetSessionObject("IDIOMA").ToString();
            int idIdioma = 0;
            IDIOMA idi = new IDIOMA(language);
            if (idi != null)
            {
                idIdioma = idi.ID_IDIOMA;
            }

            // Resource types are listed for the language id, which stays 0 only if construction
            // leaves ID_IDIOMA at 0.
            cboTipoRecurso.DataSource = TIPO_RECURSO.Listar_LeftJoin(idIdioma);
            cboTipoRecurso.DataValueField = "Codigo";
            cboTipoRecurso.DataTextField = "Descripcion";
            cboTipoRecurso.DataBind();
            cboTipoRecurso.Items.Insert(0, new ListItem(Resources.Resource.Todos.ToString(), ""));

            //Cargamos el combo de paises, los datos los obtenemos de la sesión
            WsPais[] arPaises = (WsPais[])GetSessionObject("PAISES_SESION");
            if (arPaises != null)
            {
                cboPais.Items.Clear();
                cboPais.DataSource = arPaises;
                cboPais.DataValueField = "ID_PAIS";
                cboPais.DataTextField = "DESC_PAIS";
                cboPais.DataBind();

                cboPais.Items.Insert(0, new ListItem(Resources.Resource.Todos, ""));

            }
            else
            {
                cboPais.Items.Clear();
                cboPais.Items.Insert(0, new ListItem(Resources.Resource.Todos, "-1"));
            }

            // Right after binding, the selected value is the inserted first item, so buildings
            // load for "" (all buildings) or "-1".
            this.RellenaEdificios(cboPais.SelectedValue);

            //Establecemos un sentido de forma que la primera vez, y después de cada búsqueda nueva el sentido esté siempre en ascendente
            SetSessionObject("IsAscending", " asc");
            // Together with "IsAscending" this resets sorting, so the next click in OrdenarPor on
            // any column starts ascending.
            SetSessionObject("OrdenadoPorAnterior", "");

        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Rebuilds the building combo for a country id; an empty id loads the whole EDIFICIO table
    /// through a new data context on the "conex" connection string, and a non-numeric id makes
    /// int.Parse throw.
    /// </summary>
    private void RellenaEdificios(string idPais)
    {
        try
        {
            cboEdificio.Items.Clear();
            if (idPais != string.Empty)
            {
                cboEdificio.DataSource = EDIFICIO.ListarEdificios("", false, int.Parse(idPais), null);
            }
            else
            {
                DataLinqDataContext dataContextConnection = new DataLinqDataContext(ConfigurationManager.ConnectionStrings["conex"].ToString());
                cboEdificio.DataSource = dataContextConnection.EDIFICIO;
            }

            cboEdificio.DataValueField = "ID_EDIFICIO";
            cboEdificio.DataTextField = "DESC_EDIFICIO";
            cboEdificio.DataBind();
            cboEdificio.Items.Insert(0, new ListItem(Resources.Resource.Todos, ""));

        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    protected void cboPais_SelectedIndexChanged(object sender, EventArgs e)
    {
        this.RellenaEdificios(cboPais.SelectedValue);
    }

    private void EstablecerApariencia()
    {
        Page.Title = rmGlobal("BusquedaSalas");
        ToolbarBusqueda.Titulo = rmGlobal("BusquedaSalas");
    }

    /// <summary>
    /// The only handled target is "filaSeleccionada", whose argument is a grid row index; other
    /// targets are ignored.
    /// </summary>
    public void ExecuteEvent(string eventTarget, string eventArg)
    {
        if (eventTarget != string.Empty)
        {

            switch (eventTarget)
            {
                case "filaSeleccionada":
                    string idFila = eventArg;
                    SeleccionRegistro(idFila);
                    break;
            }
        }
    }

    private void SeleccionRegistro(string idFila)
    {
        // The index refers to grdBuscar.Rows, which holds only the rows of the page currently
        // shown, matching the RowIndex written into each row's onclick in grdBuscar_RowDataBound;
        // the record id is read from the row's txtCodigo box.
        string Id = ((TextBox)grdBuscar.Rows[int.Parse(idFila)].FindControl("txtCodigo")).Text;

        try
        {
            if (Request.Params["TipoBusqueda"] != null)
            {
                if (Request.Params["TipoBusqueda"].ToString() == "lista")
                {
                    // In list mode the row is handed to the parent window only when a callback
                    // name is given; for "ActualizaUsuario" the id must be numeric for int.Parse,
                    // and any name still produces the script that closes the parent's modal.
                    if (Request.Params["Fnc_Actualiza_Busqueda"] != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        System.IO.StringWriter myWriter = new System.IO.StringWriter(sb);
                        myWriter.WriteLine("<script>");

                        string funcionEjecutar = Request.Params["Fnc_Actualiza_Busqueda"].ToString();
                        switch (funcionEjecutar)
                        {
                            case "ActualizaUsuario":
                                myWriter.WriteLine("window.parent.ActualizaBusquedaAbogado(" + int.Parse(Id) + ",'ActualizaAbogado');");
                                break;
                        }

                        myWriter.WriteLine("window.parent.$.modal.close();");
                        myWriter.WriteLine("</script>");

                        if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTareasBusq"))
                        {

                            // The script text already contains its own script tags, hence the
                            // final false argument; the startup script runs once the page has
                            // loaded in the browser.
                            ScriptManager.RegisterStartupScript(Page, Page.GetType(), this.ClientID + "ScriptActualizaTareasBusq", myWriter.ToString(), false);
                        }

                    }
                }
                else
                {
                    // A TipoBusqueda other than "lista" behaves like no parameter and opens the
                    // editor.
                    AbrirEdicion(Id);
                }
            }
            else
            {
                AbrirEdicion(Id);
            }

        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Abre la pagina de edicion de registro
    /// </summary>
    /// <param name="id">Numero de sala</param>
    private void AbrirEdicion(string id)
    {
        // Saving the filter before redirecting is what lets Sala.aspx return with
        // existeFiltro=true and have EstablecerFiltro rebuild this search.
        try
        {
            //Guardamos el filtro en la sesión
            GuardarFiltro();
            SetSessionObject("ID", id);

            // With false as the second argument the response is not ended, so the rest of the page
            // lifecycle still runs after the redirect is set.
            Response.Redirect("Sala.aspx?existeFiltro=true", false);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Funcion que buscará las salas
    /// </summary>
    /// <param name="OrdenadoPor">Directiva de ordenación</param>
    private void BuscarDatos(string OrdenadoPor)
    {
        // Each empty combo value becomes null, meaning no filter; tipo sala must be a single
        // character for char.Parse.
        try
        {
            int? ID_PAIS = null;
            if (cboPais.SelectedValue != string.Empty)
            {
                ID_PAIS = int.Parse(cboPais.SelectedValue);
            }

            int? ID_EDIFICIO = null;
            if (cboEdificio.SelectedValue != string.Empty)
            {
                ID_EDIFICIO = int.Parse(cboEdificio.SelectedValue);
            }

            char? ID_TIPO_SALA = null;
            if (cboTipoSala.SelectedValue != string.Empty)
            {
                ID_TIPO_SALA = char.Parse(cboTipoSala.SelectedValue);
            }

            int? ID_TIPO_RECURSO = null;
            if (cboTipoRecurso.SelectedValue != string.Empty)
            {
                ID_TIPO_RECURSO = int.Parse(cboTipoRecurso.SelectedValue);
            }

            bool? AUDIO = null;
            bool? VIDEO = null;
            // Only one of AUDIO or VIDEO is set: "a" in any case gives AUDIO = true, any other
            // non-empty value gives VIDEO = true, and the other stays null.
            if (cboVideoAudio.SelectedValue != string.Empty)
            {
                if (cboVideoAudio.SelectedValue.ToLower() == "a")
                {
                    AUDIO = true;
                }
                else
                {
                    VIDEO = true;
                }
            }

            //Establecemos un sentido de forma que la primera vez, y después de cada búsqueda nueva el sentido esté siempre en ascendente
            SetSessionObject("IsAscending", " asc");
            // Each search resets sorting to ascending with no column; EstablecerFiltro puts its
            // saved sort state back after calling this method.
            SetSessionObject("OrdenadoPorAnterior", "");

            //Establecemos el datasource de la lista
            IQueryable listado = RALVAVEX.GRSalas.BC.SALA.Listar(txtSala.Text, ID_PAIS, ID_EDIFICIO, ID_TIPO_SALA, ID_TIPO_RECURSO, chkBaja.Checked, AUDIO, VIDEO, OrdenadoPor);
            grdBuscar.DataSource = listado;
            // The query object is kept for grdBuscar_PageIndexChanging and Excel_Click, so paging
            // and export use the same filters and order as this search.
            Session["ListadoSala"] = listado;
            // PageCount still reflects the previous binding here; going back to page 0 keeps a new
            // search from opening on a page past its own result count.
            if (grdBuscar.PageCount > 0)
            {
                grdBuscar.PageIndex = 0;
            }
            grdBuscar.DataBind();


            this.lblNumRegistros.Text = string.Empty;
            // The label stays empty for zero rows; for 12 rows it reads ResultadoBusqueda followed
            // by " [12  " plus the Registros text and "]", with two spaces after the number.
            if (listado.Count() > 0)
            {
                //Mostramos el número de registros encontrados
                this.lblNumRegistros.Text = Resources.Resource.ResultadoBusqueda + " [" + listado.Count().ToString() + "  " + Resources.Resource.Registros + "]";
                        
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    protected void Salir_Click(object sender, EventArgs e)
    {

        // Any TipoBusqueda value, not only "lista", makes Exit close the parent window's modal
        // instead of navigating away.
        if (Request.Params["TipoBusqueda"] != null)
        {
            StringBuilder sb = new StringBuilder();
            System.IO.StringWriter myWriter = new System.IO.StringWriter(sb);
            myWriter.WriteLine("<script>");
            myWriter.WriteLine("window.parent.$.modal.close();");
            myWriter.WriteLine("</script>");

            if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTareas"))
            {

                ScriptManager.RegisterStartupScript(Page, Page.GetType(), this.ClientID + "ScriptActualizaTareas", myWriter.ToString(), false);
            }
        }
        else
        {
            // Dropping the cached query stops a later page from paging or exporting stale results.
            Session.Remove("ListadoSala");
            Response.Redirect("Default.aspx");
        }
    }

    protected void Buscar_Click(object sender, EventArgs e)
    {
        // A new search always sorts by Descripcion and resets the sort state and page.
        this.BuscarDatos("Descripcion");
    }

    protected void Nuevo_Click(object sender, EventArgs e)
    {
        // The filter is saved so the editor can return to this search; Response.Redirect(url) ends
        // the response here.
        GuardarFiltro();
        Response.Redirect("Sala.aspx?existeFiltro=true");
    }

    /// <summary>
    /// Exporta el listado de salas a microsoft excel
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Excel_Click(object sender, EventArgs e)
    {
        // The export needs a query cached by BuscarDatos or OrdenarPor; a missing one only shows
        // an error.
        if (GetSessionObject("ListadoSala") == null)
        {
            MostrarMensajeError("No se ha encontrado la fuente de datos para exportar a Excel");
        }
        else
        {
            //Datos que se transfieren a la página que crea el excel
            Session.Add("__dataToExportToExcel__", GetSessionObject("ListadoSala"));

            //Abrimos el pop up que generará el excel
            StringBuilder sb = new System.Text.StringBuilder();
            System.IO.StringWriter myWriter = new System.IO.StringWriter(sb);
            myWriter.WriteLine("<script>");
            // The 900x650 popup is centred: with availWidth 1920, Left = (1920 - 900) / 2 = 510.
            myWriter.WriteLine("var Top = (screen.availHeight - 650) / 2;");
            myWriter.WriteLine("var Left = (screen.availWidth - 900) / 2;");
            myWriter.WriteLine("FrmBusquedaCtrlPadre = window.open('Includes/ExcelReport.aspx', 'FrmExcelReport', 'titlebar=yes,status=yes, resizable=yes, menubar=yes, height=650px,width=900px,top=' + Top + ',left=' + Left);");
            myWriter.WriteLine("</script>");

            if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptExcel"))
            {
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "ScriptExcel", myWriter.ToString(), false);
            }
        }
    }

#region FILTROBUSQUEDA

    /// <summary>
    /// Guardamos el filtro de la búsqueda anterior
    /// </summary>
    private void GuardarFiltro()
    {
        // Captures every filter value plus sort column, direction and current page into a
        // FiltroSala stored under "FiltroAnterior"; empty numeric combos become null, while tipo
        // sala and video/audio keep their raw strings.
        try
        {
            FiltroSala filtro = new FiltroSala();
            filtro.NOMBRE_SALA = txtSala.Text;
            if (cboPais.SelectedValue != string.Empty)
            {
                filtro.ID_PAIS = int.Parse(cboPais.SelectedValue);
            }
            else
            {
                filtro.ID_PAIS = null;
            }
            if (cboEdificio.SelectedValue != string.Empty)
            {
                filtro.ID_EDIFICIO = int.Parse(cboEdificio.SelectedValue);
            }
            else
            {
                filtro.ID_EDIFICIO = null;
            }
            if (cboTipoRecurso.SelectedValue != string.Empty)
            {
                filtro.ID_TIPO_RECURSO = int.Parse(cboTipoRecurso.SelectedValue);
            }
            else
            {
                filtro.ID_TIPO_RECURSO = null;
            }
            filtro.ID_TIPO_SALA = cboTipoSala.SelectedValue;
            filtro.ID_VIDEO_AUDIOVISUAL = cboVideoAudio.SelectedValue;
            filtro.BAJA = chkBaja.Checked;
            if (GetSessionObject("OrdenadoPorAnterior") != null)
            {
                filtro.OrderColumn = GetSessionObject("OrdenadoPorAnterior").ToString();
            }
            else
            {
                filtro.OrderColumn = "";
            }

            // Direction is normalised with a leading space: exactly " asc" stays " asc", any other
            // stored value becomes " desc", and a missing value defaults to " asc".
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
    /// Funcion que estable el filtro y búsqueda de la tabla
    /// </summary>
    private void EstablecerFiltro()
    {
        // Does nothing when no filter is saved; otherwise it restores the controls, searches,
        // reapplies sort and page, then removes the saved filter.
        try
        {
            if (GetSessionObject("FiltroAnterior") != null)
            {
                //Instanciamos el objeto filtro y lo rellenamos con los valores del objeto de sesión
                FiltroSala filtro = (FiltroSala)GetSessionObject("FiltroAnterior");

                txtSala.Text = filtro.NOMBRE_SALA.ToString();
                if (filtro.ID_PAIS != null)
                {
                    cboPais.SelectedValue = filtro.ID_PAIS.Value.ToString();
                }
                else
                {
                    cboPais.SelectedValue = "";
                }
                // Buildings must be reloaded for the restored country before the building is
                // selected, because the building list depends on the country.
                this.RellenaEdificios(cboPais.SelectedValue);
                if (filtro.ID_EDIFICIO != null)
                {
                    cboEdificio.SelectedValue = filtro.ID_EDIFICIO.Value.ToString();
                }
                else
                {
                    cboEdificio.SelectedValue = "";
                }
                if (filtro.ID_TIPO_RECURSO != null)
                {
                    cboTipoRecurso.SelectedValue = filtro.ID_TIPO_RECURSO.Value.ToString();
                }
                else
                {
                    cboTipoRecurso.SelectedValue = "";
                }
                cboTipoSala.SelectedValue = filtro.ID_TIPO_SALA;
                cboVideoAudio.SelectedValue = filtro.ID_VIDEO_AUDIOVISUAL;
                chkBaja.Checked = filtro.BAJA;

                string order = "Descripcion";
                if (filtro.OrderColumn != string.Empty)
                {
                    order = filtro.OrderColumn;
                }
                string orderDir = " asc";
                if (filtro.OrderDirection != string.Empty)
                {
                    orderDir = filtro.OrderDirection;
                }
                // With an empty saved column and direction, order is "Descripcion" + " " + " asc",
                // giving "Descripcion  asc" with two spaces.
                order = order + " " + orderDir;


                //Buscamos dependiendo de los filtros de búsqueda anteriores, y volvemos a su ordenación y a su página
                this.BuscarDatos(order);
                // BuscarDatos cleared the sort state and set page 0, so the saved column,
                // direction and page are written back after it.
                SetSessionObject("OrdenadoPorAnterior", filtro.OrderColumn);
                SetSessionObject("IsAscending", orderDir);
                grdBuscar.PageIndex = filtro.PageIndex;
                // A second bind is needed so the grid shows the restored page rather than the page
                // 0 that BuscarDatos bound.
                grdBuscar.DataBind();

                //Eliminamos el objeto filtro de la sesion para que, si se vuelve a esta página pero a través del menú principal los filtros estén establecidos a su valor predeterminado
                SetSessionObject("FiltroAnterior", null);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

#endregion

    /// <summary>
    /// Ordenación por columnas
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void OrdenarPor(object sender, EventArgs e)
    {

        string ascDesc = " asc";
        if (GetSessionObject("IsAscending") != null)
        {
            ascDesc = GetSessionObject("IsAscending").ToString();
        }
        string columnaAnterior = "";
        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
            {
                // List mode keeps its own last column, seeded to "descripcion" in Page_Load;
                // outside list mode with TipoBusqueda set, "OrdenadoPorAnterior" must exist.
                columnaAnterior = GetSessionObject("OrdenadoPorAnteriorLista").ToString();
            }
            else
            {
                columnaAnterior = GetSessionObject("OrdenadoPorAnterior").ToString();
            }
        }
        else
        {
            if (GetSessionObject("OrdenadoPorAnterior") != null)
            {
                columnaAnterior = GetSessionObject("OrdenadoPorAnterior").ToString();
            }
        }


        string columna = ((LinkButton)sender).CommandName.ToString();

        //Comprobamos si la clase correspondiente a la columna seleccionada era "desc" o "asc"
        if (ascDesc.StartsWith(" desc"))
        {
            //cambia la clase
            SetSessionObject("IsAscending", " asc");
            ascDesc = " asc";
        }
        else
        {
            SetSessionObject("IsAscending", " desc");
            ascDesc = " desc";
        }

        if (columna.ToLower() != columnaAnterior.ToLower())
        {
            SetSessionObject("IsAscending", " asc");
            ascDesc = " asc";

        }
        // The sort directive is the column name joined directly to the direction, for example
        // "Descripcion desc".
        string sOrdenadoPor = ((LinkButton)sender).CommandName.ToString() + ascDesc;

        int? ID_PAIS = null;
        if (cboPais.SelectedValue != string.Empty)
        {
            ID_PAIS = int.Parse(cboPais.SelectedValue);
        }

        int? ID_EDIFICIO = null;
        if (cboEdificio.SelectedValue != string.Empty)
        {
            ID_EDIFICIO = int.Parse(cboEdificio.SelectedValue);
        }

        char? ID_TIPO_SALA = null;
        if (cboTipoSala.SelectedValue != string.Empty)
        {
            ID_TIPO_SALA = char.Parse(cboTipoSala.SelectedValue);
        }

        int? ID_TIPO_RECURSO = null;
        if (cboTipoRecurso.SelectedValue != string.Empty)
        {
            ID_TIPO_RECURSO = int.Parse(cboTipoRecurso.SelectedValue);
        }
        //Guardamos cual es el ordenado por de la página actual
        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
            {
                // The clicked column becomes the previous column for the next click and for the
                // header arrows in grdBuscar_RowDataBound.
                SetSessionObject("OrdenadoPorAnteriorLista", columna);
            }
            else
            {
                SetSessionObject("OrdenadoPorAnterior", columna);
            }
        }
        else
        {
            SetSessionObject("OrdenadoPorAnterior", columna);
        }

        //Establecemos el datasource de la lista
        bool? AUDIO = null;
        bool? VIDEO = null;
        if (cboVideoAudio.SelectedValue != string.Empty)
        {
            if (cboVideoAudio.SelectedValue.ToLower() == "a")
            {
                AUDIO = true;
            }
            else
            {
                VIDEO = true;
            }
        }

        // Unlike BuscarDatos, this keeps the current page index and leaves the result count label
        // unchanged.
        IQueryable listado = RALVAVEX.GRSalas.BC.SALA.Listar(txtSala.Text, ID_PAIS, ID_EDIFICIO, ID_TIPO_SALA, ID_TIPO_RECURSO, chkBaja.Checked, AUDIO, VIDEO, sOrdenadoPor);
        grdBuscar.DataSource = listado;
        // Replacing the cached query makes paging and Excel export follow the new order.
        Session["ListadoSala"] = listado;
        grdBuscar.DataBind();
    }

    /// <summary>
    /// Header rows get an "asc" or "desc" class on the sorted column; data rows get click handling
    /// and readable country and room type texts.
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
                        if (GetSessionObject("OrdenadoPorAnterior").ToString() != string.Empty)
                        {//Asignamos a la columna seleccionada su clase correspondiente (arriba o abajo)
                            for (int i = 0; i <= e.Row.Cells.Count - 1; i++)
                            {
                                // Each header cell is assumed to hold its sort LinkButton at
                                // Controls[1].
                                string commandName = ((LinkButton)e.Row.Cells[i].Controls[1]).CommandName;

                                // Contains is a substring test, so a stored column also marks any
                                // header whose command name includes it; only
                                // "OrdenadoPorAnterior" is consulted, not the list-mode key.
                                if (commandName.Contains(GetSessionObject("OrdenadoPorAnterior").ToString()))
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
                    }
                    break;
                case DataControlRowType.DataRow:
                    e.Row.Style.Add("cursor", "hand");
                    e.Row.Attributes.Add("onmouseover", "this.style.backgroundColor='#DBDDDE'");
                    e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=''");
                    // The index passed to FilaSeleccionada is the page-relative RowIndex that
                    // SeleccionRegistro later looks up in grdBuscar.Rows.
                    e.Row.Attributes.Add("onclick", "FilaSeleccionada(" + e.Row.RowIndex.ToString() + ");");

                    string idPais = ((TextBox)e.Row.FindControl("txtIdPais")).Text;

                    if (idPais != string.Empty)
                    {
                        WsPais[] arPaises = (WsPais[])GetSessionObject("PAISES_SESION");
                        // Example: idPais "34" with a matching session entry shows "[34]  "
                        // followed by its name; with no session array or no match only "[34]  "
                        // remains.
                        string descPais = arPaises == null ? null : arPaises.Where(r => r.ID_PAIS == int.Parse(idPais)).Select(r => r.DESC_PAIS).FirstOrDefault();

                        ((TextBox)e.Row.FindControl("txtDescPais")).Text = "[" + idPais + "]  " + descPais;
                    }

                    string tipoSala = ((TextBox)e.Row.FindControl("txtTipoSala")).Text;

                    // The single-letter codes N, F and E are shown as localised text; any other
                    // code is left as stored.
                    switch (tipoSala)
                    {
                        case "N":
                            ((TextBox)e.Row.FindControl("txtTipoSala")).Text = Resources.Resource.Normal;
                            break;
                        case "F":
                            ((TextBox)e.Row.FindControl("txtTipoSala")).Text = Resources.Resource.Formacion;
                            break;
                        case "E":
                            ((TextBox)e.Row.FindControl("txtTipoSala")).Text = Resources.Resource.Especial;
                            break;
                    }

                    break;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    protected void grdBuscar_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        // Any row in edit mode is reset, and rebinding from the cached query keeps the filters and
        // sort of the last search.
        grdBuscar.PageIndex = e.NewPageIndex;
        if (grdBuscar.EditIndex != -1)
            grdBuscar.EditIndex = -1;

        grdBuscar.DataSource = Session["ListadoSala"];
        grdBuscar.DataBind();
    }
    /// <summary>
    /// Selecting a building moves the country combo to that building's country; the building list
    /// itself is not reloaded.
    /// </summary>
    protected void cboEdificio_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Guardar el valor seleccionado en cboEdificio
        string valorSeleccionado = ((ListControl)sender).SelectedValue;

        // Verificar si hay un valor seleccionado
        if (!string.IsNullOrEmpty(valorSeleccionado))
        {
            DataLinqDataContext dataContextConnection = new DataLinqDataContext(ConfigurationManager.ConnectionStrings["conex"].ToString());

            // Single throws unless exactly one building has this id, and the country id must be
            // among cboPais's items for the selection below to succeed.
            var edificio = dataContextConnection.EDIFICIO.Single(s => s.ID_EDIFICIO == int.Parse(valorSeleccionado));

            int idPais = edificio.ID_PAIS;

            // Seleccionar en cboPais el país del edificio
            cboPais.SelectedValue = idPais.ToString();


        }
    }

}
