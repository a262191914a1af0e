namespace RALVAVEX.GRSalas.BC
{
    using System;

    /// <summary>
    /// Usuario del sitio (tabla USUARIO).
    /// </summary>
    [Serializable]
    public partial class USUARIO
    {
        #region Propiedades

        public int ID_USUARIO { get; set; }
        public string NOMBRE { get; set; }
        public string APELLIDO1 { get; set; }
        public string APELLIDO2 { get; set; }
        public string EMAIL { get; set; }
        public bool ACTIVO { get; set; }
        public string OBSERVACIONES { get; set; }

        #endregion

        #region Constructores

        public USUARIO()
        {
        }

        public USUARIO(int id)
        {
            AccesoDatos.Cargar(this, "SELECT * FROM USUARIO WHERE ID_USUARIO = @p0", id);
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Usuario activo con el correo indicado, o null si no existe o está dado de baja.
        /// </summary>
        public static USUARIO ObtenerActivoPorEmail(string email)
        {
            USUARIO usuario = new USUARIO();
            if (!AccesoDatos.Cargar(usuario, "SELECT * FROM USUARIO WHERE lower(EMAIL) = lower(@p0) AND ACTIVO = 1", (email ?? string.Empty).Trim()))
                return null;
            return usuario;
        }

        #endregion
    }
}
