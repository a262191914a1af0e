using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using RALVAVEX.GRSalas.BC;
using RALVAVEX.GRSalas.BC.WSRalvavexBuscador;

public partial class Edificio : PageBase
{
    protected Includes_Toolbar ToolbarEdicion;
    protected Includes_Controles_RalsaraTexto txtCodigo;
    protected Includes_Controles_RalsaraTexto txtNombre;
    protected System.Web.UI.WebControls.CheckBox chkBaja;
    protected System.Web.UI.WebControls.DropDownList cboPais;
    protected System.Web.UI.WebControls.DropDownList cboZonaHoraria;
    protected Includes_Controles_RalsaraTexto txtDireccion;
    protected Includes_Controles_RalsaraNumerico txtRepeticionVeces;
    protected Includes_Controles_RalsaraNumerico txtRepeticionDias;

    /// <summary>
    /// The theme can only be assigned before the controls are built, so it is set here. The "theme"
    /// appSetting must exist, or ToString throws.
    /// </summary>
    protected void Page_PreInit(Object sender, EventArgs e)
    {
        this.Theme = ConfigurationManager.AppSettings["theme"].ToString();
        //Change Browser so it behaves like IE6
        if (Request.UserAgent != null && (Request.UserAgent.IndexOf("AppleWebKit") > 0
            || Request.UserAgent.IndexOf("Unknown") > 0
            || Request.UserAgent.IndexOf("Chrome") > 0))
        {
            // The test is IndexOf > 0, so a match at the very start of the user agent does not
            // count. Clearing the adapters makes every control render without a browser-specific
            // adapter for these agents.
            Request.Browser.Adapters.Clear();
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Session.IsNewSession)
        {
            // Redirect with the default endResponse ends the request here, so nothing below runs
            // for a new session.
            Response.Redirect("SessionTimeOut.aspx");
        }

        // Permissions are checked before ExecuteEvent. ExecuteEvent runs on every request, ahead
        // of the first-load block, so a client-posted "EliminarRegistro" acts on the EDIFICIO
        // already in session.
        CompruebaPermisos(Page.Request.RawUrl.ToString());
        //recogemos las peticiones de eventos
        ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);

