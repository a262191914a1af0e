namespace RALVAVEX.GRSalas.BC
{
    using System;

    /// <summary>
    /// Filtro de la búsqueda de salas que se guarda en sesión al abrir una sala, para recuperarlo a la vuelta.
    /// </summary>
    [Serializable]
    public class FiltroSala
    {
        #region Propiedades

        public string NOMBRE_SALA { get; set; }
        public int? ID_PAIS { get; set; }
        public int? ID_EDIFICIO { get; set; }
        public int? ID_TIPO_RECURSO { get; set; }
        public string ID_TIPO_SALA { get; set; }
        public string ID_VIDEO_AUDIOVISUAL { get; set; }
        public bool BAJA { get; set; }
        public string OrderColumn { get; set; }
        public string OrderDirection { get; set; }
        public int PageIndex { get; set; }

        #endregion
    }
}
