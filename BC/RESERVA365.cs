namespace RALVAVEX.GRSalas.BC
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Linq.Dynamic.Core;
    using Ralsara.ExceptionManagement;
    using RALVAVEX.DTO;
    using RALVAVEX.GraphService;
    using RALVAVEX.GraphService.dto;

    /// <summary>
    /// Reservas de las salas de Office 365 (con CUENTA_OFFICE): viven como eventos del calendario del buzón de sala, con el buzón
    /// del solicitante de organizador, y se leen y escriben con ClienteGraph. En el sitio son una RESERVA con ID_RESERVA -1 y el
    /// evento (ReservasDTO). Con el AppSetting GraphMailSolicitanteDesarrollo, ese buzón sustituye al del solicitante, como en las páginas.
    /// </summary>
    public partial class RESERVA
    {
        #region Office 365

        /// <summary>
        /// Lista de "Mis reservas" de Office 365: los eventos del buzón indicado (organizador, asistente o sala) desde hoy hasta
        /// dentro de un año, con el nombre de su sala en el sitio y el país de su edificio, ordenados por la columna y el sentido indicados ("Fecha", ...).
        /// </summary>
        public static List<ReservasDTO> Listar_MisReservas365(string email, string ordenadoPor, ConfiguracionGraphDTO configuracion)
        {
            List<ReservasDTO> reservas = new ClienteGraph(configuracion).ListarEventos(BuzonSolicitante(email), DateTime.Today, DateTime.Today.AddYears(1))
                .GetAwaiter().GetResult();
            foreach (ReservasDTO reserva in reservas)
            {
                SALA sala = SALA.SalaDeCuenta(reserva.EmailSala);
                reserva.NombreSala = sala.DESC_SALA;
                reserva.IdPais = sala.EDIFICIO == null ? (int?)null : sala.EDIFICIO.ID_PAIS;
            }
            return reservas.AsQueryable().OrderBy(ordenadoPor).ToList();
        }

        /// <summary>
        /// Graba la reserva como evento del calendario de su sala de Office 365: nuevo si no se indica idEvento, o cambia ese evento.
        /// Fecha, horas, descripción, observaciones y periodicidad son las de la reserva; los asistentes, los indicados y los de la
        /// convocatoria de la reserva (la nueva los lleva ahí); la reunión en línea, la indicada. Las credenciales de la cuenta de la sala y la ubicación anterior del evento no le hacen falta al sustituto
        /// de Graph. Valida como Guardar, y que la sala no tenga otro evento a esas horas; una reserva del sitio no pasa a una
        /// sala de Office 365. Los errores de validación se lanzan como BusinessException.
        /// </summary>
        public void Guardar365(List<AsistenteDTO> asistentes, string mailSolicitante, ConfiguracionGraphDTO configuracion, string passCuenta,
            string passCuenta2, string loginCuenta, string descSala, string idEvento, string descSalaEvento, bool esReunionEnLinea)
        {
            if (ID_RESERVA > 0)
                throw new BusinessException("Está intentando traspasar una reserva de una sala que no es de tipo 'Outlook/Teams' a una sala de Outlook/Teams.");
            CalculaDatos();
            Validar(true, null);

            ClienteGraph cliente = new ClienteGraph(configuracion);
            List<string> errores = new List<string>();
            foreach (RESERVA_REPETICION repeticion in RESERVA_REPETICION)
            {
                ReservasDTO ocupada = cliente.ListarHorasOcupadas(SALA.CUENTA_OFFICE, repeticion.FECHA).GetAwaiter().GetResult()
                    .FirstOrDefault(h => h.IdReserva != idEvento && h.HoraInicio < repeticion.HORA_FIN && h.HoraFin > repeticion.HORA_INI);
                if (ocupada != null)
                    errores.Add(string.Format("La sala ya está reservada el {0} de {1:hh\\:mm} a {2:hh\\:mm}.", repeticion.FECHA.ToShortDateString(),
                        ocupada.HoraInicio, ocupada.HoraFin));
            }
            if (errores.Count > 0)
                throw new BusinessException(string.Join("<br/>", errores));

            cliente.GuardarEvento(new ReservasDTO
            {
                IdReserva = idEvento,
                Email_Solicitante = BuzonSolicitante(mailSolicitante),
                EmailSala = SALA.CUENTA_OFFICE,
                DescSala = descSala,
                Fecha = FECHA_INI.ToString("yyyy-MM-dd"),
                HoraInicio = HORA_INI,
                HoraFin = HORA_FIN,
                Descripcion = DESCRIPCION,
                Observaciones = OBSERVACIONES,
                isOnlineMeeting = esReunionEnLinea,
                asistentes = asistentes.Concat(RESERVA_CONVOCATORIA == null ? new List<AsistenteDTO>() : RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE
                    .Select(a => new AsistenteDTO { EMAIL_ASISTENTE = a.EMAIL_ASISTENTE, NOMBRE_ASISTENTE = a.NOMBRE_ASISTENTE }))
                    .Where(a => !string.IsNullOrWhiteSpace(a.EMAIL_ASISTENTE)).ToList(),
                Recurrencia = REPETICIONES > 1,
                patronRecurrencia = new PatronRecurrenciaDTO
                {
                    tipo = TIPO_FRECUENCIA == 'S' ? "W" : (TIPO_FRECUENCIA ?? 'D').ToString(),
                    interval = INTERVALO ?? 1,
                    numeroRepeticiones = REPETICIONES ?? 1,
                    daysOfWeek = DiasSemana().Select((marcado, dia) => marcado == true ? ((DayOfWeek)dia).ToString() : null).Where(d => d != null).ToList(),
                    DiaMes = DIA_MES ?? 0
                }
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Borra el evento del calendario del solicitante (y de su sala).
        /// </summary>
        public void Borrar365(string idEvento, string mailSolicitante, ConfiguracionGraphDTO configuracion)
        {
            new ClienteGraph(configuracion).BorrarEvento(BuzonSolicitante(mailSolicitante), idEvento).GetAwaiter().GetResult();
        }

        /// <summary>
        /// El evento indicado del calendario del destinatario, con el nombre de su sala en el sitio. La reserva (la -1 de la página)
        /// toma su sala, fechas, horas y periodicidad, para grabarse igual si no se cambian.
        /// </summary>
        public ReservasDTO RecuperarReserva365(string idEvento, ConfiguracionGraphDTO configuracion, string mailDestinatario)
        {
            ReservasDTO evento = new ClienteGraph(configuracion).RecuperarEvento(BuzonSolicitante(mailDestinatario), idEvento).GetAwaiter().GetResult();
            SALA = SALA.SalaDeCuenta(evento.EmailSala);
            evento.NombreSala = SALA.DESC_SALA;

            FECHA_INI = DateTime.Parse(evento.Fecha);
            HORA_INI = evento.HoraInicio;
            HORA_FIN = evento.HoraFin;
            DESCRIPCION = evento.Descripcion;
            OBSERVACIONES = evento.Observaciones;
            EMAIL_PETICIONARIO = EMAIL_SOLICITANTE = evento.Email_Solicitante;
            TIPO_FRECUENCIA = evento.patronRecurrencia.tipo == "W" ? 'S' : evento.patronRecurrencia.tipo[0];
            INTERVALO = evento.patronRecurrencia.interval;
            REPETICIONES = evento.patronRecurrencia.numeroRepeticiones;
            DIA_MES = evento.patronRecurrencia.DiaMes > 0 ? evento.patronRecurrencia.DiaMes : (int?)null;
            List<string> dias = evento.patronRecurrencia.daysOfWeek;
            DIAS_SEMANA_MO = dias.Contains("Monday");
            DIAS_SEMANA_TU = dias.Contains("Tuesday");
            DIAS_SEMANA_WE = dias.Contains("Wednesday");
            DIAS_SEMANA_TH = dias.Contains("Thursday");
            DIAS_SEMANA_FR = dias.Contains("Friday");
            DIAS_SEMANA_SA = dias.Contains("Saturday");
            DIAS_SEMANA_SU = dias.Contains("Sunday");
            CalculaDatos();
            return evento;
        }

        /// <summary>
        /// Buzón de Office 365 del solicitante: el del AppSetting GraphMailSolicitanteDesarrollo si tiene valor.
        /// </summary>
        private static string BuzonSolicitante(string mailSolicitante)
        {
            string desarrollo = ConfigurationManager.AppSettings["GraphMailSolicitanteDesarrollo"];
            return string.IsNullOrEmpty(desarrollo) ? mailSolicitante : desarrollo;
        }

        #endregion
    }
}
