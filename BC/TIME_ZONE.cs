namespace RALVAVEX.GRSalas.BC
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Zona horaria (tabla TIME_ZONE); CODIGO es el nombre de la zona en Windows y Office 365.
    /// </summary>
    [Serializable]
    public partial class TIME_ZONE
    {
        #region Propiedades

        public int ID_TIME_ZONE { get; set; }
        public string DESC_TIME_ZONE { get; set; }
        public string CODIGO { get; set; }

        #endregion

        #region Métodos

        /// <summary>
        /// Zonas horarias por descripción.
        /// </summary>
        public static List<TIME_ZONE> Lista()
        {
            return AccesoDatos.Listar<TIME_ZONE>("SELECT * FROM TIME_ZONE ORDER BY DESC_TIME_ZONE");
        }

        /// <summary>
        /// Zonas horarias para los combos: Codigo (ID_TIME_ZONE) y Descripcion.
        /// </summary>
        public static IEnumerable Listar()
        {
            return (from z in Lista() select new { Codigo = z.ID_TIME_ZONE, Descripcion = z.DESC_TIME_ZONE }).ToList();
        }

        #endregion
    }
}
