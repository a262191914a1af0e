/*
 * Edits a single resource-type record held in session under "TIPO_RECURSO", along with one
 * description per language shown in grdDescripcion. On the first request, Page_Load builds the
 * object from the one-shot session "ID" (0 means a new record). BuscaDatos then fills the code box
 * and the grid, and InicializarCampos hides delete when BAJA is set. On postback, every action
 * first calls ActualizaObjDatos to copy the screen back into the session object, then calls
 * Guardar or Borrar and redirects to BuscarTipoRecurso.aspx. A BusinessException keeps the user on
 * the page with its message.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.Linq;
using RALVAVEX.GRSalas.BC;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.IO;
using Ralsara.ExceptionManagement;
using System.Text;

public partial class TipoRecurso : PageBase
{
    #region Overrides
    protected void Page_PreInit(object sender, EventArgs e)
    {
        // Clears the browser control adapters when the user agent contains one of these markers at
        // a position past its first character.
        if (Request.UserAgent != null && (Request.UserAgent.IndexOf("AppleWebKit") > 0 || Request.UserAgent.IndexOf("Unknown") > 0 || Request.UserAgent.IndexOf("Chrome") > 0))
            Request.Browser.Adapters.Clear();
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Session.IsNewSession)
        {
            // Redirect without an endResponse argument ends the response, so nothing below runs
            // for a fresh session.
            Response.Redirect("SessionTimeOut.aspx");
        }

        // Custom postbacks are dispatched before the first-load block on every request, so a
        // "darBaja" post is handled even though the page state is not rebuilt.
        CompruebaPermisos(Page.Request.RawUrl.ToString());

        //Event Handling for Custom Postbacks
        ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);

        // Para que no se ejecute en cada post back
        if (!Page.IsPostBack)
        {
            //Carga el id de la sesión y comprueba que exista
            int intID;
            // A missing "ID" means a new record; otherwise the value is converted to the key of an
            // existing one.
            if (GetSessionObject("ID") == null)
            {
                intID = 0;
            }
            else
            {
                intID = Convert.ToInt32(GetSessionObject("ID"));
            }

            //Se le borra inmmediatamente
            Session.Remove("ID");

            // ID 0 creates an empty object with BAJA false and no delete option; any other value
            // builds the object from that ID and enables delete.
            if (intID == 0)
            {
                ToolbarEdicion.Eliminar = false;

                TIPO_RECURSO objTIPO_RECURSO = new TIPO_RECURSO();

                objTIPO_RECURSO.BAJA = false;
                SetSessionObject("TIPO_RECURSO", objTIPO_RECURSO);
            }
            else
            {
                ToolbarEdicion.Eliminar = true;
                TIPO_RECURSO objTIPO_RECURSO = new TIPO_RECURSO(intID);
                SetSessionObject("TIPO_RECURSO", objTIPO_RECURSO);
            }
            BuscaDatos();

            // Llamar al qu puede ser baja en función de los campos visibles
            InicializarCampos();

        }
       

        // Runs on every request, including postbacks, so the title and the read-only code box are
        // always set.
        EstablecerApariencia();
    }

    protected override void OnLoadComplete(EventArgs e)
    {
        // Both the delete button and the delete link ask for browser confirmation; the resource
        // text is placed inside a single-quoted JavaScript string.
        ToolbarEdicion.BotonEliminar.Attributes.Add("onclick", "return confirm('" + Resources.Resource.ConfirmarEliminacionRecurso + "')");
        ToolbarEdicion.LinkEliminar.Attributes.Add("onclick", "return confirm('" + Resources.Resource.ConfirmarEliminacionRecurso + "')");
    }
    #endregion

    #region Métodos Públicos
    /// <summary>
    /// Checks whether to execute any custom event or normal event.
    /// </summary>
    public void ExecuteEvent(string eventTarget, string eventArg)
    {

        if (eventTarget != string.Empty)
        {
            // Only the "darBaja" target triggers an action; any other value, including an empty
            // one, does nothing.
            switch (eventTarget)
            {
                case "darBaja":
                    DarBaja();
                    break;
                default:
                    break;

            }
        }

    }
    #endregion

    #region Métodos Privados

    /// <summary>
    /// Inicializa el aspecto de los campos de la página
    /// </summary>
    private void InicializarCampos()
    {
        try
        {
            // The session object is cast directly; if the cast fails, the error is rethrown as a
            // plain Exception carrying only its message.
            TIPO_RECURSO objRecurso = (TIPO_RECURSO)GetSessionObject("TIPO_RECURSO");

            // Si es baja no se debe permitir modificaciones en el detalle
            if (objRecurso.BAJA)
                ToolbarEdicion.Eliminar = false;
        }
        catch (Exception exc)
        {
            throw new Exception(exc.Message);
        }
    }

    /// <summary>
    /// Inicializa el aspecto de la página
    /// </summary>
    private void EstablecerApariencia()
    {
        this.Title = rmGlobal("GestionTipoRecursos");

        ToolbarEdicion.Titulo = rmGlobal("GestionTipoRecursos");

        // The code box is never editable, because the key comes from the loaded object or stays
        // empty for a new one.
        txtCodigo.Enabled = false;
    }

    /// <summary>
    /// Buscar el objeto por ID
    /// </summary>
    private void BuscaDatos()
    {
        RALVAVEX.GRSalas.BC.TIPO_RECURSO objTIPO_RECURSO = (RALVAVEX.GRSalas.BC.TIPO_RECURSO)GetSessionObject("TIPO_RECURSO");

        if (objTIPO_RECURSO != null)
        {
            // A new record (ID 0) gets one empty description row for each language returned by
            // IDIOMA.ListaByID, and these rows are bound to the grid.
            if (objTIPO_RECURSO.ID_TIPO_RECURSO == 0)
            {
                txtCodigo.Text = "";

                List<IDIOMA> listIdioma = IDIOMA.ListaByID();
                foreach (IDIOMA idioma in listIdioma)
                {
                    TIPO_RECURSO_IDIOMA item = new TIPO_RECURSO_IDIOMA();
                    item.ID_IDIOMA = idioma.ID_IDIOMA;
                    item.ID_TIPO_RECURSO = objTIPO_RECURSO.ID_TIPO_RECURSO;
                    item.DESC_TIPO_RECURSO = string.Empty;
                    item.IDIOMA = idioma;

                    objTIPO_RECURSO.TIPO_RECURSO_IDIOMA.Add(item);
                }

                grdDescripcion.DataSource = objTIPO_RECURSO.TIPO_RECURSO_IDIOMA;
                grdDescripcion.DataBind();
            }
            else
            {
                txtCodigo.Text = objTIPO_RECURSO.ID_TIPO_RECURSO.ToString();
                chkBaja.Checked = objTIPO_RECURSO.BAJA;

                if (objTIPO_RECURSO.TIPO_RECURSO_IDIOMA.Count > 0)
                {
                    List<IDIOMA> listIDIOMA = IDIOMA.ListaByID();
                    // Gaps are filled only when there are more languages than stored descriptions.
                    // Each missing language receives a copy of the first stored description. For
                    // example, with 3 languages and 2 descriptions, one row is added using the
                    // first description's text.
                    if (listIDIOMA.Count > objTIPO_RECURSO.TIPO_RECURSO_IDIOMA.Count)
                    {
                        foreach (IDIOMA idi in listIDIOMA)
                        {
                            TIPO_RECURSO_IDIOMA tra = objTIPO_RECURSO.TIPO_RECURSO_IDIOMA.Where(i => i.ID_IDIOMA.Equals(idi.ID_IDIOMA)).FirstOrDefault();
                            if (tra == null)
                            {
                                TIPO_RECURSO_IDIOMA tipo = new TIPO_RECURSO_IDIOMA();
                                tipo.ID_IDIOMA = idi.ID_IDIOMA; 
                                tipo.ID_TIPO_RECURSO = objTIPO_RECURSO.ID_TIPO_RECURSO;
                                tipo.DESC_TIPO_RECURSO = objTIPO_RECURSO.TIPO_RECURSO_IDIOMA.FirstOrDefault().DESC_TIPO_RECURSO;
                                tipo.IDIOMA = idi;

                                objTIPO_RECURSO.TIPO_RECURSO_IDIOMA.Add(tipo);
                            }
                        }
                    }

                    grdDescripcion.DataSource = objTIPO_RECURSO.TIPO_RECURSO_IDIOMA;
                    grdDescripcion.DataBind();
                }
                else
                {
                    // An existing record with no descriptions gets empty rows for all languages,
                    // just like a new record.
                    List<IDIOMA> listIDIOMA = IDIOMA.ListaByID();
                    foreach (IDIOMA idi in listIDIOMA)
                    {
                        TIPO_RECURSO_IDIOMA item = new TIPO_RECURSO_IDIOMA();
                        item.ID_IDIOMA = idi.ID_IDIOMA;
                        item.ID_TIPO_RECURSO = objTIPO_RECURSO.ID_TIPO_RECURSO;
                        item.DESC_TIPO_RECURSO = string.Empty;
                        item.IDIOMA = idi;

                        objTIPO_RECURSO.TIPO_RECURSO_IDIOMA.Add(item);
                    }

                    grdDescripcion.DataSource = objTIPO_RECURSO.TIPO_RECURSO_IDIOMA;
                    grdDescripcion.DataBind();
                }
            }
        }
        else
        {
            // If there is no object in session, the user is sent back to the search page.
            Response.Redirect("BuscarTipoRecurso.aspx?existeFiltro=true");
        }
    }

    /// <summary>
    /// Actualiza el objeto con los datos de pantalla
    /// </summary>
    /// <param name="obj">TIPO_RECURSO a actualizar</param>
    private void ActualizaObjDatos(RALVAVEX.GRSalas.BC.TIPO_RECURSO obj)
    {
        // An empty code box maps to ID 0, which marks the object as unsaved.
        if (txtCodigo.Text == "")
        {
            obj.ID_TIPO_RECURSO = 0;            
        }
        else
        {
            obj.ID_TIPO_RECURSO = Convert.ToInt32(txtCodigo.Text);
        }

        obj.BAJA = chkBaja.Checked;
        int i;
        int j = 0;
        foreach (GridViewRow row in grdDescripcion.Rows)
        {
            // Converts a row on the current grid page into an index in the description list. For
            // example, with PageSize 10, PageIndex 1 and RowIndex 3, the result is 10*2-10+3 = 13.
            i = grdDescripcion.PageSize * (grdDescripcion.PageIndex + 1) - grdDescripcion.PageSize + row.RowIndex;

            obj.TIPO_RECURSO_IDIOMA[i].ID_TIPO_RECURSO = obj.ID_TIPO_RECURSO;

            obj.TIPO_RECURSO_IDIOMA[i].DESC_TIPO_RECURSO = ((TextBox)row.FindControl("txtDescripcion")).Text;
            // The language ID is read back from the hidden txtID_IDIOMA box in each row, not from
            // the stored item.
            obj.TIPO_RECURSO_IDIOMA[i].ID_IDIOMA = int.Parse(((TextBox)row.FindControl("txtID_IDIOMA")).Text);

            // The first grid row processed also supplies the object's own DESC_TIPO_RECURSO.
            if (j == 0)
            {
                obj.DESC_TIPO_RECURSO = obj.TIPO_RECURSO_IDIOMA[i].DESC_TIPO_RECURSO;
            }
            j = j + 1;
        }

        // The updated object is stored in session again, so later steps see the screen values.
        SetSessionObject("TIPO_RECURSO", obj);
    }
    #endregion

    #region Events

    /// <summary>
    /// Vuelta a la página principal
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Salir_Click(object sender, EventArgs e)
    {
        Response.Redirect("BuscarTipoRecurso.aspx?existeFiltro=true");
    }

    /// <summary>
    /// Guarda los datos en la base de datos
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Guardar_Click(object sender, EventArgs e)
    {
        GrabaDatos();
    }

    /// <summary>
    /// Eliminación del tipo de recurso
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Eliminar_Click(object sender, EventArgs e)
    {
        BorraDatos();
    }
    #endregion

    #region Métodos Acceso BD
    /// <summary>
    /// Graba los datos en la BD
    /// </summary>
    private void GrabaDatos()
    {
        RALVAVEX.GRSalas.BC.TIPO_RECURSO obj = (RALVAVEX.GRSalas.BC.TIPO_RECURSO)GetSessionObject("TIPO_RECURSO");

        // Screen values are copied into the object before saving, so Guardar works with what the
        // user typed.
        ActualizaObjDatos(obj);

        try
        {
            obj.Guardar();

            // Redirecting with true ends the response after a successful save; only a
            // BusinessException is caught and shown, and the user stays on the page.
            Response.Redirect("BuscarTipoRecurso.aspx?existeFiltro=true", true);
        }
        catch (BusinessException bex)
        {
            MostrarMensajeError(bex.Message);
        }
    }

    /// <summary>
    /// Borra el Tipo de Recurso de la base de datos
    /// </summary>
    private void BorraDatos()
    {
        try
        {
            RALVAVEX.GRSalas.BC.TIPO_RECURSO obj = (RALVAVEX.GRSalas.BC.TIPO_RECURSO)GetSessionObject("TIPO_RECURSO");

            ActualizaObjDatos(obj);

            // An empty code means the record has never been saved. The page shows a warning and
            // hides delete instead of deleting.
            if (txtCodigo.Text == string.Empty)
            {
                MostrarAviso(rmGlobal("EliminarRegistroCreado"));
                ToolbarEdicion.Eliminar = false;
            }
            else if (obj.ExisteRelacion())
            {
                // When related data exists, nothing is deleted; a startup script calls the client
                // function ConfirmarBaja instead.
                StringBuilder csbScript = new StringBuilder();
                StringWriter writer = new StringWriter(csbScript);

                writer.WriteLine("<script>");
                writer.WriteLine("ConfirmarBaja();");
                writer.WriteLine("</script>");


                // Registramos el js de actualización, siempre que no esté ya en la página
                if (!this.Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTipoR"))
                {
                    // The script is registered through ScriptManager with addScriptTags false,
                    // because the writer already supplies the script tags.
                    ScriptManager.RegisterStartupScript(Page, Page.GetType(),
                         this.ClientID + "ScriptActualizaTipoR", writer.ToString(), false);
                }                
            }
            else
            {
                // With no related data, the record is deleted and the user returns to the search
                // page.
                obj.Borrar();
                Response.Redirect("BuscarTipoRecurso.aspx?existeFiltro=true", true);
            }
        }
        catch (BusinessException bex)
        {
            // The business message is wrapped in UL tags before it is shown.
            MostrarMensajeError("<UL>" + bex.Message + "</UL>");
        }
    }

    /// <summary>
    /// Reached only through ExecuteEvent with "darBaja"; this path calls Borrar without the
    /// ExisteRelacion check used in BorraDatos.
    /// </summary>
    private void DarBaja()
    {
        try
        {
            RALVAVEX.GRSalas.BC.TIPO_RECURSO obj = (RALVAVEX.GRSalas.BC.TIPO_RECURSO)GetSessionObject("TIPO_RECURSO");

            ActualizaObjDatos(obj);

            obj.Borrar();

            Response.Redirect("BuscarTipoRecurso.aspx?existeFiltro=true", true);            
        }
        catch (BusinessException bex)
        {
            MostrarMensajeError("<UL>" + bex.Message + "</UL>");
        }
    }
    #endregion

    /// <summary>
    /// For data rows, the hidden descIdioma value is used as a resource key for both the language
    /// label and the flag tooltip. Errors are shown as a page message instead of being thrown.
    /// </summary>
    protected void grdDescripcion_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            switch (e.Row.RowType)
            {
                case DataControlRowType.DataRow:
                    ((Label)e.Row.FindControl("lblDescIdioma")).Text = rmGlobal(((HiddenField)e.Row.FindControl("descIdioma")).Value);
                    ((Image)e.Row.FindControl("BanderasImageButton")).ToolTip = rmGlobal(((HiddenField)e.Row.FindControl("descIdioma")).Value);

                    break;
                default:
                    break;
            }
        }
        catch (Exception exc)
        {
            base.MostrarMensajeError("<UL>" + exc.Message + "</UL>");
        }
    }
}
