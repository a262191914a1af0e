using System;
using System.Security.Principal;
using System.Web;

/// <summary>
/// Aplicación GRSalas (Global.asax).
/// </summary>
public class Global : HttpApplication
{
    #region Eventos de la aplicación
    /// <summary>
    /// Sustituye al inicio de sesión de Windows de la intranet: la identidad de la petición es el correo del usuario conectado.
    /// </summary>
    protected void Application_PostAcquireRequestState(object sender, EventArgs e)
    {
        string nombre = string.Empty;
        if (Context.Session != null && Context.Session["USUARIO_SESION"] != null)
            nombre = ((RALVAVEX.GRSalas.BC.USUARIO)Context.Session["USUARIO_SESION"]).EMAIL;
        Context.User = new GenericPrincipal(new GenericIdentity(nombre), new string[0]);
    }

    /// <summary>
    /// Deja el último error donde lo lee Error.aspx (la sesión y, por si esta se pierde, la aplicación); customErrors lleva allí.
    /// </summary>
    protected void Application_Error(object sender, EventArgs e)
    {
        Exception ultimoError = Server.GetLastError();
        if (ultimoError == null || ultimoError is HttpException && ((HttpException)ultimoError).GetHttpCode() == 404)
            return;

        string nombre = Context.User != null ? Context.User.Identity.Name : string.Empty;
        Application[nombre + "__LAST_ERROR__"] = ultimoError;
        if (Context.Session != null)
            Context.Session["__LAST_ERROR__"] = ultimoError;
    }
    #endregion
}
