/*
 * Edits one meeting-room record (SALA): it creates, updates and deletes rooms, and covers the
 * room's country and building lists, its photo and a grid of resource types. On first load it
 * reads a room ID that the session holds under "ID", builds a SALA from it (or a blank one for 0)
 * and keeps it in session under "SALA". The save and delete handlers then work on that session
 * object. ActualizaObjDatos copies the form into it and ActualizarRecursosSala copies the grid
 * rows into its SALA_TIPO_RECURSO list, so they must run before the object is saved or its list is
 * changed. Photo bytes travel through the session key "FicheroSubido", and script-driven postbacks
 * arrive as "__EVENTTARGET_FNC" and are dispatched by ExecuteEvent.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using RALVAVEX.GRSalas.BC;
using RALVAVEX.DTO;
using Ralsara.ExceptionManagement;
using Resources;
using Ralsara.LOG;
using RALVAVEX.GraphService;
using System.Text;
using System.Collections.Generic;

public class Sala : PageBase
{
    /// <summary>
    /// Shared edit toolbar whose Eliminar flag shows or hides the delete action; Page_Load,
    /// InicializarCampos and BorraDatos each set it depending on whether the room exists and
    /// whether it is marked BAJA.
    /// </summary>
    protected Includes_Toolbar ToolbarEdicion;
    
    protected Includes_Controles_RalsaraTexto txtCodigo;
    protected System.Web.UI.WebControls.CheckBox chkBaja;
    protected System.Web.UI.WebControls.Button imgAbrirSala;
    protected System.Web.UI.WebControls.Button imgBorrarFoto;
    protected System.Web.UI.WebControls.Image foto;
    protected Includes_Controles_RalsaraTexto txtNombre;
    protected System.Web.UI.WebControls.CheckBox chkReservable;
    protected System.Web.UI.WebControls.DropDownList cboTipoSala;
    protected System.Web.UI.WebControls.DropDownList cboPais;
    protected System.Web.UI.WebControls.DropDownList cboEdificio;
    protected System.Web.UI.WebControls.CheckBox chkAudiovisual;
    protected System.Web.UI.WebControls.CheckBox chkVideoConferencia;
    protected System.Web.UI.WebControls.CheckBox chkReservableFinSemana;
    protected Includes_Controles_RalsaraTexto txtPlanta;
    protected Includes_Controles_RalsaraTexto txtEmailAprobador;
    /// <summary>
    /// These numeric controls expose a nullable Numero; null means the field is empty, which the
    /// save code maps to 0 for capacity and to null for the repetition values.
    /// </summary>
    protected Includes_Controles_RalsaraNumerico txtCapacidad;
    protected Includes_Controles_RalsaraNumerico txtRepeticionVeces;
    protected Includes_Controles_RalsaraNumerico txtRepeticionDias;
    protected System.Web.UI.WebControls.TextBox txtCuentaOffice;
    protected Includes_Controles_RalsaraTexto txtLoginCuenta;
    protected Includes_Controles_RalsaraTexto txtPassCuenta;
    protected Includes_Controles_RalsaraTexto txtPassCuenta2;
    protected Includes_Controles_RalsaraTexto txtObservaciones;
    protected System.Web.UI.WebControls.GridView grdRecursosSala;
    /// <summary>
    /// Typed view of the request's profile, obtained by casting Context.Profile.
    /// </summary>
    protected new DefaultProfile Profile
    {
        get
        {
            return ((DefaultProfile)(this.Context.Profile));
        }
    }
    /// <summary>
    /// Typed view of the running application object, obtained by casting
    /// Context.ApplicationInstance.
    /// </summary>
    protected new Global ApplicationInstance
    {
        get
        {
            return ((Global)(this.Context.ApplicationInstance));
        }
    }

    #region "Metodos"
    /// <summary>
    /// The theme has to be assigned in PreInit, because ASP.NET rejects changes to Page.Theme after
    /// that stage; the name comes from the "theme" app setting.
    /// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
        this.Theme = ConfigurationManager.AppSettings["theme"].ToString();
        // Captura PC's con Chrome y Safari que emulan IE6
        if (this.Request.UserAgent != null && (this.Request.UserAgent.IndexOf("AppleWebKit") > 0 || this.Request.UserAgent.IndexOf("Unknown") > 0  || this.Request.UserAgent.IndexOf("Chrome") > 0))
        {
            // Clearing the adapters makes controls render their default markup for these browsers.
            // IndexOf must be greater than 0, so a token only counts when it is not at the very
            // start; "Mozilla/5.0 (...) Chrome/..." matches, for example.
            this.Request.Browser.Adapters.Clear();
        }
    }
    
    protected void Page_Load(object sender, EventArgs e)
    {
        // A fresh session has no "SALA" object to work with, so the user is sent away;
        // Response.Redirect with one argument ends the response, so nothing below runs.
        if (Session.IsNewSession)
        {
            Response.Redirect("SessionTimeOut.aspx"); 
        }

        // Comprueba los permisos de visualización de la página actual
        CompruebaPermisos(this.Page.Request.RawUrl.ToString());
        
        // Runs on every request, before the first-load block. On a plain GET both values are null;
        // null passes the empty-string test, but it matches no case in the switch, so nothing
        // happens.
        ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);

        if (!Page.IsPostBack)
        {
            txtNombre.Focus();
            int id;
			// A missing "ID" entry means a new room, which is handled as id 0.
			if (GetSessionObject("ID") == null)
			{
			    id = 0;
			}
			else
			{
			    id = Convert.ToInt32(GetSessionObject("ID"));
			}
            
            // Both keys are cleared so that a later visit does not reopen this room or save a
            // photo left over from another room.
            Session.Remove("ID");
            Session.Remove("FicheroSubido"); // la foto de otra sala abierta antes no debe grabarse en esta
            // creamos el objeto
            if (id == 0 && txtCodigo.Text == String.Empty)
            {
                // New room: there is nothing to delete yet, and the blank SALA starts with BAJA
                // false.
                ToolbarEdicion.Eliminar = false;
                SALA objSALA = new SALA();
                objSALA.BAJA = false;
                SetSessionObject("SALA", objSALA);
            }
            else
            {
                ToolbarEdicion.Eliminar = true;
                // Existing room: delete is allowed, and the SALA is built from the id.
                SALA objSALA = new SALA(id);
                SetSessionObject("SALA", objSALA);
            }
            // Order matters: InicializarCampos fills the country list and caches the resource
            // types, and BuscaDatos then selects values in those lists and binds the grid that
            // reads the cached types.
            InicializarCampos();
            BuscaDatos();
        }
        // Runs on postbacks too, so the approver-email field follows the room type currently
        // selected.
        EstablecerApariencia();
        
    }
	
	protected override void OnLoadComplete(EventArgs e)
	{
		// Returning false from confirm cancels the click, so the delete postback only happens if
		// the user accepts; the handlers are attached on every request because attributes are set
		// per render.
		ToolbarEdicion.BotonEliminar.Attributes.Add("onclick", "return confirm('" + Resource.ConfirmarEliminacionRecurso + "')");
		ToolbarEdicion.LinkEliminar.Attributes.Add("onclick", "return confirm('" + Resource.ConfirmarEliminacionRecurso + "')");
	}   

    private void InicializarCampos()
    {
        try
        {
            // The country list is read from session "PAISES_SESION". Whether or not it exists,
            // index 0 holds the "Seleccione" item with value "", and that empty value is what
            // RellenaEdificios treats as no country.
            RALVAVEX.GRSalas.BC.WSRalvavexBuscador.WsPais[] paises = (RALVAVEX.GRSalas.BC.WSRalvavexBuscador.WsPais[])GetSessionObject("PAISES_SESION");
            if (paises != null)
            {
                cboPais.Items.Clear();
                cboPais.DataSource = paises; 
                cboPais.DataValueField = "ID_PAIS";
                cboPais.DataTextField = "DESC_PAIS";
                cboPais.DataBind();
                cboPais.Items.Insert(0, new ListItem(Resource.Seleccione, ""));
            }
            else
            {
                cboPais.Items.Clear();
                cboPais.Items.Insert(0, new ListItem(Resource.Seleccione, ""));
            }
            // Nothing has been selected yet, so SelectedValue is the empty first item and only
            // that item goes into the building list; BuscaDatos refills it later for an existing
            // room.
            RellenaEdificios(cboPais.SelectedValue);
            string sIdioma = GetSessionObject("IDIOMA").ToString();
            // The session language code is turned into an IDIOMA, and its ID_IDIOMA chooses the
            // language of the resource-type descriptions; IdIdioma stays 0 if no object results.
            IDIOMA oIdioma = new IDIOMA(sIdioma);
            int IdIdioma = 0;
            if (oIdioma != null)
                IdIdioma = oIdioma.ID_IDIOMA;
            // The list is kept in session because grdRecursosSala_RowDataBound binds each grid
            // row's dropdown from it, on later postbacks as well.
            SetSessionObject("TipoRecursos", TIPO_RECURSO.Listar_LeftJoin(IdIdioma));
            
            SALA objSALA = (SALA)GetSessionObject("SALA");
            // A room already marked BAJA cannot be deleted again from this page.
            if (objSALA.BAJA)
            {
                ToolbarEdicion.Eliminar = false;
            }
        }
        catch (System.Exception ex)
        {
            // Any failure here is rethrown as a plain Exception that carries only the message.
            throw new System.Exception(ex.Message);
        }
    }

    private void RellenaEdificios(string idPais)
    {
        try
        {
            // A non-empty idPais must be numeric, because int.Parse throws otherwise; the empty
            // value from the "Seleccione" item takes the else branch.
            if (idPais != String.Empty)
            {
                cboEdificio.Items.Clear();
                // Loads the buildings of the given country; the list again gets a "Seleccione"
                // item with value "" at index 0.
                cboEdificio.DataSource = EDIFICIO.ListarEdificios(String.Empty, false, int.Parse(idPais), null);
                cboEdificio.DataValueField = "ID_EDIFICIO";
                cboEdificio.DataTextField = "DESC_EDIFICIO";
                cboEdificio.DataBind();
                cboEdificio.Items.Insert(0, new ListItem(Resource.Seleccione, ""));
            }
            else
            {
                cboEdificio.Items.Clear();
                cboEdificio.Items.Insert(0, new ListItem(Resource.Seleccione, ""));
            }   
        }
        catch (System.Exception ex)
        {
            throw new System.Exception(ex.Message);
        }

    }
	
    private void EstablecerApariencia()
    {

		Page.Title = rmGlobal("GestionSalas");
		ToolbarEdicion.Titulo = rmGlobal("GestionSalas");
        // The code is read-only: BuscaDatos writes it from ID_SALA, and ActualizaObjDatos reads it
        // back, treating "" as a new room.
        txtCodigo.Enabled = false;
        // The approver email is editable only for room types other than "N", compared
        // case-insensitively through ToUpper. For example, "n" or no selection disables it, and
        // any other type code enables it.
        if (cboTipoSala.SelectedValue == String.Empty || cboTipoSala.SelectedValue.ToUpper() == "N")
        {
            txtEmailAprobador.Enabled = false;
        }
        else
        {
            txtEmailAprobador.Enabled = true;
        }
        
    }
    
    /// <summary>
    /// Dispatches named actions posted by client script; any other target, including null, does
    /// nothing. "EliminarRegistro" matches the function that BorraDatos' confirmation script calls.
    /// </summary>
    public void ExecuteEvent(string eventTarget, string eventArg)
    {
        // Validamos el foco   
        if (eventTarget != string.Empty)
        {
            switch (eventTarget)
            {
                case "EliminarRegistro":
                    EliminarRegistro();
                    break;
                case "ActualizarFoto":
                    ActualizarFoto();
                    break;
            }
        }
    }
    
    /// <summary>
    /// Expects session "FicheroSubido" to hold an ArrayList with the photo bytes at index 1. It
    /// replaces that entry with the bare byte array, which is the form ActualizaObjDatos casts when
    /// saving.
    /// </summary>
    private void ActualizarFoto()
    {
        try
        {
            ArrayList miArray = new ArrayList();
            miArray = (ArrayList)GetSessionObject("FicheroSubido");
            Byte[] miFoto = (Byte[])miArray[1];
            Session.Add("FicheroSubido", miArray[1]);
            // Adding the current time makes every URL different, so the browser fetches the new
            // picture instead of a cached one.
            foto.ImageUrl = "MuestraImagen.aspx?id=" + DateTime.Now;

        }
        catch (System.Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }
    
    /// <summary>
    /// Changing the country rebuilds the building list, so any building chosen before is lost and
    /// the "Seleccione" item is selected again.
    /// </summary>
    protected void cboPais_SelectedIndexChanged(object sender, EventArgs e)
    {
        RellenaEdificios(cboPais.SelectedValue);
    }
    
    /// <summary>
    /// Copies the session SALA into the form. A room with ID_SALA 0 only gets an empty code and the
    /// grid, and a missing session object sends the user back to the search page.
    /// </summary>
    private void BuscaDatos()
    {
        
        SALA objSALA = (SALA)GetSessionObject("SALA");
        if (objSALA != null)
        {
            if (objSALA.ID_SALA == 0)
            {
                txtCodigo.Text = "";
            }
            else
            { 
                txtCuentaOffice.Text = objSALA.CUENTA_OFFICE;
                txtLoginCuenta.Text = objSALA.LOGIN_CUENTA;
                txtPassCuenta.Text = objSALA.PASS_CUENTA;
                txtPassCuenta2.Text = objSALA.PASS_CUENTA2;

                txtCodigo.Text = objSALA.ID_SALA.ToString();
                txtNombre.Text = objSALA.DESC_SALA;
                txtPlanta.Text = objSALA.UBICACION;
                // Setting SelectedValue to a value that is not in the list throws, so the room's
                // country must be among the loaded countries.
                if (cboPais.Items.Count > 0)
                {
                    cboPais.SelectedValue = objSALA.EDIFICIO.ID_PAIS.ToString();
                }
                // The building list held only the "Seleccione" item until now, so it is refilled
                // for the room's country before the building is selected.
                RellenaEdificios(objSALA.EDIFICIO.ID_PAIS.ToString());
                if (cboEdificio.Items.Count > 0)
                {
                    cboEdificio.SelectedValue = objSALA.ID_EDIFICIO.ToString();
                }
                
                // TIPO_SALA is a char, so its one-character text (for example 'S' gives "S") has
                // to match a value in cboTipoSala.
                cboTipoSala.SelectedValue = objSALA.TIPO_SALA.ToString();
                chkReservable.Checked = objSALA.RESERVABLE;
                chkReservableFinSemana.Checked = objSALA.RESERVABLE_FIN_DE_SEMANA;
                chkAudiovisual.Checked = objSALA.AUDIOVISUAL;
                chkVideoConferencia.Checked = objSALA.VIDEOCONFERENCIA;
                chkBaja.Checked = objSALA.BAJA;
                txtEmailAprobador.Text = objSALA.EMAIL_RESPONSABLE;
                txtCapacidad.Numero = objSALA.CAPACIDAD;
                txtObservaciones.Text = objSALA.OBSERVACIONES;
                // Repetition values are nullable; null leaves the field empty instead of showing
                // 0.
                if (objSALA.REPETICION_DIAS != null)
                {
                    txtRepeticionDias.Numero = objSALA.REPETICION_DIAS;
                }
                else
                {
                    txtRepeticionDias.Numero = null;
                }
                if (objSALA.REPETICION_VECES != null)
                {
                    txtRepeticionVeces.Numero = objSALA.REPETICION_VECES;
                }
                else
                {
                    txtRepeticionVeces.Numero = null;
                }
                // The stored image goes into session "FicheroSubido", the key ActualizaObjDatos
                // reads, so a later save keeps the photo unless imgBorrarFoto_Click removes it.
                if (objSALA.IMAGEN != null)
                {
                    SetSessionObject("FicheroSubido", objSALA.IMAGEN.ToArray());
                    foto.ImageUrl = "MuestraImagen.aspx";
                }
            }
            // The resource grid is bound for new and existing rooms alike, straight from the
            // object's SALA_TIPO_RECURSO list.
            grdRecursosSala.DataSource = objSALA.SALA_TIPO_RECURSO;
            grdRecursosSala.DataBind();
        }
        else
        {
            Response.Redirect("BuscarSala.aspx?existeFiltro=true");
        }
        
    }

    /// <summary>
    /// ActualizaObjDatos(): actualiza los datos del objeto SALA con la que
    /// hay en la capa de presentación
    /// </summary>
    /// <param name="obj">Objeto a actualizar</param>
	private void ActualizaObjDatos(SALA obj)
	{
        // An empty code means a new room and becomes ID_SALA 0; otherwise the code shown by
        // BuscaDatos is parsed back.
        if (txtCodigo.Text == "")
            obj.ID_SALA = 0;
        else
    		obj.ID_SALA = Convert.ToInt32(txtCodigo.Text);

        obj.CUENTA_OFFICE = txtCuentaOffice.Text;
        obj.LOGIN_CUENTA = txtLoginCuenta.Text;
        // Blank password fields leave the stored passwords unchanged, so clearing a field does not
        // erase a password.
        if (txtPassCuenta.Text != "")
            obj.PASS_CUENTA = txtPassCuenta.Text;
        if (txtPassCuenta2.Text != "")
            obj.PASS_CUENTA2 = txtPassCuenta2.Text;

        obj.DESC_SALA = txtNombre.Text;
        obj.UBICACION = txtPlanta.Text;
		obj.BAJA = chkBaja.Checked;
		obj.RESERVABLE = chkReservable.Checked;
        obj.RESERVABLE_FIN_DE_SEMANA = chkReservableFinSemana.Checked;
		obj.AUDIOVISUAL = chkAudiovisual.Checked;
        obj.VIDEOCONFERENCIA = chkVideoConferencia.Checked;
        // char.Parse needs exactly one character, so type values must be single letters; with no
        // selection the type becomes '\0'.
        if (cboTipoSala.SelectedValue != String.Empty)
        {
            obj.TIPO_SALA = char.Parse(cboTipoSala.SelectedValue);
        }
        else
        {
            obj.TIPO_SALA = '\0';
        }
        obj.EMAIL_RESPONSABLE = txtEmailAprobador.Text;

        // Numero is turned to text and parsed as Int32. For example, 12 becomes "12" and then 12,
        // while a fractional value produces text that Int32.Parse rejects.
        if (txtCapacidad.Numero != null)
        {
            obj.CAPACIDAD = Int32.Parse(txtCapacidad.Numero.Value.ToString());
        }
        else
        {
            obj.CAPACIDAD = 0;
        }
		obj.OBSERVACIONES = txtObservaciones.Text;
        if (txtRepeticionDias.Numero != null)
            obj.REPETICION_DIAS = int.Parse(txtRepeticionDias.Numero.Value.ToString());
        else
            obj.REPETICION_DIAS = null;
        if (txtRepeticionVeces.Numero != null)
            obj.REPETICION_VECES = int.Parse(txtRepeticionVeces.Numero.ToString());
        else
            obj.REPETICION_VECES = null;
        if (cboEdificio.SelectedValue != String.Empty)
        {
            EDIFICIO edificioAnterior = new EDIFICIO(int.Parse(cboEdificio.SelectedValue));
            // The room gets a new EDIFICIO that carries only the selected building ID; no
            // selection sets EDIFICIO to null.
            EDIFICIO edificio = new EDIFICIO();
            edificio.ID_EDIFICIO = int.Parse(cboEdificio.SelectedValue);
            obj.EDIFICIO = edificio;
        }
        else
        {
            obj.EDIFICIO = null;
        }
        // After imgBorrarFoto_Click the key is gone, so IMAGEN becomes null and the next save
        // clears the photo.
        if (GetSessionObject("FicheroSubido") != null)
        {
            obj.IMAGEN = (Byte[])GetSessionObject("FicheroSubido");
        }
        else
        {
            obj.IMAGEN = null;
        }
        // Grid rows are copied into the same object before it is stored back under "SALA".
        ActualizarRecursosSala();
        SetSessionObject("SALA", obj);

    }

    /// <summary>
    /// Generado por el Wizard
    /// Método que se lanza cuando el usuario pulsa el botón de Salir en la página 
    /// </summary>
    protected void Salir_Click(object sender, EventArgs e)
    {
        // Leaves without saving; the session SALA is replaced on the next first load of this page.
        Response.Redirect("BuscarSala.aspx?existeFiltro=true");
    }
    
    /// <summary>
    /// Generado por el Wizard
    /// Método que se lanza cuando el usuario pulsa el botón de guardar en la página
    /// </summary>
    protected void Guardar_Click(object sender, EventArgs e)
    {
        GrabaDatos();
    }

    /// <summary>
    /// Método que se lanza cuando el usuario modifica el campo cuenta de Office en la página
    /// </summary>
     protected void txt_OnCuentaOfficeChanged(object sender, EventArgs e)
    {
        // Looks up room details for the typed Office account through the session SALA and fills
        // name, capacity and equipment from the result.
        string cuentaOffice = txtCuentaOffice.Text;
        SALA objSala =(SALA)GetSessionObject("SALA");
        InfoSalaDTO objInfoSalaDTO = objSala.RecuperaInfoSala(cuentaOffice);
        // A non-empty MensajeError builds an error LogEntry tagged with this method and with the
        // email of the USUARIO held in session "USUARIO_SESION".
        if (objInfoSalaDTO.MensajeError != null && objInfoSalaDTO.MensajeError != "")
        {
            System.Diagnostics.EventLog miEventLog = new System.Diagnostics.EventLog();
            LogEntry le = new LogEntry(LogType.Error, ConfigurationManager.AppSettings["AplicacionNombre"].ToString(), System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ((USUARIO)HttpContext.Current.Session["USUARIO_SESION"]).EMAIL, objInfoSalaDTO.MensajeError);
        }
        // A null NombreSala means the account was not found: the account and the fields it would
        // fill are cleared, and an error is shown. An empty name counts as found and only blanks
        // the name.
        if (objInfoSalaDTO.NombreSala == null)
        {           
            txtCuentaOffice.Text = "";            
            txtCapacidad.Numero = 0;
            txtNombre.Text = "";
            chkAudiovisual.Checked = false;
            chkVideoConferencia.Checked = false;
            MostrarMensajeError("Esta sala no existe.");
        }
        else
        {
            if (objInfoSalaDTO.Capacidad != "")
            {
                // Capacity comes back as text; "" gives 0, and anything else must parse as a
                // double under the current culture (for example, "12" gives 12).
                txtCapacidad.Numero = double.Parse(objInfoSalaDTO.Capacidad);
            }
            else
            {
                txtCapacidad.Numero = 0;
            }
            if (objInfoSalaDTO.NombreSala != "")
            {
                txtNombre.Text = objInfoSalaDTO.NombreSala;
            }
            else
            {
                txtNombre.Text = "";
            }
            chkAudiovisual.Checked = objInfoSalaDTO.AudioVisual;
            chkVideoConferencia.Checked = objInfoSalaDTO.VideoConferencia;
        }
    }

    
    /// <summary>
    /// Generado por el Wizard
    /// Método que se lanza cuando el usuario pulsa el botón de eliminar en la página para borrar el objeto en BD
    /// </summary>
    protected void Eliminar_Click(object sender, EventArgs e)
    {
        BorraDatos();
    }

    #region AccionesUsuario
    /// <summary>
    /// GrabaDatos(): capta la acción del usuario de guardar, actualiza el objeto en memoria y lo serializa en la BD
    /// </summary>
    private void GrabaDatos()
    {
        // se recupera el objeto controles
        SALA obj = (SALA)GetSessionObject("SALA");
        // The form is copied before the try, so a parse failure in the form values propagates
        // instead of being shown as a message.
        ActualizaObjDatos(obj);
        try
        {
            obj.Guardar();
            // Passing true ends the response after the redirect; the abort this causes is not a
            // BusinessException, so the catch below does not trap it.
            Response.Redirect("BuscarSala.aspx?existeFiltro=true",true);
        }
        catch (BusinessException e)
        {
            // Business validation errors keep the user on the page, and the session object already
            // holds the edited values.
            MostrarMensajeError(e.Message);
        }
    }
    
    
    /// <summary>
    /// BorraDatos(): Acción del usuario de Borrar que muestra mensaje de aviso 
    /// y lanza la operación
    /// </summary>
    private void BorraDatos()
    {
        try
        {
            // The form is copied into the session object first, so the values the user edited
            // survive the round trip.
            SALA obj = (SALA)GetSessionObject("SALA");
            ActualizaObjDatos(obj);
            // An unsaved room has no code, so the user is warned and the delete action is hidden
            // instead of anything being removed.
            if (txtCodigo.Text == string.Empty)
            {
                this.MostrarAviso(rmGlobal("EliminarRegistroCreado"));
                ToolbarEdicion.Eliminar = false;
            }
            else
            {
                // Rooms with related records need an explicit browser confirmation, and the script
                // built here asks for it; rooms without relations are deleted at once.
                if (obj.ExisteRelaciones())
                {
                    System.Text.StringBuilder scriptMsg = new System.Text.StringBuilder();
                    scriptMsg.Append("\n<script language='javascript'>\n");
                    scriptMsg.Append("function setMensajeEliminar() {");
                    scriptMsg.Append("  if(confirm('" + Resource.ExistenRelacionesDeseaEliminarSala + "')){ EliminarRegistro();}else{return false;}");
                    scriptMsg.Append("}");
                    // The timeout delays the confirm dialog until the startup script block has
                    // finished running.
                    scriptMsg.Append("window.setTimeout('setMensajeEliminar()', 1);\n");
                    scriptMsg.Append("</script>\n");
                    // The key includes ClientID so the script is registered once per request; the
                    // last argument is false because the string already contains its script tags.
                    ScriptManager.RegisterStartupScript(Page, Page.GetType(), ClientID + "_setMensajeEliminar", scriptMsg.ToString(), false);
                }
                else
                {
                    obj.Borrar();
                    Response.Redirect("BuscarSala.aspx?existeFiltro=true",true);
                }
            }
        }
        catch (Ralsara.ExceptionManagement.BusinessException e)
        {
            // The business message is wrapped in UL markup before it is displayed.
            MostrarMensajeError("<UL>" + e.Message + "</UL>");
        }
    }

    /// <summary>
    /// Reached through ExecuteEvent once the user has accepted the relations warning. It deletes
    /// the session SALA without re-reading the form or checking relations again.
    /// </summary>
    private void EliminarRegistro()
    {
        try
        {
            SALA obj = (SALA)GetSessionObject("SALA");
            obj.Borrar();
            Response.Redirect("BuscarSala.aspx?existeFiltro=true", true);
        }
        catch (BusinessException e)
        {
            MostrarMensajeError("<UL>" + e.Message + "</UL>");
        }
    }
    #endregion AccionesUsuario

    #region "Tabla SALA_TIPO_RECURSO"

    /// <summary>
    /// Each data row gets its own resource-type dropdown built from the cached "TipoRecursos" list,
    /// with the "Seleccione" item at index 0. The row's stored type ID, read from its
    /// txtIdTipoRecurso control, is then selected if it is not empty.
    /// </summary>
    protected void grdRecursosSala_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            
            switch (e.Row.RowType)
            {
                case DataControlRowType.DataRow:
                    // Es una fila de datos y no la de paginación, cabecera o pie.
                    DropDownList cboRecurso = (DropDownList)e.Row.FindControl("cboTipoRecurso");
                    object recursos = GetSessionObject("TipoRecursos");
                    if (recursos != null)
                    {
                        cboRecurso.Items.Clear();
                        cboRecurso.DataSource = recursos;
                        cboRecurso.DataValueField = "Codigo";
                        cboRecurso.DataTextField = "Descripcion";
                        cboRecurso.DataBind();
                        cboRecurso.Items.Insert(0, new ListItem(Resource.Seleccione, ""));
                    }
                    else
                    {
                        cboRecurso.Items.Clear();
                        cboRecurso.Items.Insert(0, new ListItem(Resource.Seleccione, ""));
                    }
                    
                    string idTipoRecurso = ((Includes_Controles_RalsaraTexto)(e.Row.FindControl("txtIdTipoRecurso"))).Text;
                    if (idTipoRecurso != String.Empty)
                    {
                        cboRecurso.SelectedValue = idTipoRecurso;
                    }
                    break;
            }
        }
        catch (System.Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    protected void grdRecursosSala_RowDeleting(object sender, GridViewDeleteEventArgs e)
    {
        // Pending edits in the visible rows are saved first; otherwise rebinding after the removal
        // would throw them away.
        ActualizarRecursosSala();
        // Turns the row's position on the page into an index in the whole list, equal to
        // PageSize*PageIndex+RowIndex. For example, with PageSize 10, PageIndex 2 and RowIndex 3:
        // 10*3-10+3 = 23.
        int fila = grdRecursosSala.PageSize * (grdRecursosSala.PageIndex + 1) - grdRecursosSala.PageSize + e.RowIndex;
        SALA objSala = new SALA();
        if (GetSessionObject("SALA") != null)
        {
            objSala = (SALA)GetSessionObject("SALA");
        }
        objSala.SALA_TIPO_RECURSO.RemoveAt(fila);
        // Leaves edit mode, so no row is still being edited once the grid is rebound.
        grdRecursosSala.EditIndex = -1;
        SetSessionObject("SALA", objSala);
        grdRecursosSala.DataSource = objSala.SALA_TIPO_RECURSO;
        grdRecursosSala.DataBind();
    }

    /// <summary>
    /// Controla las operaciones de añadir un nuevo recurso destino
    /// </summary>
    protected void imgAdd_Click(object sender, ImageClickEventArgs e)
    {
        // Pending row edits are captured first, then a row with type 0 and an empty email is
        // appended and the grid is rebound from the list.
        try
        {
            ActualizarRecursosSala();
            if (GetSessionObject("SALA") != null)
            {
                SALA objSala = (SALA)GetSessionObject("SALA");
                SALA_TIPO_RECURSO objSalaTipoRecurso = new SALA_TIPO_RECURSO();
                objSalaTipoRecurso.ID_SALA = objSala.ID_SALA;
                objSalaTipoRecurso.ID_TIPO_RECURSO = 0;
                objSalaTipoRecurso.EMAIL_RESPONSABLE = String.Empty;
                objSala.SALA_TIPO_RECURSO.Add(objSalaTipoRecurso);
                grdRecursosSala.DataSource = objSala.SALA_TIPO_RECURSO;
                grdRecursosSala.DataBind();
            }
        }
        catch (System.Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }
    /// <summary>
    /// Actualiza los datos del recurso sala en memoria
    /// </summary>
    private void ActualizarRecursosSala()
    {
        try
        {
            if (GetSessionObject("SALA") != null)
            {
                SALA objSala = (SALA)GetSessionObject("SALA");
                int i;
                foreach (GridViewRow fila in grdRecursosSala.Rows)
                {
                    i = grdRecursosSala.PageSize * (grdRecursosSala.PageIndex + 1) - grdRecursosSala.PageSize + fila.RowIndex;
                    objSala.SALA_TIPO_RECURSO[i].ID_TIPO_RECURSO = i + 1;
                    objSala.SALA_TIPO_RECURSO[i].EMAIL_RESPONSABLE = ((Includes_Controles_RalsaraTexto)(fila.FindControl("txtEmailResponsable"))).Text;
                    string idTipoRecurso = ((DropDownList)(fila.FindControl("cboTipoRecurso"))).SelectedValue;
                    if (idTipoRecurso != String.Empty)
                    {
                        objSala.SALA_TIPO_RECURSO[i].ID_TIPO_RECURSO = int.Parse(idTipoRecurso);
                    }
                    else
                    {
                        // A row with no type selected gets Int32.MinValue rather than 0.
                        objSala.SALA_TIPO_RECURSO[i].ID_TIPO_RECURSO = Int32.MinValue;
                    }
                }
                SetSessionObject("SALA", objSala);
            }
        }
        catch (System.Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }
    #endregion "Tabla SALA_TIPO_RECURSO"

    /// <summary>
    /// When a building is chosen, its repetition settings fill the room's repetition fields if
    /// those are empty or 0. For example, if days is empty and the building has 7, the field
    /// becomes 7; a field already holding 3 keeps 3, and a building with null gives 0.
    /// </summary>
    protected void cboEdificio_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            string edificio = cboEdificio.SelectedValue;
            if (edificio != String.Empty)
            {
                EDIFICIO objEdificio = new EDIFICIO(int.Parse(edificio));
                int repeticionDiasEdificio = 0;
                if (objEdificio.REPETICION_DIAS != null)
                {
                    repeticionDiasEdificio = objEdificio.REPETICION_DIAS.Value;
                }
                int repeticionVecesEdificio = 0;
                if (objEdificio.REPETICION_VECES != null)
                {
                    repeticionVecesEdificio = objEdificio.REPETICION_VECES.Value;
                }
                if (txtRepeticionDias.Numero == null)
                {
                    txtRepeticionDias.Numero = repeticionDiasEdificio;
                }
                else
                {
                    if (txtRepeticionDias.Numero.Value == 0)
                    {
                        txtRepeticionDias.Numero = repeticionDiasEdificio;
                    }
                }
                if (txtRepeticionVeces.Numero == null)
                {
                    txtRepeticionVeces.Numero = repeticionVecesEdificio;
                }
                else
                {
                    if (txtRepeticionVeces.Numero.Value == 0)
                    {
                        txtRepeticionVeces.Numero = repeticionVecesEdificio;
                    }
                }
            }  
        }
        catch (System.Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }
    /// <summary>
    /// Shows the no-image picture and drops the session bytes. ActualizaObjDatos then sets IMAGEN
    /// to null on the session object; the removal only reaches storage when the room is saved.
    /// </summary>
    protected void imgBorrarFoto_Click(object sender, EventArgs e)
    {
        try
        {
            foto.ImageUrl = "~/App_Themes/img/UI/imagen_no_disponible.png";
            Session.Remove("FicheroSubido");
            //Actualiza los datos de la sala en memoria
            SALA objSala = (SALA)GetSessionObject("SALA");
            ActualizaObjDatos(objSala);
        }
        catch (System.Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }
    #endregion
}
