namespace RALVAVEX.GRSalas.BC
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Convocatoria de una reserva (tabla RESERVA_CONVOCATORIA): su identificador y los asistentes convocados.
    /// </summary>
    [Serializable]
    public partial class RESERVA_CONVOCATORIA
    {
        #region Propiedades

        public int ID_RESERVA { get; set; }
        public string ID_CONVOCATORIA { get; set; }

        /// <summary>
        /// Asistentes convocados, en su orden.
        /// </summary>
        public List<RESERVA_CONVOCATORIA_ASISTENTE> RESERVA_CONVOCATORIA_ASISTENTE { get; set; }

        #endregion

        #region Constructores

        public RESERVA_CONVOCATORIA()
        {
            RESERVA_CONVOCATORIA_ASISTENTE = new List<RESERVA_CONVOCATORIA_ASISTENTE>();
        }

        #endregion
    }
}
