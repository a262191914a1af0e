/*
 * Builds the rows of the Excel export of bookings between two dates. Bookings stored in the site's
 * database come first, then events read through the Graph client from the Office 365 room
 * calendars. Both sources pass through GetReservaExcel, which adds the room, building, country and
 * time zone to each row, using the country list read once from the session. Each source then fills
 * in its own booking fields.
 */
using RALVAVEX.GRSalas.BC;
using RALVAVEX.GRSalas.BC.WSRalvavexBuscador;
using RALVAVEX.GraphService;
using RALVAVEX.GraphService.dto;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using RALVAVEX_GRSalas.UI.Helpers;

namespace RALVAVEX_GRSalas.UI.Includes
{
    /// <summary>
    /// Datos del Excel de reservas de ExportarDatos.
    /// </summary>
    public partial class ExportarDatos
    {
        #region Conexiones a BBDD

        /// <summary>
        /// Una fila por cada repetición de una reserva entre las dos fechas (incluidas): las de las salas del sitio y, después, los
        /// eventos de los calendarios de las salas de Office 365; cada una con su sala, edificio, país y zona horaria.
        /// </summary>
        private List<ReservaExcel> GetReservasExcel(DateTime fechaInicio, DateTime fechaFin)
        {
            List<ReservaExcel> datosExcel = new List<ReservaExcel>();
            DataLinqDataContext obj = new DataLinqDataContext(ConfigurationManager.ConnectionStrings["conex"].ToString());
            // Country list that Login.aspx leaves in the session; it is passed to every row to
            // fill the country column.
            WsPais[] paises = (WsPais[])GetSessionObject("PAISES_SESION");

            // Distinct loads each booking once, even when several of its repetitions fall inside
            // the range.
            foreach (int idReserva in obj.RESERVA_REPETICION.Where(x => x.FECHA >= fechaInicio.Date && x.FECHA <= fechaFin.Date).Select(x => x.ID_RESERVA).Distinct())
            {
                RESERVA reserva = new RESERVA(idReserva);
                // The range filter is applied again because the loaded booking holds all its
                // repetitions, including those outside the dates.
                foreach (RESERVA_REPETICION repeticion in reserva.RESERVA_REPETICION.Where(x => x.FECHA >= fechaInicio.Date && x.FECHA <= fechaFin.Date))
                {
                    ReservaExcel reservaExcel = GetReservaExcel(paises, repeticion.SALA, repeticion.FECHA, repeticion.HORA_INI, repeticion.HORA_FIN,
                        reserva.DESCRIPCION, reserva.OBSERVACIONES, reserva.REPETICIONES);
                    reservaExcel.Convocados = string.Join("; ", repeticion.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE.Select(a => a.EMAIL_ASISTENTE));
                    // Each resource type is loaded by its id to get its description, so there is
                    // one load per resource of each repetition.
                    reservaExcel.Recursos = string.Join("; ", repeticion.RESERVA_REPETICION_TIPO_RECURSO.Select(r => new TIPO_RECURSO(r.ID_TIPO_RECURSO).DESC_TIPO_RECURSO));
                    reservaExcel.NombreSolicitante = reserva.NOMBRE_SOLICITANTE;
                    reservaExcel.EmailSolicitante = reserva.EMAIL_SOLICITANTE;
                    reservaExcel.NombrePeticionario = reserva.NOMBRE_PETICIONARIO;
                    reservaExcel.EmailPeticionario = reserva.EMAIL_PETICIONARIO;
                    // A booking with no creation or modification date gets an empty cell.
                    reservaExcel.FechaCreacionReserva = reserva.FECHA_CREACION.HasValue ? reserva.FECHA_CREACION.Value.ToShortDateString() : "";
                    reservaExcel.FechaModificacionReserva = reserva.FECHA_MODIFICACION.HasValue ? reserva.FECHA_MODIFICACION.Value.ToShortDateString() : "";
                    reservaExcel.UsuarioCreadorReserva = reserva.USUARIO_CREADOR;
                    reservaExcel.UsuarioModificadorReserva = reserva.USUARIO_MODIFICACION;
                    datosExcel.Add(reservaExcel);
                }
            }

            // The call to the Graph client is asynchronous and is waited on here, so the page
            // blocks until every event arrives. GetAwaiter().GetResult() rethrows the original
            // exception instead of an AggregateException.
            foreach (ReservasDTO evento in new ClienteGraph(RALVAVEX.DTO.ConfiguracionGraphDTO.LeerAppSettings()).ListarReservasParaInformeExcel(fechaInicio, fechaFin, SALA.ListarEmailSalas365()).GetAwaiter().GetResult())
            {
                // The room is found from the event's mailbox. Fecha is parsed with the current
                // culture. A non-recurring event counts as 1 repetition, so its ReservaCiclica is
                // "No".
                ReservaExcel reservaExcel = GetReservaExcel(paises, SALA.SalaDeCuenta(evento.EmailSala), DateTime.Parse(evento.Fecha), evento.HoraInicio, evento.HoraFin, evento.Descripcion,
                    evento.Observaciones, evento.Recurrencia ? evento.patronRecurrencia.numeroRepeticiones : 1);
                reservaExcel.Convocados = string.Join("; ", evento.asistentes.Select(a => a.EMAIL_ASISTENTE));
                // Events fill only the requester's email; the other person and audit columns stay
                // null and export as empty cells.
                reservaExcel.EmailSolicitante = evento.Email_Solicitante;
                datosExcel.Add(reservaExcel);
            }

            return datosExcel;
        }

        /// <summary>
        /// Fila de una repetición de una reserva con los datos de su sala, su edificio, el país del edificio y su zona horaria.
        /// </summary>
        private ReservaExcel GetReservaExcel(WsPais[] paises, SALA sala, DateTime fecha, TimeSpan horaInicio, TimeSpan horaFin, string descripcion,
            string observaciones, int? repeticiones)
        {
            EDIFICIO edificio = sala.EDIFICIO;
            // With 3 repetitions, ReservaCiclica is "Si" and NumeroRepeticiones is "3". A null
            // count fails the > 1 test and gives an empty number. Line breaks in the notes become
            // spaces, so "\r\n" turns into two spaces. The hours come out as hh:mm:ss, for example
            // 09:30:00.
            return new ReservaExcel
            {
                Fecha = fecha.ToShortDateString(),
                HoraInicio = horaInicio.ToString(),
                HoraFin = horaFin.ToString(),
                Descripcion = descripcion,
                Observaciones = (observaciones ?? string.Empty).Replace("\n", " ").Replace("\r", " "),
                Pais = SacoPais(paises, edificio.ID_PAIS),
                Edificio = edificio.DESC_EDIFICIO,
                Direccion = edificio.DIRECCION,
                ZonaHoraria = edificio.TIME_ZONE.DESC_TIME_ZONE,
                Sala = sala.DESC_SALA,
                Ubicacion = sala.UBICACION,
                Tipo = sala.TIPO_SALA.ToString(),
                EmailResponsable = sala.EMAIL_RESPONSABLE,
                Videoconferencia = sala.VIDEOCONFERENCIA ? "Sí" : "No",
                Audiovisual = sala.AUDIOVISUAL ? "Sí" : "No",
                Capacidad = sala.CAPACIDAD.ToString(),
                ObservacionesSala = sala.OBSERVACIONES,
                ReservaCiclica = repeticiones > 1 ? "Si" : "No",
                NumeroRepeticiones = repeticiones.ToString()
            };
        }

        #endregion
    }
}
