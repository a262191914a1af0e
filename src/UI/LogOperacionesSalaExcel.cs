namespace RALVAVEX_GRSalas.UI
{
    using System;

    /// <summary>
    /// Fila de la exportación a Excel del registro de aprobaciones (ExportarLogOperacionesSalas.aspx): la operación (quién, cuándo,
    /// aprobada o denegada) y la reserva con su sala, edificio, país y zona horaria, todo como texto. Las propiedades son las
    /// columnas del fichero, en este orden.
    /// </summary>
    [Serializable]
    public class LogOperacionesSalaExcel
    {
        public string UsuarioOperacion { get; set; }
        public string FechaOperacion { get; set; }
        public string Operacion { get; set; }
        public string Fecha { get; set; }
        public string HoraInicio { get; set; }
        public string HoraFin { get; set; }
        public string Descripcion { get; set; }
        public string Observaciones { get; set; }
        public string Pais { get; set; }
        public string Edificio { get; set; }
        public string Direccion { get; set; }
        public string ZonaHoraria { get; set; }
        public string Sala { get; set; }
        public string Ubicacion { get; set; }
        public string Tipo { get; set; }
        public string EmailResponsable { get; set; }
        public string Videoconferencia { get; set; }
        public string Audiovisual { get; set; }
        public string Capacidad { get; set; }
        public string ObservacionesSala { get; set; }
        public string Convocados { get; set; }
        public string Recursos { get; set; }
        public string NombreSolicitante { get; set; }
        public string EmailSolicitante { get; set; }
        public string NombrePeticionario { get; set; }
        public string EmailPeticionario { get; set; }
        public string FechaCreacionReserva { get; set; }
        public string FechaModificacionReserva { get; set; }
        public string UsuarioCreadorReserva { get; set; }
        public string UsuarioModificadorReserva { get; set; }
        public string ReservaCiclica { get; set; }
        public string NumeroRepeticiones { get; set; }
    }
}
