using System;

/// <summary>
/// Envía al navegador la imagen que la página ha dejado en la sesión "FicheroSubido" (sus bytes): la foto de la sala.
/// </summary>
public class MuestraImagen : PageBase
{
    #region Eventos
    protected void Page_Load(object sender, EventArgs e)
    {
        byte[] imagen = GetSessionObject("FicheroSubido") as byte[];
        Response.Clear();
        Response.ContentType = "image/jpeg";
        if (imagen != null)
            Response.BinaryWrite(imagen);
    }
    #endregion
}
