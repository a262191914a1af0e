namespace RALVAVEX.GRSalas.BC
{
    using System;

    /// <summary>
    /// Asistente convocado a una reserva (tabla RESERVA_CONVOCATORIA_ASISTENTE).
    /// </summary>
    [Serializable]
    public partial class RESERVA_CONVOCATORIA_ASISTENTE
    {
        #region Propiedades

        public int ID_RESERVA { get; set; }
        public string EMAIL_ASISTENTE { get; set; }
        public string NOMBRE_ASISTENTE { get; set; }

        #endregion
    }
}
