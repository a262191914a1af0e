namespace RALVAVEX.GraphService.dto
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Reserva de una sala de Office 365 (un evento del calendario de su buzón de sala), como la leen y la escriben las páginas:
    /// IdReserva es el identificador del evento; EmailSala, el buzón de sala; NombreSala, el nombre de la sala en el sitio;
    /// DescSala, la ubicación del evento; Fecha y FechaFin, texto de fecha (yyyy-MM-dd); patronRecurrencia, su periodicidad cuando
    /// Recurrencia; actualizado, cuando la página de periodicidad ya la ha cambiado.
    /// </summary>
    [Serializable]
    public class ReservasDTO
    {
        public string IdReserva { get; set; }
        public string Email_Solicitante { get; set; }
        public string EmailSala { get; set; }
        public string NombreSala { get; set; }
        public string DescSala { get; set; }
        public string Fecha { get; set; }
        public string FechaFin { get; set; }
        /// <summary>
        /// HoraInicio and HoraFin are times of day; the date is kept separately as text in Fecha.
        /// </summary>
        public TimeSpan HoraInicio { get; set; }
        public TimeSpan HoraFin { get; set; }
        public string Descripcion { get; set; }
        public string Observaciones { get; set; }
        public bool isOnlineMeeting { get; set; }
        public bool Recurrencia { get; set; }
        public PatronRecurrenciaDTO patronRecurrencia { get; set; }
        public bool actualizado { get; set; }
        public List<AsistenteDTO> asistentes { get; set; }

        // Columnas de "Mis reservas" de la página de inicio en las reservas de la base de datos: la repetición, su estado (P, A, C)
        // y el país del edificio de la sala
        public string IdRepeticion { get; set; }
        public string Estado { get; set; }
        public int? IdPais { get; set; }

        public ReservasDTO()
        {
            // The list starts empty so attendees can be added without a null check. The setter can
            // still assign null.
            asistentes = new List<AsistenteDTO>();
        }
    }

    /// <summary>
    /// Periodicidad de un evento de Office 365: tipo D diaria, W semanal (los días de daysOfWeek, en inglés), M mensual (el día
    /// DiaMes), cada interval días, semanas o meses, numeroRepeticiones veces.
    /// </summary>
    [Serializable]
    public class PatronRecurrenciaDTO
    {
        public string tipo { get; set; }
        public int interval { get; set; }
        public int numeroRepeticiones { get; set; }
        public List<string> daysOfWeek { get; set; }
        public int DiaMes { get; set; }
    }

    /// <summary>
    /// Asistente de un evento de Office 365; TIPO es el de Graph (required, optional, resource).
    /// </summary>
    [Serializable]
    public class AsistenteDTO
    {
        public string EMAIL_ASISTENTE { get; set; }
        public string NOMBRE_ASISTENTE { get; set; }
        public string TIPO { get; set; }
    }
}
