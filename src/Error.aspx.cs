/*
 * Shows the last unhandled exception to the user, emails a formatted report of it and writes it to
 * the operations log, then discards the stored copy. Page_Load looks for the exception first in
 * session state and then in application state keyed by the user's identity name, so it can still
 * be found after the session has been lost. EnvioCorreo builds the mail body through
 * CreaStringException, which reads the current request and the session user. Both storage slots
 * are cleared at the end of the first load, so a refresh finds nothing and shows no error text.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Data.SqlTypes;

public partial class Error : PageBase
{
    #region Declaraciones
    #endregion

    #region Eventos
    /// <summary>
    /// The theme has to be assigned in PreInit, because ASP.NET rejects a theme change once this
    /// stage has passed.
    /// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
        // Para el estilo CSS
        Page.Theme = ConfigurationManager.AppSettings["theme"].ToString();
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        string sError = string.Empty;
        Exception lastError = null;
        
        // All the work happens on the first request only; postbacks of this page leave the label,
        // the mail and the log untouched.
        if (!Page.IsPostBack)
        {
            // Primero intento recoger el error de la variable de Session, que si he llegado hasta 
            // aqui de forma normal (sin que se acabara la sesion) sera el que se haya producido.
            // Despues miro el error que se ha guardado en la Application, en caso de que la variable
            // de Session se haya borrado.

            if (Session["__LAST_ERROR__"] != null)
                    lastError = (Exception)Session["__LAST_ERROR__"];
            else if (Application[Context.User.Identity.Name + "__LAST_ERROR__"] != null)
                    lastError =(Exception)Application[Context.User.Identity.Name + "__LAST_ERROR__"];

            // When neither slot holds an exception, nothing is shown, mailed or logged, but both
            // slots are still cleared below.
            if (lastError != null)
            {
                    sError = lastError.ToString();
         
                    // Only the exact lowercase string "true" shows the full ToString text (type,
                    // message, stack trace and inner exceptions); any other value, "True"
                    // included, shows the short label instead.
                    if (ConfigurationManager.AppSettings["MostrarDetalleError"].ToString() == "true")
                    {
                        lblDescError.Text = sError;
                    }
                    else
                    {
                        lblDescError.Text = "ERROR ";

                    }             
                    // The mail goes out before the log entry is written; EnvioCorreo catches its
                    // own failures, so a mail problem does not stop the logging below.
                    EnvioCorreo(lastError);
            }
                      
            //almacena el error en el log de operaciones
            if (lastError != null)
            {
                string UsuarioQuePideLog = string.Empty;

                // The log records the session user's email, or "Desconocido" when the session
                // holds no user.
                if (System.Web.HttpContext.Current.Session["USUARIO_SESION"] != null)
                    UsuarioQuePideLog = ((RALVAVEX.GRSalas.BC.USUARIO)System.Web.HttpContext.Current.Session["USUARIO_SESION"]).EMAIL;
                else
                    UsuarioQuePideLog = "Desconocido";

                string Source = "";
                string MethodName = "";

                // Source and method are taken only from the inner exception; an exception without
                // one is logged with the "Desconocido" and "Desconocida" placeholders, while
                // sError still carries the full text.
                if (lastError.InnerException != null)
                {
                    Source = Convert.ToString(lastError.InnerException.Source);
                    MethodName = Convert.ToString(lastError.InnerException.TargetSite);
                }
                else
                {
                    Source = "Desconocido";
                    MethodName = "Desconocida";

                }

                // The new entry is not kept in a variable; the complete exception text is passed
                // in as the message.
                new Ralsara.LOG.LogEntry(Ralsara.LOG.LogType.Exception,
                    System.Configuration.ConfigurationManager.AppSettings["AplicacionNombre"].ToString(), Source, MethodName, UsuarioQuePideLog, sError);
            }          
            // Limpiar variables historicas
            Session.Remove("__LAST_ERROR__");
            // With both copies removed, a later visit to this page shows nothing until a new
            // exception is stored.
            Application.Remove(Context.User.Identity.Name + "__LAST_ERROR__");
        }
    }

    /// <summary>
    /// Sends the exception report by SMTP when "EnviaErrorMail" is true. Any exception raised
    /// inside the try, whether from reading settings, building addresses or sending, is caught and
    /// ignored, so the error page is not replaced by a second error.
    /// </summary>
    private void EnvioCorreo(Exception ex)
    {
        try
        {
            //Activando o no la depuracion
            string strDmaling = "";

            // A missing "EnviaErrorMail" key converts to false and no mail is sent; a value other
            // than true/false throws and ends up in the empty catch.
            if (Convert.ToBoolean(ConfigurationManager.AppSettings["EnviaErrorMail"]))
            {
                if (ex != null)
                {
                    int timeout;
                    timeout = Convert.ToInt32(ConfigurationManager.AppSettings["timeout"].ToString());
                    bool enablessl;
                    enablessl = Convert.ToBoolean(ConfigurationManager.AppSettings["enablessl"].ToString());
                    string password;
                    password = ConfigurationManager.AppSettings["password"].ToString();
                    bool useCredentials;
                    useCredentials = Convert.ToBoolean(ConfigurationManager.AppSettings["usedefaultcredentials"].ToString());
                    string strMailfrom;
                    strMailfrom = ConfigurationManager.AppSettings["mailFrom"].ToString();
                    string strSmptserver;
                    strSmptserver = ConfigurationManager.AppSettings["smtpServer"].ToString();
                    int iTimeOut;
                    iTimeOut = Convert.ToInt32(ConfigurationManager.AppSettings["timeout"].ToString());
                    

                    Ralsara.Email.smtpMail Mail = new Ralsara.Email.smtpMail(strMailfrom, password, strSmptserver, timeout, enablessl, useCredentials, iTimeOut);
                    // The recipient and the sender address come from separate settings; a
                    // malformed address throws FormatException, and no mail is sent.
                    System.Net.Mail.MailAddress para = new System.Net.Mail.MailAddress(ConfigurationManager.AppSettings["ErrorMailReceptor"].ToString());
                    Mail.To.Add(para);
                    Mail.From = new System.Net.Mail.MailAddress(ConfigurationManager.AppSettings["ErrorMailEmisor"].ToString());

                    // The body is HTML-tagged text; it is empty whenever CreaStringException
                    // failed.
                    Mail.Body = CreaStringException(ex);
                    Mail.Subject = strDmaling + "Excepcion Lanzada en " + ConfigurationManager.AppSettings["ErrorMailApliacion"];
                    Mail.SendMail();
                }
            }
        }
        catch
        {
            //no funciones
        }
    }

    /// <summary>
    /// Builds an HTML report with the time, the request details, the session user and the
    /// exception's parts. It reads HttpContext.Current, so it only works during a live request with
    /// session state; any failure while building returns an empty string instead.
    /// </summary>
    public static string CreaStringException(Exception ex)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder("");
        string sBody = "";
        string sUsuario = "";
        string sIdUsuario = "";
        RALVAVEX.GRSalas.BC.USUARIO itmUsuario;

        try
        {
            // Without a session user the ID and name stay empty, so the identification line shows
            // only " - ".
            itmUsuario = (RALVAVEX.GRSalas.BC.USUARIO)System.Web.HttpContext.Current.Session["USUARIO_SESION"];
            if (itmUsuario != null)
            {
                 sUsuario = itmUsuario.NOMBRE + " " + itmUsuario.APELLIDO1 + " " + itmUsuario.APELLIDO2;
                sIdUsuario = itmUsuario.ID_USUARIO.ToString();                
            }

            //para mostrar el información del error
            sb.AppendFormat("<b>FECHA / HORA --> </b> {0}{1}{1} ", DateTime.Now, Environment.NewLine);
            // Each entry is a bold label, its value and two newlines, and the entry begins with
            // two <br /> tags, so it stays separated both as HTML and as plain text. A null value,
            // such as a request with no referrer, is formatted as empty.
            sb.AppendFormat("<br /><br /><b>URL --> </b> {0}{1}{1} ", HttpContext.Current.Request.Url, Environment.NewLine);
            sb.AppendFormat("<br /><br /><b>URL ORIGEN --> </b> {0}{1}{1} ", HttpContext.Current.Request.UrlReferrer, Environment.NewLine);
            sb.AppendFormat("<br /><br /><b>DIRECCION HOST ORIGEN --> </b> {0}{1}{1} ", HttpContext.Current.Request.UserHostAddress, Environment.NewLine);
            sb.AppendFormat("<br /><br /><b>NOMBRE HOST ORIGEN --> </b> {0}{1}{1} ", HttpContext.Current.Request.UserHostName, Environment.NewLine);
            sb.AppendFormat("<br /><br /><b>Identificador y Usuario --> </b> {0} - {1}{2}{2} ", sIdUsuario, sUsuario, Environment.NewLine);
            sb.AppendFormat("<br /><br /><b>EXCEPCION --> </b> {0}{1}{1} ", ex.ToString(), Environment.NewLine);
            sb.AppendFormat("<br /><br /><b>SOURCE --> </b> {0}{1}{1} ", ex.Source, Environment.NewLine);
            sb.AppendFormat("<br /><br /><b>STRACKTRACE --> </b> {0}{1}{1} ", ex.StackTrace, Environment.NewLine);
            sb.AppendFormat("<br /><br /><b>TARGETSITE --> </b> {0}{1}{1} ", ex.TargetSite, Environment.NewLine);
            sb.AppendFormat("<br /><br /><b>HELPLINK --> </b> {0}{1}{1} ", ex.HelpLink, Environment.NewLine);
            sb.AppendFormat("<br /><br /><b>INNEREXCEPTION --> </b> {0}{1}{1} ", ex.InnerException, Environment.NewLine);

            sBody = sb.ToString();
        }
        catch
        {
            sBody = "";
        }        
        return sBody;
    }
    #endregion
}
