using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;

/// <summary>
/// Subida de un fichero (la foto de la sala) en la ventana emergente que abre Sala.aspx: deja en la sesión "FicheroSubido"
/// un ArrayList con el nombre del fichero [0] y sus bytes [1], y hace que la página que la abrió lance "ActualizarFoto".
/// </summary>
public class SubirFichero : PageBase
{
    protected FileUpload fupFichero;
    protected Button btnSubir;

    #region Eventos
    protected void Page_Load(object sender, EventArgs e)
    {
        CompruebaUsuario();
        Page.Title = rmGlobal("SubirFoto");
    }

    protected void btnSubir_Click(object sender, EventArgs e)
    {
        if (fupFichero.HasFile)
        {
            ArrayList fichero = new ArrayList();
            fichero.Add(fupFichero.FileName);
            fichero.Add(fupFichero.FileBytes);
            SetSessionObject("FicheroSubido", fichero);

            ScriptManager.RegisterStartupScript(this, GetType(), "ActualizarFoto", "window.parent.LanzarEvento('ActualizarFoto', '');", true);
        }
    }
    #endregion
}
