namespace RALVAVEX.DTO
{
    using System;

    /// <summary>
    /// Datos de una sala de Office 365 (su buzón de sala): nombre, capacidad, audio y video. NombreSala es null si la sala no
    /// existe; MensajeError lleva el error de Office 365 si lo hubo.
    /// </summary>
    [Serializable]
    public class InfoSalaDTO
    {
        public string NombreSala { get; set; }
        public string Capacidad { get; set; }
        public bool AudioVisual { get; set; }
        public bool VideoConferencia { get; set; }
        public string MensajeError { get; set; }
    }
}
