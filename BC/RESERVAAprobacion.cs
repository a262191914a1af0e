namespace RALVAVEX.GRSalas.BC
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Linq.Dynamic.Core;
    using System.Net.Mail;
    using System.Web;
    using RALVAVEX.GraphService.dto;

    /// <summary>
    /// Reservas de la página de inicio: las del usuario, las que esperan la aprobación del responsable de la sala y los recursos
    /// pedidos a su responsable; la aprobación o el rechazo de una repetición (queda en LOG_OPERACIONES_SALAS y se avisa por correo
    /// al solicitante) y la gestión de un recurso.
    /// </summary>
    public partial class RESERVA
    {
        #region Listados

        /// <summary>
        /// Repeticiones desde hoy de las reservas que el usuario ha pedido o hecho, por fecha y hora (la página las ordena junto con
        /// las de Office 365): Fecha como yyyy-MM-dd, Estado P, A o C e IdPais el del edificio de la sala.
        /// </summary>
        public static List<ReservasDTO> Listar_MisReservasV2(string email, string ordenadoPor)
        {
            return AccesoDatos.Listar<ReservasDTO>("SELECT RR.ID_RESERVA AS IdReserva, RR.ID_REPETICION AS IdRepeticion,"
                + " R.EMAIL_SOLICITANTE AS Email_Solicitante, S.DESC_SALA AS NombreSala, substr(RR.FECHA, 1, 10) AS Fecha, RR.HORA_INI AS HoraInicio, RR.HORA_FIN AS HoraFin,"
                + " R.DESCRIPCION AS Descripcion, R.OBSERVACIONES AS Observaciones, RR.ESTADO AS Estado, E.ID_PAIS AS IdPais"
                + " FROM RESERVA_REPETICION RR JOIN RESERVA R ON R.ID_RESERVA = RR.ID_RESERVA JOIN SALA S ON S.ID_SALA = RR.ID_SALA"
                + " JOIN EDIFICIO E ON E.ID_EDIFICIO = S.ID_EDIFICIO WHERE (R.EMAIL_SOLICITANTE = @p0 OR R.EMAIL_PETICIONARIO = @p0) AND RR.FECHA >= @p1"
                + " ORDER BY RR.FECHA, RR.HORA_INI", email, DateTime.Today);
        }

        /// <summary>
        /// Repeticiones desde hoy pendientes de aprobar (P) en las salas de las que el usuario es responsable, ordenadas por la columna
        /// y el sentido indicados ("Fecha", "Sala desc", ...).
        /// </summary>
        public static IQueryable Listar_ReservasSalaResponsable(string email, string ordenadoPor)
        {
            return new ListaConsulta<ReservaPendienteDTO>(AccesoDatos.Listar<ReservaPendienteDTO>("SELECT RR.ID_RESERVA AS IdReserva, RR.ID_REPETICION AS IdRepeticion,"
                + " RR.FECHA AS Fecha, RR.HORA_INI AS HoraInicio, RR.HORA_FIN AS HoraFin, S.DESC_SALA AS Sala, E.ID_PAIS AS IdPais, R.DESCRIPCION AS Descripcion,"
                + " COALESCE(R.NOMBRE_SOLICITANTE, R.EMAIL_SOLICITANTE) AS Solicitante FROM RESERVA_REPETICION RR JOIN RESERVA R ON R.ID_RESERVA = RR.ID_RESERVA"
                + " JOIN SALA S ON S.ID_SALA = RR.ID_SALA JOIN EDIFICIO E ON E.ID_EDIFICIO = S.ID_EDIFICIO"
                + " WHERE S.EMAIL_RESPONSABLE = @p0 AND RR.ESTADO = 'P' AND RR.FECHA >= @p1 ORDER BY RR.FECHA, RR.HORA_INI", email, DateTime.Today)
                .AsQueryable().OrderBy(ordenadoPor));
        }

        /// <summary>
        /// Recursos pedidos desde hoy, sin gestionar, por repeticiones no canceladas, en las salas donde el usuario es el responsable de
        /// ese tipo de recurso, ordenados por la columna y el sentido indicados.
        /// </summary>
        public static IQueryable Listar_ReservasSalaRecursosResponsable(string email, string ordenadoPor)
        {
            return new ListaConsulta<ReservaPendienteDTO>(AccesoDatos.Listar<ReservaPendienteDTO>("SELECT RR.ID_RESERVA AS IdReserva, RR.ID_REPETICION AS IdRepeticion,"
                + " RT.ID_TIPO_RECURSO AS IdTipoRecurso, T.DESC_TIPO_RECURSO AS TipoRecurso, RR.FECHA AS Fecha, RR.HORA_INI AS HoraInicio, RR.HORA_FIN AS HoraFin,"
                + " S.DESC_SALA AS Sala, E.ID_PAIS AS IdPais, R.DESCRIPCION AS Descripcion, COALESCE(R.NOMBRE_SOLICITANTE, R.EMAIL_SOLICITANTE) AS Solicitante"
                + " FROM RESERVA_REPETICION_TIPO_RECURSO RT JOIN RESERVA_REPETICION RR ON RR.ID_RESERVA = RT.ID_RESERVA AND RR.ID_REPETICION = RT.ID_REPETICION"
                + " JOIN RESERVA R ON R.ID_RESERVA = RR.ID_RESERVA JOIN SALA S ON S.ID_SALA = RR.ID_SALA JOIN EDIFICIO E ON E.ID_EDIFICIO = S.ID_EDIFICIO"
                + " JOIN TIPO_RECURSO T ON T.ID_TIPO_RECURSO = RT.ID_TIPO_RECURSO JOIN SALA_TIPO_RECURSO ST ON ST.ID_SALA = RR.ID_SALA AND ST.ID_TIPO_RECURSO = RT.ID_TIPO_RECURSO"
                + " WHERE ST.EMAIL_RESPONSABLE = @p0 AND RT.GESTIONADO = 0 AND RR.ESTADO <> 'C' AND RR.FECHA >= @p1 ORDER BY RR.FECHA, RR.HORA_INI", email, DateTime.Today)
                .AsQueryable().OrderBy(ordenadoPor));
        }

        #endregion

        #region Aprobación

        /// <summary>
        /// Tipo de recurso indicado que pide la repetición indicada; null si no lo pide.
        /// </summary>
        public RESERVA_REPETICION_TIPO_RECURSO ObtenerRepeticionTipoRecurso(int idRepeticion, int idTipoRecurso)
        {
            RESERVA_REPETICION repeticion = ObtenerRepeticion(idRepeticion);
            return repeticion == null ? null : repeticion.RESERVA_REPETICION_TIPO_RECURSO.FirstOrDefault(r => r.ID_TIPO_RECURSO == idTipoRecurso);
        }

        /// <summary>
        /// Aprueba la repetición (A): queda en el registro de operaciones y se avisa al solicitante.
        /// </summary>
        public void AceptaReserva(RESERVA_REPETICION repeticion)
        {
            CambiaEstado(repeticion, true);
        }

        /// <summary>
        /// Rechaza la repetición (C): queda en el registro de operaciones y se avisa al solicitante.
        /// </summary>
        public void CancelaReserva(RESERVA_REPETICION repeticion)
        {
            CambiaEstado(repeticion, false);
        }

        /// <summary>
        /// El responsable del recurso lo da por gestionado.
        /// </summary>
        public void GestionaRecurso(RESERVA_REPETICION_TIPO_RECURSO recurso)
        {
            recurso.GESTIONADO = true;
            AccesoDatos.Ejecutar("UPDATE RESERVA_REPETICION_TIPO_RECURSO SET GESTIONADO = 1 WHERE ID_RESERVA = @p0 AND ID_REPETICION = @p1 AND ID_TIPO_RECURSO = @p2",
                recurso.ID_RESERVA, recurso.ID_REPETICION, recurso.ID_TIPO_RECURSO);
        }

        /// <summary>
        /// Aprueba o rechaza la repetición como el usuario conectado: la operación queda en LOG_OPERACIONES_SALAS con los datos de la
        /// reserva, y el solicitante recibe un correo; si no se le puede enviar, su dirección queda en la lista de la sesión
        /// "listadoErrores", que la página muestra.
        /// </summary>
        private void CambiaEstado(RESERVA_REPETICION repeticion, bool aprobada)
        {
            string usuario = ((USUARIO)HttpContext.Current.Session["USUARIO_SESION"]).EMAIL;
            repeticion.ESTADO = aprobada ? 'A' : 'C';
            AccesoDatos.Ejecutar("UPDATE RESERVA_REPETICION SET ESTADO = @p0 WHERE ID_RESERVA = @p1 AND ID_REPETICION = @p2", repeticion.ESTADO, ID_RESERVA, repeticion.ID_REPETICION);

            string convocados = string.Join("; ", repeticion.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE.Select(a => a.EMAIL_ASISTENTE));
            AccesoDatos.Ejecutar("INSERT INTO LOG_OPERACIONES_SALAS (USUARIO_OPERACION, FECHA_OPERACION, OPERACION, ID_SALA, FECHA, HORA_INI, HORA_FIN, DESCRIPCION,"
                + " OBSERVACIONES, CONVOCADOS, NOMBRE_SOLICITANTE, EMAIL_SOLICITANTE, NOMBRE_PETICIONARIO, EMAIL_PETICIONARIO, USUARIO_CREADOR, FECHA_CREACION,"
                + " USUARIO_MODIFICACION, FECHA_MODIFICACION, REPETICIONES) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14,"
                + " @p15, @p16, @p17, @p18)", usuario, DateTime.Now, aprobada, repeticion.ID_SALA, repeticion.FECHA.Date, repeticion.HORA_INI, repeticion.HORA_FIN,
                DESCRIPCION, OBSERVACIONES, convocados, NOMBRE_SOLICITANTE, EMAIL_SOLICITANTE, NOMBRE_PETICIONARIO, EMAIL_PETICIONARIO, USUARIO_CREADOR,
                FECHA_CREACION, USUARIO_MODIFICACION, FECHA_MODIFICACION, REPETICIONES);

            string asunto = "GRSalas: reserva " + (aprobada ? "aprobada" : "rechazada");
            string cuerpo = string.Format("La reserva «{0}» de la sala {1} el {2} de {3:hh\\:mm} a {4:hh\\:mm} ha sido {5} por {6}.", DESCRIPCION,
                repeticion.SALA.DESC_SALA, repeticion.FECHA.ToShortDateString(), repeticion.HORA_INI, repeticion.HORA_FIN, aprobada ? "aprobada" : "rechazada", usuario);
            try
            {
                EnviarCorreo(EMAIL_SOLICITANTE, asunto, cuerpo);
            }
            catch (Exception)
            {
                List<string> errores = (List<string>)HttpContext.Current.Session["listadoErrores"] ?? new List<string>();
                errores.Add(EMAIL_SOLICITANTE);
                HttpContext.Current.Session["listadoErrores"] = errores;
            }
        }

        /// <summary>
        /// Envía un correo con la cuenta de correo del sitio (la de los correos de error).
        /// </summary>
        private static void EnviarCorreo(string para, string asunto, string cuerpo)
        {
            string remitente = ConfigurationManager.AppSettings["mailFrom"].ToString();
            int timeout = Convert.ToInt32(ConfigurationManager.AppSettings["timeout"].ToString());
            Ralsara.Email.smtpMail correo = new Ralsara.Email.smtpMail(remitente, ConfigurationManager.AppSettings["password"].ToString(),
                ConfigurationManager.AppSettings["smtpServer"].ToString(), timeout, Convert.ToBoolean(ConfigurationManager.AppSettings["enablessl"].ToString()),
                Convert.ToBoolean(ConfigurationManager.AppSettings["usedefaultcredentials"].ToString()), timeout);
            correo.From = new MailAddress(remitente);
            correo.To.Add(new MailAddress(para));
            correo.Subject = asunto;
            correo.Body = cuerpo;
            correo.SendMail();
        }

        #endregion
    }

    /// <summary>
    /// Fila de las listas de la página de inicio que esperan al responsable de la sala (aprobar la reserva) o de un recurso (gestionarlo).
    /// </summary>
    [Serializable]
    public class ReservaPendienteDTO
    {
        public int IdReserva { get; set; }
        public int IdRepeticion { get; set; }
        public int IdTipoRecurso { get; set; }
        public string TipoRecurso { get; set; }
        public DateTime Fecha { get; set; }
        public TimeSpan HoraInicio { get; set; }
        public TimeSpan HoraFin { get; set; }
        public string Sala { get; set; }
        public int IdPais { get; set; }
        public string Descripcion { get; set; }
        public string Solicitante { get; set; }
    }
}
