namespace RALVAVEX.GRSalas.BC
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Repetición de una reserva (tabla RESERVA_REPETICION): la reserva en una fecha, con su sala, sus horas y su estado (P pendiente
    /// de aprobar, A aceptada, C cancelada), los recursos que pide y sus asistentes.
    /// </summary>
    [Serializable]
    public partial class RESERVA_REPETICION
    {
        #region Propiedades

        public int ID_RESERVA { get; set; }
        public int ID_REPETICION { get; set; }
        public int ID_SALA { get; set; }
        public DateTime FECHA { get; set; }
        public TimeSpan HORA_INI { get; set; }
        public TimeSpan HORA_FIN { get; set; }
        public char ESTADO { get; set; }

        /// <summary>
        /// Reserva de la que es repetición.
        /// </summary>
        public RESERVA RESERVA { get; set; }

        private SALA sala;

        /// <summary>
        /// Sala de la repetición: se carga al leerla; al asignarla cambia ID_SALA.
        /// </summary>
        public SALA SALA
        {
            get
            {
                if (ID_SALA > 0 && (sala == null || sala.ID_SALA != ID_SALA))
                    sala = new SALA(ID_SALA);
                return sala;
            }
            set
            {
                sala = value;
                ID_SALA = value == null ? 0 : value.ID_SALA;
            }
        }

        private List<RESERVA_REPETICION_TIPO_RECURSO> recursos = new List<RESERVA_REPETICION_TIPO_RECURSO>();

        /// <summary>
        /// Tipos de recurso que pide la repetición; asignarle null la deja sin ninguno.
        /// </summary>
        public List<RESERVA_REPETICION_TIPO_RECURSO> RESERVA_REPETICION_TIPO_RECURSO
        {
            get { return recursos; }
            set { recursos = value ?? new List<RESERVA_REPETICION_TIPO_RECURSO>(); }
        }

        /// <summary>
        /// Asistentes convocados a la repetición, en su orden.
        /// </summary>
        public List<RESERVA_REPETICION_CONVOCATORIA_ASISTENTE> RESERVA_REPETICION_CONVOCATORIA_ASISTENTE { get; set; }

        #endregion

        #region Constructores

        public RESERVA_REPETICION()
        {
            RESERVA_REPETICION_CONVOCATORIA_ASISTENTE = new List<RESERVA_REPETICION_CONVOCATORIA_ASISTENTE>();
        }

        #endregion
    }
}
