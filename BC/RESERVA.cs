namespace RALVAVEX.GRSalas.BC
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using Ralsara.ExceptionManagement;

    /// <summary>
    /// Reserva de una sala (tabla RESERVA): se repite según su periodicidad (TIPO_FRECUENCIA D diaria, S semanal los días
    /// DIAS_SEMANA_*, M mensual el día DIA_MES o el día de la semana ORDEN_MES del mes, -1 el último; cada INTERVALO días, semanas
    /// o meses, REPETICIONES veces), con una repetición por fecha (RESERVA_REPETICION), los tipos de recurso que pide y la
    /// convocatoria de sus asistentes. Una reserva de Office 365 tiene ID_RESERVA -1 (RESERVA365.cs).
    /// </summary>
    [Serializable]
    public partial class RESERVA
    {
        #region Propiedades

        public int ID_RESERVA { get; set; }
        public int ID_SALA { get; set; }
        public DateTime FECHA_INI { get; set; }
        public DateTime FECHA_FIN { get; set; }
        public TimeSpan HORA_INI { get; set; }
        public TimeSpan HORA_FIN { get; set; }
        public string DESCRIPCION { get; set; }
        public string OBSERVACIONES { get; set; }
        public string EMAIL_PETICIONARIO { get; set; }
        public string NOMBRE_PETICIONARIO { get; set; }
        public string EMAIL_SOLICITANTE { get; set; }
        public string NOMBRE_SOLICITANTE { get; set; }
        public string USUARIO_CREADOR { get; set; }
        public DateTime? FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public DateTime? FECHA_MODIFICACION { get; set; }
        public char? TIPO_FRECUENCIA { get; set; }
        public int? REPETICIONES { get; set; }
        public int? INTERVALO { get; set; }
        public int? ORDEN_MES { get; set; }
        public int? DIA_MES { get; set; }
        public bool? DIAS_SEMANA_MO { get; set; }
        public bool? DIAS_SEMANA_TU { get; set; }
        public bool? DIAS_SEMANA_WE { get; set; }
        public bool? DIAS_SEMANA_TH { get; set; }
        public bool? DIAS_SEMANA_FR { get; set; }
        public bool? DIAS_SEMANA_SA { get; set; }
        public bool? DIAS_SEMANA_SU { get; set; }

        private SALA sala;

        /// <summary>
        /// Sala de la reserva: se carga al leerla; al asignarla cambia ID_SALA.
        /// </summary>
        public SALA SALA
        {
            get
            {
                // Reloads whenever ID_SALA no longer matches the cached sala, so setting ID_SALA
                // directly is enough to switch rooms. With ID_SALA 0 or less nothing is loaded.
                if (ID_SALA > 0 && (sala == null || sala.ID_SALA != ID_SALA))
                    sala = new SALA(ID_SALA);
                return sala;
            }
            set
            {
                sala = value;
                // Keeps ID_SALA, which is what Guardar writes, in step with the object.
                ID_SALA = value == null ? 0 : value.ID_SALA;
            }
        }

        private List<RESERVA_REPETICION> repeticiones = new List<RESERVA_REPETICION>();

        /// <summary>
        /// Repeticiones de la reserva, por fecha; asignarle null la deja sin ninguna.
        /// </summary>
        public List<RESERVA_REPETICION> RESERVA_REPETICION
        {
            get { return repeticiones; }
            // Null becomes an empty list, so the loops in Guardar and Validar never meet a null
            // collection.
            set { repeticiones = value ?? new List<RESERVA_REPETICION>(); }
        }

        private List<RESERVA_TIPO_RECURSO> recursos = new List<RESERVA_TIPO_RECURSO>();

        /// <summary>
        /// Tipos de recurso que pide la reserva; asignarle null la deja sin ninguno.
        /// </summary>
        public List<RESERVA_TIPO_RECURSO> RESERVA_TIPO_RECURSO
        {
            get { return recursos; }
            // Null becomes an empty list, so the Any and foreach over recursos never meet a null
            // collection.
            set { recursos = value ?? new List<RESERVA_TIPO_RECURSO>(); }
        }

        /// <summary>
        /// Convocatoria de los asistentes; null si no tiene.
        /// </summary>
        public RESERVA_CONVOCATORIA RESERVA_CONVOCATORIA { get; set; }

        #endregion

        #region Constructores

        public RESERVA()
        {
        }

        /// <summary>
        /// Carga la reserva con sus repeticiones (cada una con sus recursos y asistentes), sus recursos y su convocatoria.
        /// </summary>
        public RESERVA(int id)
        {
            AccesoDatos.Cargar(this, "SELECT * FROM RESERVA WHERE ID_RESERVA = @p0", id);
            RESERVA_TIPO_RECURSO = AccesoDatos.Listar<RESERVA_TIPO_RECURSO>("SELECT * FROM RESERVA_TIPO_RECURSO WHERE ID_RESERVA = @p0 ORDER BY ID_TIPO_RECURSO", id);

            RESERVA_CONVOCATORIA convocatoria = new RESERVA_CONVOCATORIA();
            if (AccesoDatos.Cargar(convocatoria, "SELECT * FROM RESERVA_CONVOCATORIA WHERE ID_RESERVA = @p0", id))
            {
                // Attendees are read only when a convocatoria row exists; otherwise
                // RESERVA_CONVOCATORIA stays null. ORDER BY SQLite's rowid keeps them in the order
                // they were inserted.
                convocatoria.RESERVA_CONVOCATORIA_ASISTENTE = AccesoDatos.Listar<RESERVA_CONVOCATORIA_ASISTENTE>(
                    "SELECT * FROM RESERVA_CONVOCATORIA_ASISTENTE WHERE ID_RESERVA = @p0 ORDER BY rowid", id);
                RESERVA_CONVOCATORIA = convocatoria;
            }

            // All detail rows of the reservation are read in two queries and split by
            // ID_REPETICION in memory, rather than one query per repetition.
            List<RESERVA_REPETICION_TIPO_RECURSO> recursosRepeticiones = AccesoDatos.Listar<RESERVA_REPETICION_TIPO_RECURSO>(
                "SELECT * FROM RESERVA_REPETICION_TIPO_RECURSO WHERE ID_RESERVA = @p0 ORDER BY ID_TIPO_RECURSO", id);
            List<RESERVA_REPETICION_CONVOCATORIA_ASISTENTE> asistentesRepeticiones = AccesoDatos.Listar<RESERVA_REPETICION_CONVOCATORIA_ASISTENTE>(
                "SELECT * FROM RESERVA_REPETICION_CONVOCATORIA_ASISTENTE WHERE ID_RESERVA = @p0 ORDER BY rowid", id);
            RESERVA_REPETICION = AccesoDatos.Listar<RESERVA_REPETICION>("SELECT * FROM RESERVA_REPETICION WHERE ID_RESERVA = @p0 ORDER BY ID_REPETICION", id);
            foreach (RESERVA_REPETICION repeticion in RESERVA_REPETICION)
            {
                // This back reference lets each repetition reach the reservation's data.
                repeticion.RESERVA = this;
                repeticion.RESERVA_REPETICION_TIPO_RECURSO = recursosRepeticiones.Where(r => r.ID_REPETICION == repeticion.ID_REPETICION).ToList();
                repeticion.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE = asistentesRepeticiones.Where(a => a.ID_REPETICION == repeticion.ID_REPETICION).ToList();
            }
        }

        #endregion

        #region Repeticiones

        /// <summary>
        /// Repetición de la reserva con el número indicado; null si no la tiene.
        /// </summary>
        public RESERVA_REPETICION ObtenerRepeticion(int idRepeticion)
        {
            return RESERVA_REPETICION.FirstOrDefault(r => r.ID_REPETICION == idRepeticion);
        }

        /// <summary>
        /// Repetición indicada de la reserva indicada, cargada con su reserva; null si no existe.
        /// </summary>
        public static RESERVA_REPETICION ObtenerRepeticion(int idReserva, int idRepeticion)
        {
            // Loads the whole reservation, with all its detail, just to pick one repetition.
            return new RESERVA(idReserva).ObtenerRepeticion(idRepeticion);
        }

        /// <summary>
        /// Vuelve a generar las repeticiones según la periodicidad, desde FECHA_INI, y deja en FECHA_INI y FECHA_FIN la primera y
        /// la última fecha.
        /// </summary>
        public void CalculaDatos()
        {
            // Clear drops every existing repetition along with its recursos and asistentes; the
            // new ones carry none.
            RESERVA_REPETICION.Clear();
            foreach (DateTime fecha in FechasRepeticiones())
                AgregarRepeticion(fecha);
            // With no dates (REPETICIONES 0, or weekly with no day marked) the list stays empty
            // and FECHA_INI and FECHA_FIN keep their values. The first date can be later than
            // FECHA_INI, for example a weekly reservation starting on a day that is not marked.
            if (RESERVA_REPETICION.Count > 0)
            {
                FECHA_INI = RESERVA_REPETICION.First().FECHA;
                FECHA_FIN = RESERVA_REPETICION.Last().FECHA;
            }
        }

        /// <summary>
        /// Añade una repetición en la fecha indicada, en la sala y las horas de la reserva, pendiente de aprobar.
        /// </summary>
        public void AgregarRepeticion(DateTime fecha)
        {
            // ID_REPETICION is computed before Add, so the ids run 1, 2, 3... in insertion order.
            // FECHA drops any time part.
            RESERVA_REPETICION.Add(new RESERVA_REPETICION
            {
                ID_RESERVA = ID_RESERVA,
                ID_REPETICION = RESERVA_REPETICION.Count + 1,
                ID_SALA = ID_SALA,
                FECHA = fecha.Date,
                HORA_INI = HORA_INI,
                HORA_FIN = HORA_FIN,
                ESTADO = 'P',
                RESERVA = this
            });
        }

        /// <summary>
        /// Fechas de las repeticiones: diaria, cada INTERVALO días; semanal, los días marcados de cada INTERVALO semanas contadas
        /// desde FECHA_INI; mensual, cada INTERVALO meses, el día DIA_MES (el último del mes si no lo tiene) o el día de la semana
        /// marcado de orden ORDEN_MES. Todas desde FECHA_INI, REPETICIONES veces.
        /// </summary>
        private List<DateTime> FechasRepeticiones()
        {
            List<DateTime> fechas = new List<DateTime>();
            // REPETICIONES null means a single date; 0 or a negative value gives none. An
            // INTERVALO of 0 or less counts as 1.
            int veces = REPETICIONES ?? 1;
            int intervalo = Math.Max(INTERVALO ?? 1, 1);
            DateTime inicio = FECHA_INI.Date;
            // Any letter other than S or M, and a null one, is treated as daily. Lower case is
            // accepted.
            switch (char.ToUpper(TIPO_FRECUENCIA ?? 'D'))
            {
                case 'S':
                    bool?[] dias = DiasSemana();
                    // Weeks are 7-day blocks starting on FECHA_INI, not on Monday. Example:
                    // FECHA_INI a Wednesday, INTERVALO 2, Monday and Wednesday marked: block 0
                    // gives Wednesday (+0) and Monday (+5), and the next block starts 14 days
                    // later. The outer bound stops after REPETICIONES blocks even when no day is
                    // marked.
                    for (int semana = 0; semana < veces && fechas.Count < veces; semana++)
                        for (int dia = 0; dia < 7 && fechas.Count < veces; dia++)
                        {
                            DateTime fecha = inicio.AddDays(semana * 7 * intervalo + dia);
                            if (dias[(int)fecha.DayOfWeek] == true)
                                fechas.Add(fecha);
                        }
                    break;
                case 'M':
                    // mes always stays on the 1st, so AddMonths never clamps it and the day is
                    // recomputed for each month.
                    DateTime mes = new DateTime(inicio.Year, inicio.Month, 1);
                    // Runs up to REPETICIONES + 1 months, because the first month's date may fall
                    // before FECHA_INI and be skipped.
                    for (int i = 0; i <= veces && fechas.Count < veces; i++, mes = mes.AddMonths(intervalo))
                    {
                        // DIA_MES is capped at the month's length: DIA_MES 31 in a 30-day month
                        // gives the 30th. Without DIA_MES, the day of FECHA_INI is used.
                        DateTime fecha = ORDEN_MES == null
                            ? mes.AddDays(Math.Min(DIA_MES ?? inicio.Day, DateTime.DaysInMonth(mes.Year, mes.Month)) - 1)
                            : DiaSemanaDelMes(mes);
                        if (fecha >= inicio)
                            fechas.Add(fecha);
                    }
                    break;
                default:
                    // Example: FECHA_INI the 1st, INTERVALO 3, REPETICIONES 3 gives the 1st, the
                    // 4th and the 7th.
                    for (int i = 0; i < veces; i++)
                        fechas.Add(inicio.AddDays(i * intervalo));
                    break;
            }
            return fechas;
        }

        /// <summary>
        /// Días de la semana marcados, por DayOfWeek (domingo el 0).
        /// </summary>
        private bool?[] DiasSemana()
        {
            // The order matches the DayOfWeek values, so dias[(int)fecha.DayOfWeek] picks the
            // right flag.
            return new[] { DIAS_SEMANA_SU, DIAS_SEMANA_MO, DIAS_SEMANA_TU, DIAS_SEMANA_WE, DIAS_SEMANA_TH, DIAS_SEMANA_FR, DIAS_SEMANA_SA };
        }

        /// <summary>
        /// El día de la semana marcado (el de FECHA_INI si no hay ninguno) de orden ORDEN_MES (1 a 4; otro, el último) del mes indicado.
        /// </summary>
        private DateTime DiaSemanaDelMes(DateTime mes)
        {
            // Only the first marked day counts, scanning from Sunday.
            int marcado = Array.FindIndex(DiasSemana(), d => d == true);
            DayOfWeek dia = marcado >= 0 ? (DayOfWeek)marcado : FECHA_INI.DayOfWeek;
            // This is the first occurrence of that weekday in the month. Example: month starting
            // on Thursday (4), Monday wanted (1): (1 - 4 + 7) % 7 = 3, so the 4th.
            DateTime fecha = mes.AddDays(((int)dia - (int)mes.DayOfWeek + 7) % 7);
            // In that example ORDEN_MES 2 gives the 11th and 4 the 25th. -1, or any value outside
            // 1..4, gives the last one.
            if (ORDEN_MES >= 1 && ORDEN_MES <= 4)
                return fecha.AddDays(7 * (ORDEN_MES.Value - 1));
            // Steps forward a week at a time while still in the same month.
            while (fecha.AddDays(7).Month == mes.Month)
                fecha = fecha.AddDays(7);
            return fecha;
        }

        #endregion

        #region Validaciones

        /// <summary>
        /// Fechas (separadas por un espacio) de las repeticiones que caen en fin de semana en una sala que no se reserva en fin de
        /// semana; incluyeFinDeSemana pasa a true si hay alguna.
        /// </summary>
        public string ValidarFinesSemanaNoReservables(ref bool incluyeFinDeSemana)
        {
            StringBuilder fechas = new StringBuilder();
            foreach (RESERVA_REPETICION repeticion in RESERVA_REPETICION)
                fechas.Append(ValidarFinesSemanaNoReservables(ref incluyeFinDeSemana, repeticion));
            return fechas.ToString();
        }

        /// <summary>
        /// La fecha de la repetición (y un espacio) si cae en fin de semana y su sala no se reserva en fin de semana; si no, vacío.
        /// </summary>
        public static string ValidarFinesSemanaNoReservables(ref bool incluyeFinDeSemana, RESERVA_REPETICION repeticion)
        {
            if (!EsFinDeSemanaNoReservable(repeticion))
                return string.Empty;
            // The flag is only ever set to true, never reset, so the caller's starting value
            // stands when nothing matches. The date uses the current culture's short format.
            incluyeFinDeSemana = true;
            return repeticion.FECHA.ToShortDateString() + " ";
        }

        private static bool EsFinDeSemanaNoReservable(RESERVA_REPETICION repeticion)
        {
            // A repetition without a sala is never treated as a blocked weekend.
            return (repeticion.FECHA.DayOfWeek == DayOfWeek.Saturday || repeticion.FECHA.DayOfWeek == DayOfWeek.Sunday)
                && repeticion.SALA != null && !repeticion.SALA.RESERVABLE_FIN_DE_SEMANA;
        }

        /// <summary>
        /// Valida las repeticiones de la reserva, o solo la indicada: los límites de la sala (REPETICION_VECES repeticiones como
        /// mucho, y todas dentro de REPETICION_DIAS días) y que la sala no esté ya reservada a esas horas por otra reserva; con
        /// comprobarDatos, también los datos que necesita para grabarse. Los errores se lanzan como BusinessException.
        /// </summary>
        public bool Validar(bool comprobarDatos, RESERVA_REPETICION repeticion)
        {
            List<string> errores = new List<string>();
            // A single repetition is checked on its own; otherwise all of them are.
            List<RESERVA_REPETICION> repeticiones = repeticion == null ? RESERVA_REPETICION : new List<RESERVA_REPETICION> { repeticion };
            if (comprobarDatos)
            {
                if (ID_SALA <= 0)
                    errores.Add("Debe seleccionar la sala.");
                // DateTime.MinValue marks an unset date. An empty list also reports the missing
                // date.
                if (repeticiones.Count == 0 || repeticiones.Any(r => r.FECHA == DateTime.MinValue))
                    errores.Add("Debe indicar la fecha de la reserva.");
                // 00:00 to 00:00 counts as unset hours. The ordering message is only added when no
                // repetition lacks its hours.
                if (repeticiones.Any(r => r.HORA_INI == TimeSpan.MinValue || r.HORA_FIN == TimeSpan.MinValue || r.HORA_INI == TimeSpan.Zero && r.HORA_FIN == TimeSpan.Zero))
                    errores.Add("Debe indicar la hora de inicio y la de fin.");
                else if (repeticiones.Any(r => r.HORA_INI >= r.HORA_FIN))
                    errores.Add("La hora de inicio debe ser anterior a la hora de fin.");
                // The description and recurso types belong to the reservation, so they are only
                // checked when validating it whole.
                if (repeticion == null && string.IsNullOrWhiteSpace(DESCRIPCION))
                    errores.Add("Debe indicar la descripción de la reserva.");
                if (repeticion == null && RESERVA_TIPO_RECURSO.Any(r => r.ID_TIPO_RECURSO <= 0))
                    errores.Add("Debe seleccionar el tipo de cada recurso.");
            }

            SALA salaReserva = SALA;
            // The sala's limits apply only to the whole reservation, not to a single repetition. A
            // limit of 0 or null disables it.
            if (repeticion == null && salaReserva != null && RESERVA_REPETICION.Count > 0)
            {
                if (salaReserva.REPETICION_VECES > 0 && RESERVA_REPETICION.Count > salaReserva.REPETICION_VECES)
                    errores.Add(string.Format("La sala {0} admite como mucho {1} repeticiones.", salaReserva.DESC_SALA, salaReserva.REPETICION_VECES));
                // The span from first to last date must be less than REPETICION_DIAS. With 7,
                // Monday to Sunday (6 days) passes and Monday to the next Monday (7) fails.
                if (salaReserva.REPETICION_DIAS > 0 && (RESERVA_REPETICION.Max(r => r.FECHA) - RESERVA_REPETICION.Min(r => r.FECHA)).TotalDays >= salaReserva.REPETICION_DIAS)
                    errores.Add(string.Format("Las repeticiones en la sala {0} deben caber en {1} días.", salaReserva.DESC_SALA, salaReserva.REPETICION_DIAS));
            }

            // Repetitions with a missing sala, date or hours were already reported above and are
            // not checked for clashes.
            foreach (RESERVA_REPETICION r in repeticiones.Where(r => r.ID_SALA > 0 && r.FECHA > DateTime.MinValue && r.HORA_INI < r.HORA_FIN))
            {
                // Overlap uses strict comparisons, so back-to-back bookings (10:00-11:00 and
                // 11:00-12:00) do not clash. Cancelled (C) repetitions are ignored, and so are the
                // reservation's own rows: all of them when validating it whole (@p5 0), otherwise
                // only the one being edited.
                DataTable ocupada = AccesoDatos.Consultar("SELECT RR.HORA_INI, RR.HORA_FIN FROM RESERVA_REPETICION RR WHERE RR.ID_SALA = @p0 AND RR.FECHA = @p1"
                    + " AND RR.ESTADO <> 'C' AND RR.HORA_INI < @p3 AND RR.HORA_FIN > @p2 AND NOT (RR.ID_RESERVA = @p4 AND (@p5 = 0 OR RR.ID_REPETICION = @p5))",
                    r.ID_SALA, r.FECHA.Date, r.HORA_INI, r.HORA_FIN, ID_RESERVA, repeticion == null ? 0 : repeticion.ID_REPETICION);
                // Only the first clashing booking is named. Substring(0, 5) keeps the hh:mm of the
                // stored hours.
                if (ocupada.Rows.Count > 0)
                    errores.Add(string.Format("La sala ya está reservada el {0} de {1} a {2}.", r.FECHA.ToShortDateString(),
                        ocupada.Rows[0]["HORA_INI"].ToString().Substring(0, 5), ocupada.Rows[0]["HORA_FIN"].ToString().Substring(0, 5)));
            }

            // All messages go out together, joined as HTML lines. The method never returns false.
            if (errores.Count > 0)
                throw new BusinessException(string.Join("<br/>", errores));
            return true;
        }

        /// <summary>
        /// Una reserva en una sala de formación o especial (F, E) cuyo responsable no es el solicitante espera su aprobación.
        /// </summary>
        private bool NecesitaAprobacion(SALA salaReserva)
        {
            // The responsable's email is compared with EMAIL_SOLICITANTE case-sensitively. A sala
            // without a responsable never needs approval.
            return salaReserva != null && (salaReserva.TIPO_SALA == 'F' || salaReserva.TIPO_SALA == 'E')
                && !string.IsNullOrWhiteSpace(salaReserva.EMAIL_RESPONSABLE) && !salaReserva.EMAIL_RESPONSABLE.Equals(EMAIL_SOLICITANTE);
        }

        #endregion

        #region Grabación

        /// <summary>
        /// Graba la reserva con todas sus repeticiones, recursos y asistentes, nueva (ID_RESERVA 0) o ya existente. Las fechas de fin
        /// de semana de una sala que no se reserva en fin de semana no se reservan. Cada repetición queda pendiente de aprobar (P)
        /// si la sala lo necesita, o aceptada (A). Una reserva de Office 365 (-1) no pasa a una sala del sitio. Los errores de
        /// validación se lanzan como BusinessException.
        /// </summary>
        public void Guardar()
        {
            // Checked before anything is removed or written.
            if (ID_RESERVA == -1)
                throw new BusinessException("Está intentando traspasar una reserva de tipo 'Outlook/Teams' a una sala que no es de Outlook/Teams.");
            // Weekend dates are dropped silently; the error comes only when that leaves nothing. A
            // list that was already empty reaches Validar, which reports the missing date.
            if (RESERVA_REPETICION.RemoveAll(EsFinDeSemanaNoReservable) > 0 && RESERVA_REPETICION.Count == 0)
                throw new BusinessException("La sala no se puede reservar en fin de semana.");
            // Renumbering after the removal keeps ID_REPETICION contiguous from 1, as
            // AgregarRepeticion does.
            for (int i = 0; i < RESERVA_REPETICION.Count; i++)
                RESERVA_REPETICION[i].ID_REPETICION = i + 1;
            // Runs before any write, so a validation error leaves the database untouched. It also
            // guarantees at least one repetition, so Min and Max below do not throw.
            Validar(true, null);

            REPETICIONES = RESERVA_REPETICION.Count;
            FECHA_INI = RESERVA_REPETICION.Min(r => r.FECHA);
            FECHA_FIN = RESERVA_REPETICION.Max(r => r.FECHA);
            // The order of valores is the @p numbering of both statements. ID_RESERVA is last
            // (@p27) and is used only by the UPDATE's WHERE.
            object[] valores = { ID_SALA, FECHA_INI, FECHA_FIN, HORA_INI, HORA_FIN, DESCRIPCION, OBSERVACIONES, EMAIL_PETICIONARIO, NOMBRE_PETICIONARIO,
                EMAIL_SOLICITANTE, NOMBRE_SOLICITANTE, USUARIO_CREADOR, FECHA_CREACION, USUARIO_MODIFICACION, FECHA_MODIFICACION, TIPO_FRECUENCIA,
                REPETICIONES, INTERVALO, ORDEN_MES, DIA_MES, DIAS_SEMANA_MO, DIAS_SEMANA_TU, DIAS_SEMANA_WE, DIAS_SEMANA_TH, DIAS_SEMANA_FR,
                DIAS_SEMANA_SA, DIAS_SEMANA_SU, ID_RESERVA };
            if (ID_RESERVA == 0)
                ID_RESERVA = AccesoDatos.Insertar("INSERT INTO RESERVA (ID_SALA, FECHA_INI, FECHA_FIN, HORA_INI, HORA_FIN, DESCRIPCION, OBSERVACIONES,"
                    + " EMAIL_PETICIONARIO, NOMBRE_PETICIONARIO, EMAIL_SOLICITANTE, NOMBRE_SOLICITANTE, USUARIO_CREADOR, FECHA_CREACION, USUARIO_MODIFICACION,"
                    + " FECHA_MODIFICACION, TIPO_FRECUENCIA, REPETICIONES, INTERVALO, ORDEN_MES, DIA_MES, DIAS_SEMANA_MO, DIAS_SEMANA_TU, DIAS_SEMANA_WE,"
                    + " DIAS_SEMANA_TH, DIAS_SEMANA_FR, DIAS_SEMANA_SA, DIAS_SEMANA_SU) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10,"
                    + " @p11, @p12, @p13, @p14, @p15, @p16, @p17, @p18, @p19, @p20, @p21, @p22, @p23, @p24, @p25, @p26)", valores);
            else
            {
                AccesoDatos.Ejecutar("UPDATE RESERVA SET ID_SALA = @p0, FECHA_INI = @p1, FECHA_FIN = @p2, HORA_INI = @p3, HORA_FIN = @p4, DESCRIPCION = @p5,"
                    + " OBSERVACIONES = @p6, EMAIL_PETICIONARIO = @p7, NOMBRE_PETICIONARIO = @p8, EMAIL_SOLICITANTE = @p9, NOMBRE_SOLICITANTE = @p10,"
                    + " USUARIO_CREADOR = @p11, FECHA_CREACION = @p12, USUARIO_MODIFICACION = @p13, FECHA_MODIFICACION = @p14, TIPO_FRECUENCIA = @p15,"
                    + " REPETICIONES = @p16, INTERVALO = @p17, ORDEN_MES = @p18, DIA_MES = @p19, DIAS_SEMANA_MO = @p20, DIAS_SEMANA_TU = @p21,"
                    + " DIAS_SEMANA_WE = @p22, DIAS_SEMANA_TH = @p23, DIAS_SEMANA_FR = @p24, DIAS_SEMANA_SA = @p25, DIAS_SEMANA_SU = @p26"
                    + " WHERE ID_RESERVA = @p27", valores);
                // An update rewrites every detail row: everything hanging from the reservation is
                // deleted here and inserted again below.
                BorrarDetalle(0);
            }

            // Every repetition gets this same state, whatever state it had before.
            char estado = NecesitaAprobacion(SALA) ? 'P' : 'A';
            foreach (RESERVA_REPETICION repeticion in RESERVA_REPETICION)
            {
                repeticion.ID_RESERVA = ID_RESERVA;
                repeticion.ESTADO = estado;
                AccesoDatos.Ejecutar("INSERT INTO RESERVA_REPETICION (ID_RESERVA, ID_REPETICION, ID_SALA, FECHA, HORA_INI, HORA_FIN, ESTADO)"
                    + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", ID_RESERVA, repeticion.ID_REPETICION, repeticion.ID_SALA, repeticion.FECHA.Date,
                    repeticion.HORA_INI, repeticion.HORA_FIN, repeticion.ESTADO);
                GuardarDetalle(repeticion);
            }

            foreach (RESERVA_TIPO_RECURSO recurso in RESERVA_TIPO_RECURSO)
            {
                recurso.ID_RESERVA = ID_RESERVA;
                // With INSERT OR IGNORE, a row the table rejects as a duplicate is skipped instead
                // of failing the save.
                AccesoDatos.Ejecutar("INSERT OR IGNORE INTO RESERVA_TIPO_RECURSO (ID_RESERVA, ID_TIPO_RECURSO) VALUES (@p0, @p1)", ID_RESERVA, recurso.ID_TIPO_RECURSO);
            }

            // The convocatoria is written only if some attendee has an email. Attendees without
            // one are left out.
            if (RESERVA_CONVOCATORIA != null && RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE.Any(a => !string.IsNullOrWhiteSpace(a.EMAIL_ASISTENTE)))
            {
                RESERVA_CONVOCATORIA.ID_RESERVA = ID_RESERVA;
                // An existing ID_CONVOCATORIA is kept across saves; only a new convocatoria gets a
                // fresh Guid.
                if (string.IsNullOrEmpty(RESERVA_CONVOCATORIA.ID_CONVOCATORIA))
                    RESERVA_CONVOCATORIA.ID_CONVOCATORIA = Guid.NewGuid().ToString();
                AccesoDatos.Ejecutar("INSERT INTO RESERVA_CONVOCATORIA (ID_RESERVA, ID_CONVOCATORIA) VALUES (@p0, @p1)", ID_RESERVA, RESERVA_CONVOCATORIA.ID_CONVOCATORIA);
                foreach (RESERVA_CONVOCATORIA_ASISTENTE asistente in RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE.Where(a => !string.IsNullOrWhiteSpace(a.EMAIL_ASISTENTE)))
                {
                    asistente.ID_RESERVA = ID_RESERVA;
                    AccesoDatos.Ejecutar("INSERT INTO RESERVA_CONVOCATORIA_ASISTENTE (ID_RESERVA, EMAIL_ASISTENTE, NOMBRE_ASISTENTE) VALUES (@p0, @p1, @p2)",
                        ID_RESERVA, asistente.EMAIL_ASISTENTE.Trim(), asistente.NOMBRE_ASISTENTE);
                }
            }
        }

        /// <summary>
        /// Graba solo la repetición indicada de la reserva: su fecha, sala y horas, sus recursos y sus asistentes. No se puede llevar a
        /// un fin de semana de una sala que no se reserva en fin de semana. Los errores de validación se lanzan como BusinessException.
        /// </summary>
        public void GuardarRepeticion(RESERVA_REPETICION repeticion)
        {
            // Checked before Validar, so this message comes on its own.
            if (EsFinDeSemanaNoReservable(repeticion))
                throw new BusinessException("La sala no se puede reservar en fin de semana.");
            Validar(true, repeticion);

            // Uses the repetition's own sala, which can differ from the reservation's.
            repeticion.ESTADO = NecesitaAprobacion(repeticion.SALA) ? 'P' : 'A';
            AccesoDatos.Ejecutar("UPDATE RESERVA_REPETICION SET ID_SALA = @p0, FECHA = @p1, HORA_INI = @p2, HORA_FIN = @p3, ESTADO = @p4"
                + " WHERE ID_RESERVA = @p5 AND ID_REPETICION = @p6", repeticion.ID_SALA, repeticion.FECHA.Date, repeticion.HORA_INI, repeticion.HORA_FIN,
                repeticion.ESTADO, ID_RESERVA, repeticion.ID_REPETICION);
            // The repetition's recursos and asistentes are replaced wholesale.
            BorrarDetalle(repeticion.ID_REPETICION);
            GuardarDetalle(repeticion);
            // Moving the date can change the reservation's first or last date.
            ActualizarFechas();
        }

        /// <summary>
        /// Elimina la reserva con sus repeticiones, recursos y convocatoria.
        /// </summary>
        public void Borrar()
        {
            // The detail goes first, then the reservation row.
            BorrarDetalle(0);
            AccesoDatos.Ejecutar("DELETE FROM RESERVA WHERE ID_RESERVA = @p0", ID_RESERVA);
        }

        /// <summary>
        /// Elimina la repetición indicada de la reserva; si era la última, elimina la reserva.
        /// </summary>
        public void BorrarRepeticion(RESERVA_REPETICION repeticion)
        {
            BorrarDetalle(repeticion.ID_REPETICION);
            AccesoDatos.Ejecutar("DELETE FROM RESERVA_REPETICION WHERE ID_RESERVA = @p0 AND ID_REPETICION = @p1", ID_RESERVA, repeticion.ID_REPETICION);
            // Counted after the delete. When none remain the reservation itself is removed, so
            // ActualizarFechas never runs on an empty set.
            if (Convert.ToInt32(AccesoDatos.Escalar("SELECT COUNT(*) FROM RESERVA_REPETICION WHERE ID_RESERVA = @p0", ID_RESERVA)) == 0)
                Borrar();
            else
                ActualizarFechas();
        }

        /// <summary>
        /// Recursos y asistentes de la repetición.
        /// </summary>
        private void GuardarDetalle(RESERVA_REPETICION repeticion)
        {
            // Recursos without a type are skipped, as are asistentes without an email; emails are
            // trimmed.
            foreach (RESERVA_REPETICION_TIPO_RECURSO recurso in repeticion.RESERVA_REPETICION_TIPO_RECURSO.Where(r => r.ID_TIPO_RECURSO > 0))
                AccesoDatos.Ejecutar("INSERT OR IGNORE INTO RESERVA_REPETICION_TIPO_RECURSO (ID_RESERVA, ID_REPETICION, ID_TIPO_RECURSO, GESTIONADO)"
                    + " VALUES (@p0, @p1, @p2, @p3)", ID_RESERVA, repeticion.ID_REPETICION, recurso.ID_TIPO_RECURSO, recurso.GESTIONADO);
            foreach (RESERVA_REPETICION_CONVOCATORIA_ASISTENTE asistente in repeticion.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE.Where(a => !string.IsNullOrWhiteSpace(a.EMAIL_ASISTENTE)))
                AccesoDatos.Ejecutar("INSERT INTO RESERVA_REPETICION_CONVOCATORIA_ASISTENTE (ID_RESERVA, ID_REPETICION, EMAIL_ASISTENTE, NOMBRE_ASISTENTE)"
                    + " VALUES (@p0, @p1, @p2, @p3)", ID_RESERVA, repeticion.ID_REPETICION, asistente.EMAIL_ASISTENTE.Trim(), asistente.NOMBRE_ASISTENTE);
        }

        /// <summary>
        /// Borra los recursos y asistentes de la repetición indicada; con 0, los de la reserva entera, con sus repeticiones y su convocatoria.
        /// </summary>
        private void BorrarDetalle(int idRepeticion)
        {
            // The table names are fixed literals. With idRepeticion 0, the @p1 = 0 test matches
            // every repetition.
            foreach (string tabla in new[] { "RESERVA_REPETICION_TIPO_RECURSO", "RESERVA_REPETICION_CONVOCATORIA_ASISTENTE" })
                AccesoDatos.Ejecutar("DELETE FROM " + tabla + " WHERE ID_RESERVA = @p0 AND (@p1 = 0 OR ID_REPETICION = @p1)", ID_RESERVA, idRepeticion);
            // Rows are removed before the rows they belong to: repetition detail, then
            // repetitions; attendees, then the convocatoria.
            if (idRepeticion == 0)
                foreach (string tabla in new[] { "RESERVA_REPETICION", "RESERVA_TIPO_RECURSO", "RESERVA_CONVOCATORIA_ASISTENTE", "RESERVA_CONVOCATORIA" })
                    AccesoDatos.Ejecutar("DELETE FROM " + tabla + " WHERE ID_RESERVA = @p0", ID_RESERVA);
        }

        /// <summary>
        /// Fechas de inicio y fin y número de repeticiones de la reserva según las repeticiones que le quedan.
        /// </summary>
        private void ActualizarFechas()
        {
            // Recomputed in SQL from the rows left in the database, not from the in-memory list.
            AccesoDatos.Ejecutar("UPDATE RESERVA SET FECHA_INI = (SELECT MIN(FECHA) FROM RESERVA_REPETICION WHERE ID_RESERVA = @p0),"
                + " FECHA_FIN = (SELECT MAX(FECHA) FROM RESERVA_REPETICION WHERE ID_RESERVA = @p0),"
                + " REPETICIONES = (SELECT COUNT(*) FROM RESERVA_REPETICION WHERE ID_RESERVA = @p0) WHERE ID_RESERVA = @p0", ID_RESERVA);
        }

        #endregion
    }
}
