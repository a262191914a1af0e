namespace RALVAVEX.GRSalas.BC
{
    using System;

    /// <summary>
    /// Filtro de la búsqueda de edificios que se guarda en sesión al abrir un edificio, para recuperarlo a la vuelta.
    /// </summary>
    [Serializable]
    public class FiltroEdificio
    {
        #region Propiedades

        public string NOMBRE { get; set; }
        public bool? BAJA { get; set; }
        public int? ID_PAIS { get; set; }
        public int? ID_ZONA_HORARIA { get; set; }
        public string OrderColumn { get; set; }
        public string OrderDirection { get; set; }
        public int PageIndex { get; set; }

        #endregion
    }
}
