using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using RALVAVEX.GRSalas.BC;

public partial class Usuario : PageBase
{
    #region variables protegidas

    protected Includes_Toolbar ToolbarEdicion;
    protected Includes_Controles_RalsaraTexto txtCodigo;
    protected System.Web.UI.WebControls.CheckBox chkActivo;
    protected Includes_Controles_RalsaraTexto txtNombre;
    protected Includes_Controles_RalsaraTexto txtApellido1;
    protected Includes_Controles_RalsaraTexto txtApellido2;
    protected Includes_Controles_RalsaraTexto txtEmail;
    protected Includes_Controles_RalsaraTexto txtObservaciones;
    #endregion

 

    #region implementación de metodos

    protected void Page_PreInit(Object sender, EventArgs e)
    {
        this.Theme = ConfigurationManager.AppSettings["theme"].ToString();
        //Change Browser so it behaves like IE6
        if (Request.UserAgent != null && (Request.UserAgent.IndexOf("AppleWebKit") > 0
            || Request.UserAgent.IndexOf("Unknown") > 0
            || Request.UserAgent.IndexOf("Chrome") > 0))
        {
            Request.Browser.Adapters.Clear();
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Redirect ends the request, so nothing below runs for a new session.
        if (Session.IsNewSession)
        {
            Response.Redirect("SessionTimeOut.aspx");
        }


        // Permissions are checked on every request, postbacks included, before any data is loaded.
        CompruebaPermisos(Page.Request.RawUrl.ToString());
        if (!Page.IsPostBack)
        {
            txtNombre.Focus();
            // The ID arrives through session and is removed at once, so a later visit without a
            // new ID starts a new user. Absent or 0 means a new user.
            int Id = GetSessionObject("ID") == null ? 0 : Convert.ToInt32(GetSessionObject("ID"));
            Session.Remove("ID");
            if (Id == 0)
            {
                ToolbarEdicion.Eliminar = false;
                USUARIO objNew = new USUARIO();
                // New users start active.
                objNew.ACTIVO = true;
                // The edited object is kept in session across postbacks. GrabaDatos and BorraDatos
                // read it back from there.
                SetSessionObject("USUARIO", objNew);
            }
            else
            {
                ToolbarEdicion.Eliminar = true;
                USUARIO obj = new USUARIO(Id);
                SetSessionObject("USUARIO", obj);
            }
            BuscaDatos();
        }
        EstablecerApariencia();
    }

    #endregion

    #region métodos privados

    /// <summary>
    /// Define los cnotroles para las aparicencia de la página
    /// </summary>
    private void EstablecerApariencia()
    {
        Page.Title = rmGlobal("GestionUsuarios");
        ToolbarEdicion.Titulo = rmGlobal("GestionUsuarios");
        txtCodigo.Enabled = false;
    }

    /// <summary>
    /// Se buscan los datos en la BD y se asignan a los controles correspondientes
    /// </summary>
    private void BuscaDatos()
    {
        USUARIO obj =(USUARIO) GetSessionObject("USUARIO");
        if (obj != null)
        {
            // A new user only clears the code box. The other controls keep their values.
            if (obj.ID_USUARIO == 0) { txtCodigo.Text = ""; return; }
            txtCodigo.Text = obj.ID_USUARIO.ToString();
            txtNombre.Text = obj.NOMBRE;
            txtApellido1.Text = obj.APELLIDO1;
            txtApellido2.Text = obj.APELLIDO2;
            txtEmail.Text =obj.EMAIL;
            chkActivo.Checked  = obj.ACTIVO;
            txtObservaciones.Text = obj.OBSERVACIONES;
        }
        else
        {
            // Without an object in session there is nothing to edit, so the user goes back to the
            // search.
            Response.Redirect("BuscarUsuario.aspx?existeFiltro=true");
        }
    }


    /// <summary>
    /// Se han de actualizar las propiedades del objeto con los valores introducidos por el usuario.
    /// </summary>
    private void ActualizaObjDatos(USUARIO obj)
    {
        // txtCodigo is disabled, so its text is whatever BuscaDatos put there. Empty means a new
        // user, saved with ID 0.
        if (txtCodigo.Text == "") { obj.ID_USUARIO = 0; } else { obj.ID_USUARIO = Convert.ToInt32(txtCodigo.Text); }
        
        obj.NOMBRE=txtNombre.Text;
        obj.APELLIDO1=txtApellido1.Text;
        obj.APELLIDO2=txtApellido2.Text;
        obj.EMAIL=txtEmail.Text;
        obj.ACTIVO=chkActivo.Checked;
        // Observations are cut to 500 characters; for example, a 620-character text keeps its
        // first 500.
        if (txtObservaciones.Text.Length > 500)
        {
            obj.OBSERVACIONES = txtObservaciones.Text.Substring(0, 500);
        }
        else
        {
            obj.OBSERVACIONES = txtObservaciones.Text;
        }

        SetSessionObject("USUARIO", obj);

    }

    #endregion

    #region eventos
    /// <summary>
    /// Abandonar la página
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Salir_Click(object sender, EventArgs e)
    {
        Response.Redirect("BuscarUsuario.aspx?existeFiltro=true");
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
    #endregion

    #region métodos privados


    /// <summary>
    /// Se graban las modificaciones
    /// </summary>
    private void GrabaDatos()
    {
        USUARIO obj = (USUARIO)GetSessionObject("USUARIO");
        ActualizaObjDatos(obj);
        try
        {
            obj.Guardar();
            // Redirect with true ends the response with ThreadAbortException, which the
            // BusinessException catch does not intercept.
            Response.Redirect("BuscarUsuario.aspx?existeFiltro=true", true);
        }
        //Si ha habido algun error en las validaciones
        catch (Ralsara.ExceptionManagement.BusinessException ex)
        {
            // Only business validation errors are shown on the page. Any other exception
            // propagates.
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
            USUARIO obj = (USUARIO)GetSessionObject("USUARIO");
            // The form values are copied into the session object before deciding whether to
            // delete.
            ActualizaObjDatos(obj);
            // An empty code means the record was never saved. The user is warned and the delete
            // button is hidden instead of deleting.
            if (txtCodigo.Text == string.Empty)
            {
                MostrarAviso(rmGlobal("EliminarRegistroCreado"));
                ToolbarEdicion.Eliminar = false;
            }
            else
            {
                obj.Borrar();
                Response.Redirect("BuscarUsuario.aspx?existeFiltro=true", true);

            }
        }
        //Si ha habido algun error en las validaciones
        catch (Ralsara.ExceptionManagement.BusinessException ex)
        {
            // The message is wrapped in a UL element for display.
            MostrarMensajeError("<UL>" + ex.Message + "</UL>");
        }
    }
    #endregion

}
