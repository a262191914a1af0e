using System;
using System.Configuration;
using System.Web;
using System.Web.UI;

/// <summary>
/// Página base de GRSalas: acceso a la sesión, textos de los recursos, mensajes al usuario y comprobación del usuario conectado.
/// </summary>
public class PageBase : Page
{
    #region Declaraciones
    /// <summary>
    /// Formato de fecha corta de la cultura de la página (lo fijan las páginas que lo usan).
    /// </summary>
    protected string formatoFecha = string.Empty;
    #endregion

    #region Sesión
    public object GetSessionObject(string clave)
    {
        return Session[clave];
    }

    public void SetSessionObject(string clave, object valor)
    {
        Session[clave] = valor;
    }

    /// <summary>
    /// Recupera de la cookie del sitio el idioma del usuario cuando la sesión no lo tiene; con guardar, deja en la cookie el de la sesión.
    /// </summary>
    public void GetCookies(bool guardar)
    {
        HttpCookie cookie = Request.Cookies["GRSalas"];
        if (cookie != null && !string.IsNullOrEmpty(cookie["IDIOMA"]) && Session["IDIOMA"] == null)
            Session["IDIOMA"] = cookie["IDIOMA"];

        if (guardar && Session["IDIOMA"] != null)
        {
            HttpCookie nueva = new HttpCookie("GRSalas");
            nueva["IDIOMA"] = Session["IDIOMA"].ToString();
            nueva.Expires = DateTime.Now.AddYears(1);
            Response.Cookies.Set(nueva);
        }
    }
    #endregion

    #region Recursos
    /// <summary>
    /// Texto del recurso global indicado en el idioma de la página; la propia clave si no existe.
    /// </summary>
    public string rmGlobal(string clave)
    {
        string texto = Resources.Resource.ResourceManager.GetString(clave, Resources.Resource.Culture);
        return texto ?? clave;
    }
    #endregion

    #region Mensajes
    public void MostrarMensajeError(string mensaje)
    {
        MostrarMensajeError(mensaje, string.Empty, string.Empty);
    }

    /// <summary>
    /// Muestra un mensaje de error (html) en una ventana emergente del ancho y alto indicados (en píxeles; vacío, el de defecto).
    /// </summary>
    public void MostrarMensajeError(string mensaje, string ancho, string alto)
    {
        RegistrarMensaje("error", mensaje, ancho, alto);
    }

    public void MostrarAviso(string mensaje)
    {
        RegistrarMensaje("aviso", mensaje, string.Empty, string.Empty);
    }

    private void RegistrarMensaje(string tipo, string mensaje, string ancho, string alto)
    {
        string script = string.Format("MostrarMensaje('{0}', '{1}', '{2}', '{3}');", tipo,
            HttpUtility.JavaScriptStringEncode(mensaje), HttpUtility.JavaScriptStringEncode(ancho), HttpUtility.JavaScriptStringEncode(alto));
        ScriptManager.RegisterStartupScript(this, typeof(PageBase), "Mensaje" + tipo + Guid.NewGuid().ToString("N"), script, true);
    }
    #endregion

    #region Usuario
    /// <summary>
    /// Envía a Login.aspx la petición que no tiene usuario conectado.
    /// </summary>
    public void CompruebaUsuario()
    {
        if (Session["USUARIO_SESION"] == null)
            Response.Redirect("Login.aspx");
    }

    /// <summary>
    /// Comprueba el acceso a la página indicada: necesita un usuario conectado, y queda en el log.
    /// </summary>
    public void CompruebaPermisos(string url)
    {
        CompruebaUsuario();
        new Ralsara.LOG.LogEntry(Ralsara.LOG.LogType.Information, ConfigurationManager.AppSettings["AplicacionNombre"], GetType().FullName,
            "CompruebaPermisos", ((RALVAVEX.GRSalas.BC.USUARIO)Session["USUARIO_SESION"]).EMAIL, url);
    }
    #endregion
}
