namespace RALVAVEX.GRSalas.BC
{
    using System;

    /// <summary>
    /// Registro de una aprobación (OPERACION true) o denegación (false) de la reserva de una sala (tabla LOG_OPERACIONES_SALAS):
    /// quién y cuándo, con los datos de la reserva (día, horas, descripción, convocados, ...) en ese momento.
    /// </summary>
    [Serializable]
    public partial class LOG_OPERACIONES_SALAS
    {
        #region Propiedades

        public string USUARIO_OPERACION { get; set; }
        public DateTime FECHA_OPERACION { get; set; }
        public bool OPERACION { get; set; }
        public int ID_SALA { get; set; }
        public DateTime FECHA { get; set; }
        public TimeSpan HORA_INI { get; set; }
        public TimeSpan HORA_FIN { get; set; }
        public string DESCRIPCION { get; set; }
        public string OBSERVACIONES { get; set; }
        public string CONVOCADOS { get; set; }
        public string RECURSOS { get; set; }
        public string NOMBRE_SOLICITANTE { get; set; }
        public string EMAIL_SOLICITANTE { get; set; }
        public string NOMBRE_PETICIONARIO { get; set; }
        public string EMAIL_PETICIONARIO { get; set; }
        public string USUARIO_CREADOR { get; set; }
        public DateTime? FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public DateTime? FECHA_MODIFICACION { get; set; }
        public int? REPETICIONES { get; set; }

        #endregion
    }
}
