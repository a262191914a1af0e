namespace RALVAVEX.GRSalas.BC
{
    using System;

    /// <summary>
    /// Tipo de recurso que pide una repetición de una reserva (tabla RESERVA_REPETICION_TIPO_RECURSO); GESTIONADO cuando el
    /// responsable del recurso lo ha atendido.
    /// </summary>
    [Serializable]
    public partial class RESERVA_REPETICION_TIPO_RECURSO
    {
        #region Propiedades

        public int ID_RESERVA { get; set; }
        public int ID_REPETICION { get; set; }
        public int ID_TIPO_RECURSO { get; set; }
        public bool GESTIONADO { get; set; }

        #endregion
    }
}
