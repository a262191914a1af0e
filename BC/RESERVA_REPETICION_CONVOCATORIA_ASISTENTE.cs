namespace RALVAVEX.GRSalas.BC
{
    using System;

    /// <summary>
    /// Asistente convocado a una repetición de una reserva (tabla RESERVA_REPETICION_CONVOCATORIA_ASISTENTE).
    /// </summary>
    [Serializable]
    public partial class RESERVA_REPETICION_CONVOCATORIA_ASISTENTE
    {
        #region Propiedades

        public int ID_RESERVA { get; set; }
        public int ID_REPETICION { get; set; }
        public string EMAIL_ASISTENTE { get; set; }
        public string NOMBRE_ASISTENTE { get; set; }

        /// <summary>
        /// Repetición a la que está convocado.
        /// </summary>
        public RESERVA_REPETICION RESERVA_REPETICION { get; set; }

        #endregion
    }
}