        if (!Page.IsPostBack)
        {
            txtNombre.Focus();
            // The ID is read once and removed at once. A later non-postback load without a fresh
            // ID therefore opens an empty new building (Id 0).
            int Id = GetSessionObject("ID") == null ? 0 : Convert.ToInt32(GetSessionObject("ID"));
            Session.Remove("ID");
            if (Id == 0)
            {
                /*Al crear el registro no se puede permitir borrar,
                * ya que el ID no existe en la BD
                */
                ToolbarEdicion.Eliminar = false;
                //Se ha de crear un objeto en memoria, cuando todavía no hemos Insertado en BD
                EDIFICIO objNew = new EDIFICIO();
                // New buildings start as not withdrawn, and InicializarCampos reads BAJA from this
                // object.
                objNew.BAJA = false;
                SetSessionObject("EDIFICIO", objNew);
            }
            else
            {
                ToolbarEdicion.Eliminar = true;
                EDIFICIO obj = new EDIFICIO(Id);
                SetSessionObject("EDIFICIO", obj);
            }
            //Se ha de cargar todos los combos del formulario
            InicializarCampos();
            // The order matters. The session EDIFICIO must be stored before InicializarCampos
            // reads it, and the combos must be filled before BuscaDatos selects values in them.
            BuscaDatos();
        }
        // This also runs on postbacks, so the code box stays disabled whatever state the page
        // restores.
        EstablecerApariencia();
    }

    protected override void OnLoadComplete(EventArgs e)
    {
        // The resource text goes inside a single-quoted JavaScript string, so it must not contain
        // an apostrophe or a line break.
        ToolbarEdicion.BotonEliminar.Attributes.Add("onclick", "return confirm('" + Resources.Resource.ConfirmarEliminacionEdificio + "')");
        ToolbarEdicion.LinkEliminar.Attributes.Add("onclick", "return confirm('" + Resources.Resource.ConfirmarEliminacionEdificio + "')");
    }


    /// <summary>
    /// Inicializa los controles (combos) que hay en el formuílario
    /// </summary>
    private void InicializarCampos()
    {
        try
        {
            // Cargamos las zonas horarias  de la BD
            cboZonaHoraria.DataSource = TIME_ZONE.Listar();
            cboZonaHoraria.DataValueField = "Codigo";
            cboZonaHoraria.DataTextField = "Descripcion";
            cboZonaHoraria.DataBind();
            // The empty value means nothing was chosen; ActualizaObjDatos turns it into -1.
            cboZonaHoraria.Items.Insert(0, new ListItem((Resources.Resource.Seleccione).ToString(), ""));
            WsPais[] LstPais = (WsPais[])GetSessionObject("PAISES_SESION");
            if (LstPais != null)
            {
                //Se borran los items
                cboPais.Items.Clear();
                cboPais.DataSource = LstPais;
                cboPais.DataValueField = "ID_PAIS";
                cboPais.DataTextField = "DESC_PAIS";
                cboPais.DataBind();
                cboPais.Items.Insert(0, new ListItem((Resources.Resource.Seleccione), ""));
            }
            else
            {
                cboPais.Items.Clear();
                // With no country list in session, the only item has the value "-1".
                // ActualizaObjDatos parses it to -1, the same value it stores for the empty
                // choice.
                cboPais.Items.Insert(0, new ListItem((Resources.Resource.Seleccione), "-1"));
            }
            //Obtenemos el edificio
            EDIFICIO obj = (EDIFICIO)GetSessionObject("EDIFICIO");
            // A building that is already withdrawn cannot be deleted from here, even when it was
            // loaded by ID.
            if (obj.BAJA)
            {
                ToolbarEdicion.Eliminar = false;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Define los cnotroles para las aparicencia de la página
    /// </summary>
    private void EstablecerApariencia()
    {
        Page.Title = rmGlobal("GestionEdificios");
        ToolbarEdicion.Titulo = rmGlobal("GestionEdificios");
        txtCodigo.Enabled = false;
    }


    /// <summary>
    /// Se lanzan eventos javascript contra el servidor.
    /// </summary>
    /// <param name="eventTarget">Nombre del evento</param>
    /// <param name="eventArg">Parámetro de entrada del evento</param>
    /// <remarks>
    /// Ejecuta según el caso: 
    /// 1. Eliminar registro</remarks>
    public void ExecuteEvent(string eventTarget, string eventArg)
    {
        // A missing form field gives null, which is not string.Empty, so the switch still runs and
        // matches no case.
        if (eventTarget != string.Empty)
        {
            switch (eventTarget)
            {
                case "EliminarRegistro":
                    EliminarRegistro();
                    break;
            }
        }
    }

    /// <summary>
    /// Se buscan los datos en la BD y se asignan a los controles correspondientes
    /// </summary>
    private void BuscaDatos()
    {
        EDIFICIO obj = (EDIFICIO)GetSessionObject("EDIFICIO");
        if (obj != null)
        {
            // For a new building only the code is cleared; the other controls keep their markup
            // defaults.
            if (obj.ID_EDIFICIO == 0) { txtCodigo.Text = ""; return; }
            txtCodigo.Text = obj.ID_EDIFICIO.ToString();
            chkBaja.Checked = obj.BAJA;
            txtNombre.Text = obj.DESC_EDIFICIO;
            txtDireccion.Text = obj.DIRECCION;
            if (obj.REPETICION_DIAS != null) { txtRepeticionDias.Numero = int.Parse(obj.REPETICION_DIAS.Value.ToString()); } else { txtRepeticionDias.Numero = null; }
            if (obj.REPETICION_VECES != null) { txtRepeticionVeces.Numero = int.Parse(obj.REPETICION_VECES.Value.ToString()); } else { txtRepeticionVeces.Numero = null; }
            // Setting SelectedValue to a value that is not in a non-empty list throws. The stored
            // country and time zone IDs must therefore be present in their lists.
            if (cboPais.Items.Count > 0)
            {
                cboPais.SelectedValue = obj.ID_PAIS.ToString();
            }
            if (cboZonaHoraria.Items.Count > 0)
            {
                cboZonaHoraria.SelectedValue = obj.ID_TIME_ZONE.ToString();
            }
        }
        else
        {
            Response.Redirect("BuscarUsuario.aspx?existeFiltro=true");
        }
    }

    /// <summary>
    /// Se han de actualizar las propiedades del objeto con los valores introducidos por el usuario.
    /// </summary>
    private void ActualizaObjDatos(EDIFICIO obj)
    {
        // An empty code means the building was never saved. Here and in Page_Load, 0 marks a new
        // record.
        if (txtCodigo.Text == "") { obj.ID_EDIFICIO = 0; } else { obj.ID_EDIFICIO = Convert.ToInt32(txtCodigo.Text); }
        obj.DESC_EDIFICIO = txtNombre.Text;
        obj.DIRECCION = txtDireccion.Text;
        obj.BAJA = chkBaja.Checked;
        if (txtRepeticionDias.Numero != null) { obj.REPETICION_DIAS = int.Parse(txtRepeticionDias.Numero.Value.ToString()); } else { obj.REPETICION_DIAS = null; }
        if (txtRepeticionVeces.Numero != null) { obj.REPETICION_VECES = int.Parse(txtRepeticionVeces.Numero.ToString()); } else { obj.REPETICION_VECES = null; }
        //Paises
        if (cboPais.SelectedValue != string.Empty)
            obj.ID_PAIS = int.Parse(cboPais.SelectedValue);
        else
            obj.ID_PAIS = -1;
        //Zona horaria
        if (cboZonaHoraria.SelectedValue != string.Empty)
            obj.ID_TIME_ZONE = int.Parse(cboZonaHoraria.SelectedValue);
        else
            obj.ID_TIME_ZONE = -1;

        // The object is stored back so the delete paths, which read the session object, see what
        // the user typed.
        SetSessionObject("EDIFICIO", obj);
    }



    /// <summary>
    /// Abandonar la página
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Salir_Click(object sender, EventArgs e)
    {
        Response.Redirect("BuscarEdificio.aspx?existeFiltro=true");
    }

    /// <summary>
    /// Guardar los cambios del formulario
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Guardar_Click(object sender, EventArgs e)
    {
        GrabaDatos();
    }

    /// <summary>
    /// Eliminar el registro actual
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Eliminar_Click(object sender, EventArgs e)
    {
        BorraDatos();
    }


    /// <summary>
    /// Se graban las modificaciones
    /// </summary>
    private void GrabaDatos()
    {
        EDIFICIO obj = (EDIFICIO)GetSessionObject("EDIFICIO");
        ActualizaObjDatos(obj);
        try
        {
            obj.Guardar();
            // Redirect with endResponse true aborts the thread. That exception is not a
            // BusinessException, so it passes through this catch.
            Response.Redirect("BuscarEdificio.aspx?existeFiltro=true", true);
        }
        //Si ha habido algun error en las validaciones
        catch (Ralsara.ExceptionManagement.BusinessException ex)
        {
            // Only validation errors are shown on the page; any other exception propagates.
            MostrarMensajeError(ex.Message);
        }
    }

    /// <summary>
    /// Metodo que borra un registro.
    /// </summary>
    private void BorraDatos()
    {

        try
        {
            EDIFICIO obj = (EDIFICIO)GetSessionObject("EDIFICIO");
            // The form values are copied first, so a delete confirmed later on the client works on
            // the edited object.
            ActualizaObjDatos(obj);
            // An unsaved building has no row to delete, so the button is hidden and a notice is
            // shown instead.
            if (txtCodigo.Text == string.Empty)
            {
                MostrarAviso(rmGlobal("EliminarRegistroCreado"));
                ToolbarEdicion.Eliminar = false;
            }
            //En caso de que tenga relaciones con salas u otras tablas
            //se muestra una pregunta si se le quiere eliminar
            else if (obj.ExisteRelaciones())
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("\n<script language='javascript'>\n");
                sb.Append("function setMensajeEliminar() {");
                sb.Append("  if(confirm('" + Resources.Resource.ExistenRelacionesDeseaEliminarEdificio + "')){ EliminarRegistro();}else{return false;}");
                sb.Append("}");
                // The 1 ms timeout defers the confirm until the page has loaded. Accepting it
                // calls the client function EliminarRegistro, whose postback ExecuteEvent routes
                // to the server method of that name.
                sb.Append("window.setTimeout('setMensajeEliminar()', 1);\n");
                sb.Append("</script>\n");
                System.Web.UI.ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), this.ClientID + "_setMensajeEliminar", sb.ToString(), false);
            }
            else
            {
                obj.Borrar();
                Response.Redirect("BuscarEdificio.aspx?existeFiltro=true", true);

            }
        }
        //Si ha habido algun error en las validaciones
        catch (Ralsara.ExceptionManagement.BusinessException ex)
        {
            MostrarMensajeError("<UL>" + ex.Message + "</UL>");
        }
    }

    /// <summary>
    /// Metodo que borra un registro sin preguntar si tiene relaciones
    /// con salas u otras tablas
    /// </summary>
    private void EliminarRegistro()
    {
        // This path skips the relation check and does not copy from the form. It deletes the
        // session object as BorraDatos last stored it.
        try
        {
            EDIFICIO obj = (EDIFICIO)GetSessionObject("EDIFICIO");
            obj.Borrar();
            Response.Redirect("BuscarEdificio.aspx?existeFiltro=true", true);
        }
        //Si ha habido algun error en las validaciones
        catch (Ralsara.ExceptionManagement.BusinessException ex)
        {
            MostrarMensajeError("<UL>" + ex.Message + "</UL>");
        }
    }
}
