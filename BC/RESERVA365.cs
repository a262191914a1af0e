namespace RALVAVEX.GRSalas.BC
{
    using System;
    using System.Collections.Generic;
    using RALVAVEX.DTO;
    using RALVAVEX.GraphService.dto;

    /// <summary>
    /// Reservas de las salas de Office 365 (con CUENTA_OFFICE), que viven en el calendario del buzón de sala: llegan con su issue (9).
    /// </summary>
    public partial class RESERVA
    {
        #region Office 365

        public void Guardar365(List<AsistenteDTO> asistentes, string mailSolicitante, ConfiguracionGraphDTO configuracion, string passCuenta,
            string passCuenta2, string loginCuenta, string descSala, string idEvento, string descSalaEvento, bool esReunionEnLinea)
        {
            throw new NotImplementedException("Office 365: issue 9");
        }

        public void Borrar365(string idEvento, string mailSolicitante, ConfiguracionGraphDTO configuracion)
        {
            throw new NotImplementedException("Office 365: issue 9");
        }

        public ReservasDTO RecuperarReserva365(string idEvento, ConfiguracionGraphDTO configuracion, string mailDestinatario)
        {
            throw new NotImplementedException("Office 365: issue 9");
        }

        #endregion
    }
}
