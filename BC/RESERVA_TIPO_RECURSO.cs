namespace RALVAVEX.GRSalas.BC
{
    using System;

    /// <summary>
    /// Tipo de recurso que pide una reserva (tabla RESERVA_TIPO_RECURSO); cada repetición lo lleva en RESERVA_REPETICION_TIPO_RECURSO.
    /// </summary>
    [Serializable]
    public partial class RESERVA_TIPO_RECURSO
    {
        #region Propiedades

        public int ID_RESERVA { get; set; }
        public int ID_TIPO_RECURSO { get; set; }

        #endregion
    }
}
