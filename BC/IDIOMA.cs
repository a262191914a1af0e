namespace RALVAVEX.GRSalas.BC
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Idioma del sitio (tabla IDIOMA): su código de cultura, su nombre (clave de recurso) y la imagen de su bandera.
    /// </summary>
    [Serializable]
    public partial class IDIOMA
    {
        #region Propiedades

        public int ID_IDIOMA { get; set; }
        public string CODIGO { get; set; }
        public string DESC_IDIOMA { get; set; }
        public string IMAGEN { get; set; }

        #endregion

        #region Constructores

        public IDIOMA()
        {
        }

        /// <summary>
        /// Idioma del código de cultura indicado ("es-ES", ...).
        /// </summary>
        public IDIOMA(string codigo)
        {
            AccesoDatos.Cargar(this, "SELECT * FROM IDIOMA WHERE CODIGO = @p0", codigo);
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Idiomas ordenados por su nombre.
        /// </summary>
        public static List<IDIOMA> Lista()
        {
            return AccesoDatos.Listar<IDIOMA>("SELECT * FROM IDIOMA ORDER BY DESC_IDIOMA");
        }

        /// <summary>
        /// Idiomas ordenados por su identificador.
        /// </summary>
        public static List<IDIOMA> ListaByID()
        {
            return AccesoDatos.Listar<IDIOMA>("SELECT * FROM IDIOMA ORDER BY ID_IDIOMA");
        }

        #endregion
    }
}
