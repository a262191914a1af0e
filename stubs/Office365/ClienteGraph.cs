// Sustituto del cliente de Office 365 por Microsoft Graph (RALVAVEX.GraphService.ClienteGraph), que no se puede alcanzar
// desde aquí. Los buzones de sala del tenant (correo, nombre, capacidad, audio y video) salen del fichero Salas365.xml de
// esta carpeta, cuya ruta da el AppSetting "Office365SalasFichero". El calendario de cada buzón de sala se guarda en un
// fichero XML (<correo>.xml) de la carpeta que da el AppSetting "Office365Calendarios" (|DataDirectory| es App_Data): sus
// eventos con el organizador (el buzón del solicitante), asunto, cuerpo, inicio y fin (en la zona horaria de la
// configuración), reunión en línea, asistentes y periodicidad, como los guarda Graph. Solo los miembros que llama el sitio.
namespace RALVAVEX.GraphService
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using RALVAVEX.DTO;
    using RALVAVEX.GraphService.dto;

    public class ClienteGraph
    {
        private static readonly object bloqueo = new object();
        private readonly ConfiguracionGraphDTO configuracion;

        public ClienteGraph(ConfiguracionGraphDTO configuracion)
        {
            this.configuracion = configuracion;
        }

        private static XElement Salas()
        {
            string ruta = ConfigurationManager.AppSettings["Office365SalasFichero"];
            return XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ruta));
        }

        /// <summary>
        /// Buzón de sala con el correo indicado (como /places/microsoft.graph.room de Graph); null si no existe.
        /// </summary>
        public async Task<InfoSalaDTO> RecuperarSala(string emailSala)
        {
            XElement sala = Salas().Elements("Sala")
                .FirstOrDefault(s => string.Equals((string)s.Attribute("Email"), (emailSala ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));
            if (sala == null)
                return null;
            return new InfoSalaDTO
            {
                NombreSala = (string)sala.Attribute("Nombre"),
                Capacidad = (string)sala.Attribute("Capacidad"),
                AudioVisual = (bool)sala.Attribute("AudioVisual"),
                VideoConferencia = (bool)sala.Attribute("VideoConferencia")
            };
        }

        #region Calendarios

        /// <summary>
        /// Crea el evento (sin IdReserva) o cambia el que tiene su IdReserva, en el calendario del buzón de sala EmailSala, con
        /// Email_Solicitante de organizador (POST o PATCH /users/{organizador}/events). Devuelve el identificador del evento.
        /// </summary>
        public async Task<string> GuardarEvento(ReservasDTO evento)
        {
            if (await RecuperarSala(evento.EmailSala) == null)
                throw new InvalidOperationException("ErrorInvalidUser: el buzón de sala " + evento.EmailSala + " no existe.");
            lock (bloqueo)
            {
                string id = evento.IdReserva;
                if (string.IsNullOrEmpty(id))
                    id = "AAMk" + Guid.NewGuid().ToString("N");
                else
                    Quitar(Buscar(evento.Email_Solicitante, id));

                XElement nuevo = new XElement("Evento",
                    new XAttribute("Id", id),
                    new XAttribute("Organizador", evento.Email_Solicitante ?? string.Empty),
                    new XAttribute("Ubicacion", evento.DescSala ?? string.Empty),
                    new XAttribute("Asunto", evento.Descripcion ?? string.Empty),
                    new XAttribute("Cuerpo", evento.Observaciones ?? string.Empty),
                    new XAttribute("Inicio", DateTime.Parse(evento.Fecha).Date + evento.HoraInicio),
                    new XAttribute("Fin", DateTime.Parse(evento.Fecha).Date + evento.HoraFin),
                    new XAttribute("EnLinea", evento.isOnlineMeeting),
                    evento.asistentes.Select(a => new XElement("Asistente", new XAttribute("Email", a.EMAIL_ASISTENTE ?? string.Empty),
                        new XAttribute("Nombre", a.NOMBRE_ASISTENTE ?? string.Empty), new XAttribute("Tipo", a.TIPO ?? "required"))));
                if (evento.Recurrencia)
                    nuevo.Add(new XElement("Recurrencia",
                        new XAttribute("Tipo", evento.patronRecurrencia.tipo),
                        new XAttribute("Intervalo", evento.patronRecurrencia.interval),
                        new XAttribute("Repeticiones", evento.patronRecurrencia.numeroRepeticiones),
                        new XAttribute("Dias", string.Join(",", evento.patronRecurrencia.daysOfWeek ?? new List<string>())),
                        new XAttribute("DiaMes", evento.patronRecurrencia.DiaMes)));

                XElement calendario = Calendarios().FirstOrDefault(c => MismoBuzon((string)c.Attribute("Buzon"), evento.EmailSala))
                    ?? new XElement("Calendario", new XAttribute("Buzon", evento.EmailSala.Trim().ToLowerInvariant()));
                calendario.Add(nuevo);
                Grabar(calendario);
                return id;
            }
        }

        /// <summary>
        /// Borra el evento del calendario del buzón indicado, su organizador o su sala (DELETE /users/{buzon}/events/{id}).
        /// </summary>
        public async Task BorrarEvento(string buzon, string idEvento)
        {
            lock (bloqueo)
            {
                XElement evento = Buscar(buzon, idEvento);
                if (!MismoBuzon((string)evento.Attribute("Organizador"), buzon) && !MismoBuzon((string)evento.Parent.Attribute("Buzon"), buzon))
                    throw new InvalidOperationException("ErrorAccessDenied: " + buzon + " no puede borrar el evento.");
                Quitar(evento);
            }
        }

        /// <summary>
        /// El evento con el identificador indicado del calendario del buzón indicado (GET /users/{buzon}/events/{id}).
        /// </summary>
        public async Task<ReservasDTO> RecuperarEvento(string buzon, string idEvento)
        {
            lock (bloqueo)
                return Dto(Buscar(buzon, idEvento));
        }

        /// <summary>
        /// Eventos del calendario del buzón indicado (como organizador, asistente o sala) que tienen alguna repetición entre las
        /// dos fechas, sin contar la última, uno por evento (GET /users/{buzon}/calendarView).
        /// </summary>
        public async Task<List<ReservasDTO>> ListarEventos(string buzon, DateTime desde, DateTime hasta)
        {
            lock (bloqueo)
                return Calendarios().Elements("Evento")
                    .Where(e => Participa(e, buzon) && Ocurrencias(e).Any(f => f >= desde.Date && f < hasta.Date))
                    .OrderBy(e => (DateTime)e.Attribute("Inicio")).Select(Dto).ToList();
        }

        /// <summary>
        /// Horas en que el buzón de sala está ocupado el día indicado: un evento por repetición de ese día, con su organizador
        /// (POST /users/{sala}/calendar/getSchedule).
        /// </summary>
        public async Task<List<ReservasDTO>> ListarHorasOcupadas(string emailSala, DateTime fecha)
        {
            return await ListarReservasParaInformeExcel(fecha, fecha, new List<string> { emailSala });
        }

        /// <summary>
        /// Eventos de los calendarios de los buzones de sala indicados, uno por repetición entre las dos fechas (las dos
        /// incluidas), con Fecha la de la repetición, por fecha y hora.
        /// </summary>
        public async Task<List<ReservasDTO>> ListarReservasParaInformeExcel(DateTime desde, DateTime hasta, List<string> salas)
        {
            List<ReservasDTO> repeticiones = new List<ReservasDTO>();
            lock (bloqueo)
                foreach (XElement evento in Calendarios().Where(c => salas.Any(s => MismoBuzon(s, (string)c.Attribute("Buzon")))).Elements("Evento"))
                    foreach (DateTime fecha in Ocurrencias(evento).Where(f => f >= desde.Date && f <= hasta.Date))
                    {
                        ReservasDTO repeticion = Dto(evento);
                        repeticion.Fecha = repeticion.FechaFin = fecha.ToString("yyyy-MM-dd");
                        repeticiones.Add(repeticion);
                    }
            return repeticiones.OrderBy(r => r.Fecha).ThenBy(r => r.HoraInicio).ToList();
        }

        private static bool MismoBuzon(string buzon, string otro)
        {
            return string.Equals((buzon ?? string.Empty).Trim(), (otro ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static bool Participa(XElement evento, string buzon)
        {
            return MismoBuzon((string)evento.Attribute("Organizador"), buzon) || MismoBuzon((string)evento.Parent.Attribute("Buzon"), buzon)
                || evento.Elements("Asistente").Any(a => MismoBuzon((string)a.Attribute("Email"), buzon));
        }

        private static string Carpeta()
        {
            string ruta = ConfigurationManager.AppSettings["Office365Calendarios"]
                .Replace("|DataDirectory|", (AppDomain.CurrentDomain.GetData("DataDirectory") as string) ?? "App_Data");
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ruta);
        }

        private static List<XElement> Calendarios()
        {
            string carpeta = Carpeta();
            return Directory.Exists(carpeta) ? Directory.GetFiles(carpeta, "*.xml").Select(f => XElement.Load(f)).ToList() : new List<XElement>();
        }

        private static void Grabar(XElement calendario)
        {
            Directory.CreateDirectory(Carpeta());
            calendario.Save(Path.Combine(Carpeta(), (string)calendario.Attribute("Buzon") + ".xml"));
        }

        /// <summary>
        /// El evento con el identificador indicado en el que participa el buzón; si no, el error de Graph.
        /// </summary>
        private static XElement Buscar(string buzon, string idEvento)
        {
            XElement evento = Calendarios().Elements("Evento").FirstOrDefault(e => (string)e.Attribute("Id") == idEvento && Participa(e, buzon));
            if (evento == null)
                throw new InvalidOperationException("ErrorItemNotFound: el evento no está en el calendario de " + buzon + ".");
            return evento;
        }

        private static void Quitar(XElement evento)
        {
            XElement calendario = evento.Parent;
            evento.Remove();
            Grabar(calendario);
        }

        /// <summary>
        /// Fechas de las repeticiones del evento: diaria cada Intervalo días; semanal, los Dias (en inglés) de cada Intervalo
        /// semanas desde la del inicio; mensual, el día DiaMes de cada Intervalo meses. Repeticiones veces desde el inicio.
        /// </summary>
        private static List<DateTime> Ocurrencias(XElement evento)
        {
            DateTime inicio = ((DateTime)evento.Attribute("Inicio")).Date;
            XElement recurrencia = evento.Element("Recurrencia");
            if (recurrencia == null)
                return new List<DateTime> { inicio };

            List<DateTime> fechas = new List<DateTime>();
            int veces = (int)recurrencia.Attribute("Repeticiones"), intervalo = Math.Max((int)recurrencia.Attribute("Intervalo"), 1);
            switch ((string)recurrencia.Attribute("Tipo"))
            {
                case "W":
                    string[] dias = ((string)recurrencia.Attribute("Dias")).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (dias.Length == 0)
                        dias = new[] { inicio.DayOfWeek.ToString() };
                    for (DateTime semana = inicio.AddDays(-(int)inicio.DayOfWeek); fechas.Count < veces; semana = semana.AddDays(7 * intervalo))
                        fechas.AddRange(Enumerable.Range(0, 7).Select(d => semana.AddDays(d))
                            .Where(f => f >= inicio && dias.Contains(f.DayOfWeek.ToString())).Take(veces - fechas.Count));
                    break;
                case "M":
                    int diaMes = (int)recurrencia.Attribute("DiaMes") > 0 ? (int)recurrencia.Attribute("DiaMes") : inicio.Day;
                    for (DateTime mes = new DateTime(inicio.Year, inicio.Month, 1); fechas.Count < veces; mes = mes.AddMonths(intervalo))
                    {
                        DateTime fecha = mes.AddDays(Math.Min(diaMes, DateTime.DaysInMonth(mes.Year, mes.Month)) - 1);
                        if (fecha >= inicio)
                            fechas.Add(fecha);
                    }
                    break;
                default:
                    for (int i = 0; i < veces; i++)
                        fechas.Add(inicio.AddDays(i * intervalo));
                    break;
            }
            return fechas;
        }

        /// <summary>
        /// El evento como lo lee el sitio: Fecha y FechaFin, la primera y la última repetición; sin periodicidad, una sola diaria.
        /// </summary>
        private static ReservasDTO Dto(XElement evento)
        {
            List<DateTime> fechas = Ocurrencias(evento);
            XElement recurrencia = evento.Element("Recurrencia");
            return new ReservasDTO
            {
                IdReserva = (string)evento.Attribute("Id"),
                Email_Solicitante = (string)evento.Attribute("Organizador"),
                EmailSala = (string)evento.Parent.Attribute("Buzon"),
                DescSala = (string)evento.Attribute("Ubicacion"),
                Descripcion = (string)evento.Attribute("Asunto"),
                Observaciones = (string)evento.Attribute("Cuerpo"),
                Fecha = fechas.First().ToString("yyyy-MM-dd"),
                FechaFin = fechas.Last().ToString("yyyy-MM-dd"),
                HoraInicio = ((DateTime)evento.Attribute("Inicio")).TimeOfDay,
                HoraFin = ((DateTime)evento.Attribute("Fin")).TimeOfDay,
                isOnlineMeeting = (bool)evento.Attribute("EnLinea"),
                Recurrencia = recurrencia != null,
                patronRecurrencia = new PatronRecurrenciaDTO
                {
                    tipo = recurrencia == null ? "D" : (string)recurrencia.Attribute("Tipo"),
                    interval = recurrencia == null ? 1 : (int)recurrencia.Attribute("Intervalo"),
                    numeroRepeticiones = fechas.Count,
                    daysOfWeek = recurrencia == null ? new List<string>()
                        : ((string)recurrencia.Attribute("Dias")).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                    DiaMes = recurrencia == null ? 0 : (int)recurrencia.Attribute("DiaMes")
                },
                asistentes = evento.Elements("Asistente").Select(a => new AsistenteDTO
                {
                    EMAIL_ASISTENTE = (string)a.Attribute("Email"),
                    NOMBRE_ASISTENTE = (string)a.Attribute("Nombre"),
                    TIPO = (string)a.Attribute("Tipo")
                }).ToList()
            };
        }

        #endregion
    }
}
