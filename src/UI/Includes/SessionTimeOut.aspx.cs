/*
 * Landing page for expired sessions, where the other pages redirect when Session.IsNewSession is
 * set; its button sends the user back to Default.aspx.
 */
namespace RALVAVEX_GRSalas.UI.Includes
{
    using System;
    using System.Configuration;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    public class SessionTimeOut : PageBase
    {
        protected Button btnConectar;

        #region Metodos y funciones de eventos de página
        protected void Page_PreInit(object sender, EventArgs e)
        {
            // ASP.NET accepts Page.Theme only up to PreInit.
            this.Theme = ConfigurationManager.AppSettings["theme"].ToString();
          
        }

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void btnConectar_Click(object sender, EventArgs e) 
        {
            Response.Redirect("Default.aspx");
        }


        #endregion
    }
}
