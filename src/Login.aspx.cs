using System;
using System.Configuration;
using System.Web.UI.WebControls;
using RALVAVEX.GRSalas.BC;
using RALVAVEX.GRSalas.BC.WSRalvavexBuscador;

/// <summary>
/// Entrada al sitio: sustituye al inicio de sesión de Windows de la intranet. El usuario indica el correo de un USUARIO activo
/// y se rellenan las variables de sesión que leen las páginas.
/// </summary>
public class Login : PageBase
{
    #region Declaraciones
    protected TextBox txtEmail;
    protected Label lblMensaje;
    #endregion

    #region Eventos
    protected void Page_PreInit(object sender, EventArgs e)
    {
        this.Theme = ConfigurationManager.AppSettings["theme"].ToString();
    }

    protected void btnEntrar_Click(object sender, EventArgs e)
    {
        USUARIO usuario = USUARIO.ObtenerActivoPorEmail(txtEmail.Text);
        if (usuario == null)
        {
            lblMensaje.Text = Resources.Resource.UsuarioNoValido;
            return;
        }

        ServiceRalvavexMasterBD ws = new ServiceRalvavexMasterBD();
        string token = ws.Token_Obtener(usuario.EMAIL);

        SetSessionObject("USUARIO_SESION", usuario);
        SetSessionObject("ID_TOKEN_SESION", token);
        SetSessionObject("PAISES_SESION", ws.Pais_Lista(token));
        SetSessionObject("IDIOMA", ConfigurationManager.AppSettings["IdiomaPorDefecto"]);

        Response.Redirect("Default.aspx");
    }
    #endregion
}
