/*
 * Lets the signed-in user view, save and delete their stored preferences: a default country,
 * building and room, plus a time zone and a language. On first load, Page_Load reads any stored
 * PREFERENCIAS by the user's email and keeps it in session under "PREFERENCIAS"; if none is
 * stored, a new one is kept instead. InicializarCampos then fills the lists and BuscaDatos selects
 * the stored values. The country, building and room lists cascade, so each is refilled from the
 * selected value of the list above it. Save and delete copy the lists into the session object
 * through ActualizaObjDatos, call the business object, and redirect to Default.aspx on success.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Ralsara.ExceptionManagement;
using RALVAVEX.GRSalas.BC;

public class Preferencia : PageBase, IRequiresSessionState
{
    protected Includes_Toolbar ToolbarEdicion;
    protected Includes_Controles_RalsaraTexto txtUsuario;
    /// <summary>
    /// Every list starts with a placeholder item whose value is empty, and the code throughout
    /// treats an empty SelectedValue as nothing chosen.
    /// </summary>
    protected DropDownList cboPais;
    protected DropDownList cboEdificio;
    protected DropDownList cboSala;
    protected DropDownList cboZonaHoraria;
    protected DropDownList cboIdioma;

    /// <summary>
    /// Typed access to the request's profile and application object, hiding the base members of the
    /// same names.
    /// </summary>
    protected new System.Web.Profile.DefaultProfile Profile
    {
        get { return ((System.Web.Profile.DefaultProfile)(this.Context.Profile)); }
    }

    protected new Global ApplicationInstance
    {
        get { return ((Global)(this.Context.ApplicationInstance)); }
    }

    protected void Page_PreInit(object sender, EventArgs e)
    {
        //si nuestro browser y resolucion estan bien alineados ponemos como tabla CSSFriendly
        Page.Theme = ConfigurationManager.AppSettings["theme"].ToString();
        // IndexOf > 0 means a marker at the very start of the user-agent string is not counted.
        // For matching browsers, clearing the adapters makes controls render their default markup
        // instead of adapted markup.
        if (Request.UserAgent != null && (Request.UserAgent.IndexOf("AppleWebKit") > 0 || Request.UserAgent.IndexOf("Unknown") > 0 || Request.UserAgent.IndexOf("Chrome") > 0))
        {
            Request.Browser.Adapters.Clear();
        }
    }

#region " Metodos privados "
	
	private void InicializarCampos()
	{
		try
		{
			// Only countries that have rooms are offered, filtered from the country array kept in
			// session under "PAISES_SESION".
			List<RALVAVEX.GRSalas.BC.WSRalvavexBuscador.WsPais> lstPaisesConSalas = SALA.ListarPaisesConSalas((RALVAVEX.GRSalas.BC.WSRalvavexBuscador.WsPais[])GetSessionObject("PAISES_SESION"));

			if (lstPaisesConSalas != null)
			{
				this.cboPais.Items.Clear();
				this.cboPais.DataSource = lstPaisesConSalas;
				this.cboPais.DataValueField = "ID_PAIS";
				this.cboPais.DataTextField = "DESC_PAIS";
				this.cboPais.DataBind();
				this.cboPais.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
			}
			else
			{
				this.cboPais.Items.Clear();
				this.cboPais.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
			}			

			// The country list was just cleared and rebound, so its placeholder is selected and
			// SelectedValue is empty here. The building and room lists therefore get only their
			// placeholders until BuscaDatos or a user choice fills them.
			this.RellenaEdificios(cboPais.SelectedValue);
			this.RellenaSalas(this.cboEdificio.SelectedValue);

			this.cboZonaHoraria.Items.Clear();
			
			this.cboZonaHoraria.DataSource = TIME_ZONE.Lista();
			this.cboZonaHoraria.DataValueField = "ID_TIME_ZONE";
			this.cboZonaHoraria.DataTextField = "DESC_TIME_ZONE";
			this.cboZonaHoraria.DataBind();
			this.cboZonaHoraria.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
			
			this.cboIdioma.Items.Clear();
			
			this.cboIdioma.DataSource = IDIOMA.Lista();
			this.cboIdioma.DataValueField = "ID_IDIOMA";
			this.cboIdioma.DataTextField = "DESC_IDIOMA";
			this.cboIdioma.DataBind();
			this.cboIdioma.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
		}
		catch(Exception ex)
		{
			// Rethrows as a plain Exception carrying only the message, so callers cannot catch by
			// the original type and the original stack trace is not carried along.
			throw new Exception(ex.Message);
		}
	}

	private void RellenaEdificios(string idPais)
	{
		try
		{
			if (idPais != String.Empty)
			{
				this.cboEdificio.Items.Clear();

				this.cboEdificio.DataSource = EDIFICIO.ListarEdificios("", false, int.Parse(idPais), null);
				this.cboEdificio.DataValueField = "ID_EDIFICIO";
				this.cboEdificio.DataTextField = "DESC_EDIFICIO";
				this.cboEdificio.DataBind();
				this.cboEdificio.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
			}
			else
			{
				this.cboEdificio.Items.Clear();
				this.cboEdificio.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
			}
		}
		catch(Exception ex)
		{
			throw new Exception(ex.Message);
		}
	}

	private void RellenaSalas(string idEdificio)
	{
		try
		{
			if (idEdificio != String.Empty)
            {
                this.cboSala.Items.Clear();

	            this.cboSala.DataSource = SALA.ListarSalasEdificio(int.Parse(idEdificio), null, null);
	            this.cboSala.DataValueField = "ID_SALA";
	            this.cboSala.DataTextField = "DESC_SALA";
	            this.cboSala.DataBind();
	            this.cboSala.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
	        }
	        else
	        {
		        this.cboSala.Items.Clear();
                this.cboSala.Items.Insert(0, new ListItem(Resources.Resource.Seleccione, ""));
	        }
		}
		catch(Exception ex)
		{
			throw new Exception(ex.Message);
		}
	}

	private void EstablecerApariencia()
	{
		this.Page.Title = rmGlobal("PreferenciaUsuario");
		this.ToolbarEdicion.Titulo = this.rmGlobal("PreferenciaUsuario");

		// Expects the user object in session under "USUARIO_SESION"; the text shown is name, first
		// surname and the email in parentheses.
		USUARIO objUsuario = (USUARIO)GetSessionObject("USUARIO_SESION");
        this.txtUsuario.Text = objUsuario.NOMBRE + " " + objUsuario.APELLIDO1 + " (" + objUsuario.EMAIL + ")";
    }

	public void ExecuteEvent(string eventTarget,string eventArg)
    {
    }

#endregion

#region " Manejadores de eventos "

    protected void cboPais_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Changing country rebuilds the building list with its placeholder selected, so the room
        // list that follows is reset to its placeholder too.
        RellenaEdificios(this.cboPais.SelectedValue);
		RellenaSalas(this.cboEdificio.SelectedValue);
    }

	protected void cboEdificio_SelectedIndexChanged(object sender, EventArgs e)
	{
		RellenaSalas(this.cboEdificio.SelectedValue);
	}

#endregion

#region " Metodos de PageBase "

    protected void Page_Load(object sender, EventArgs e)
    {			
			// A fresh session holds no user or preference objects, so the user is sent to the
			// timeout page before anything reads them.
			if (Session.IsNewSession)
			{
				Response.Redirect("SessionTimeOut.aspx");
			}

			CompruebaPermisos(Page.Request.RawUrl.ToString());

			this.ExecuteEvent(Request["__EVENTTARGET_FNC"],Request["__EVENTARGUMENT_FNC"]);

            if (!Page.IsPostBack)
            {
				USUARIO objUsuario = (USUARIO)GetSessionObject("USUARIO_SESION");
				PREFERENCIAS objPrefs = new PREFERENCIAS(objUsuario.EMAIL);
				// A null email on the loaded object means nothing is stored for this user. The
				// Delete button is then hidden, and a new object carrying only the email is kept
				// in session so a later save has an object to fill.
				if(objPrefs.EMAIL_USUARIO == null)
				{
					this.ToolbarEdicion.Eliminar = false;
					PREFERENCIAS newPref = new PREFERENCIAS();
					newPref.EMAIL_USUARIO = objUsuario.EMAIL;
					SetSessionObject("PREFERENCIAS",newPref);
				}
				else
				{
					this.ToolbarEdicion.Eliminar = true;
					SetSessionObject("PREFERENCIAS",objPrefs);
				}
                //inicializamos los campos
                InicializarCampos();

				// Must follow InicializarCampos, because it selects stored values in lists that
				// have to be filled already.
				BuscaDatos();
            }

            // Runs on every request, postbacks included, so the title and user text are set each
            // time.
            this.EstablecerApariencia();
    }

#endregion

#region "Métodos de ToolBar"

	//Métodos de eventos Toolbar
	protected void Salir_Click(object sender,EventArgs e)
	{
       	Response.Redirect("Default.aspx");
	}

	protected void Guardar_Click(object sender,EventArgs e)
	{
           GrabaDatos();
	}

	protected void Eliminar_Click(object sender,EventArgs e)
	{
		BorraDatos();
	}

	//Métodos de acceso a datos
	private void GrabaDatos()
	{
		PREFERENCIAS objDatos = (PREFERENCIAS)GetSessionObject("PREFERENCIAS");

		//Actualizamos objeto con cambios en la pantalla
		ActualizaObjDatos(objDatos);

		try
		{
			// Redirect with endResponse true stops the page by throwing ThreadAbortException,
			// which the BusinessException handler does not catch. Only business errors are shown
			// on the page; any other exception propagates.
			objDatos.Guardar();

			// Redirigimos a la página principal
            Response.Redirect("Default.aspx", true);
		}
		catch (BusinessException bex)
		{
			base.MostrarMensajeError(bex.Message);
		}
	}

    private void BuscaDatos()
    {
		PREFERENCIAS objDatos = (PREFERENCIAS)GetSessionObject("PREFERENCIAS");

		if (objDatos != null)
		{
			// Stored values are applied only when the object has an email and a building, so a
			// new, unsaved object leaves every list on its placeholder.
			if (objDatos.EMAIL_USUARIO != null && objDatos.EMAIL_USUARIO != string.Empty && objDatos.EDIFICIO != null)
			{
				// País
				if (cboPais.Items.Count > 0)
				{
					cboPais.SelectedValue = objDatos.EDIFICIO.ID_PAIS.ToString();
				}

				// Edificio
				RellenaEdificios(objDatos.EDIFICIO.ID_PAIS.ToString());

				// The building list was refilled for the stored building's country before this
				// selection. The room list is likewise refilled for the selected building before
				// its value is set, keeping the cascade consistent.
				if (cboEdificio.Items.Count > 0)
				{
					cboEdificio.SelectedValue = objDatos.ID_EDIFICIO.ToString();
				}

				// Salas
				RellenaSalas(this.cboEdificio.SelectedValue);

				if (cboSala.Items.Count > 0)
				{
					cboSala.SelectedValue = objDatos.ID_SALA.ToString();
				}
				
				// Zona horaria
				if (cboZonaHoraria.Items.Count > 0)
				{
					cboZonaHoraria.SelectedValue = objDatos.ID_TIME_ZONE.ToString();
				}

				// Idioma
				if (cboIdioma.Items.Count > 0)
				{
					cboIdioma.SelectedValue = objDatos.ID_IDIOMA.ToString();
				}
			}
		}
		else
		{
			// Redireccionamos a la Main Page
			Response.Redirect("Default.aspx");
		}
    }

	/// <summary>
	/// Each list maps to a reference object holding only its id, or to null when the placeholder is
	/// selected. For example, room value "12" gives a SALA with ID_SALA 12. Values must parse as
	/// int. The email is taken again from the session user, and the object is stored back in
	/// session.
	/// </summary>
	private void ActualizaObjDatos(PREFERENCIAS obj)
	{
		// Edificio
		if (this.cboEdificio.SelectedValue != string.Empty)
		{
			EDIFICIO objEdificio = new EDIFICIO();
			objEdificio.ID_EDIFICIO = int.Parse(this.cboEdificio.SelectedValue);
			obj.EDIFICIO = objEdificio;
		}
		else
		{
			obj.EDIFICIO = null;
		}

		// Sala
		if (this.cboSala.SelectedValue != string.Empty)
		{
			SALA objSala = new SALA();
			objSala.ID_SALA = int.Parse(this.cboSala.SelectedValue);
			obj.SALA = objSala;
		}
		else
		{
			obj.SALA = null;
		}
		
		// Zona horaria
		if (this.cboZonaHoraria.SelectedValue != string.Empty)
		{
			TIME_ZONE objZonaHoraria = new TIME_ZONE();
			objZonaHoraria.ID_TIME_ZONE = int.Parse(this.cboZonaHoraria.SelectedValue);
			obj.TIME_ZONE = objZonaHoraria;
		}
		else
		{
			obj.TIME_ZONE = null;
		}

		// Idioma
		if (this.cboIdioma.SelectedValue != string.Empty)
		{
			IDIOMA objIdioma = new IDIOMA();
			objIdioma.ID_IDIOMA = int.Parse(this.cboIdioma.SelectedValue);
			obj.IDIOMA = objIdioma;
		}
		else
		{
			obj.IDIOMA = null;
		}		

		// Email de usuario (no se deberia poder editar. De todas formas ya lo ha seleccionado previamente)
		USUARIO objUsuario = (USUARIO)GetSessionObject("USUARIO_SESION");
		obj.EMAIL_USUARIO = objUsuario.EMAIL;
		
		// Actualizamos el objeto en sesión
		SetSessionObject("PREFERENCIAS", obj);
	}

	/// <summary>
	/// Borra el registro seleccionado
	/// </summary>
	private void BorraDatos()
	{
		try
		{
			PREFERENCIAS objDatos =(PREFERENCIAS)GetSessionObject("PREFERENCIAS");

			//Actualizamos objeto con cambios en la pantalla
			ActualizaObjDatos(objDatos);
			
			// Screen values are copied in before deleting, as in GrabaDatos. A business error
			// message is shown wrapped in a UL tag.
			objDatos.Borrar();

			// Redirigimos a la página principal
            Response.Redirect("Default.aspx", true);
		}
		catch (BusinessException bex)
		{
			base.MostrarMensajeError("<UL>" + bex.Message + "</UL>");
		}
	}
#endregion
}
