namespace RALVAVEX.GRSalas.BC
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Linq;
    using System.Linq;
    using System.Linq.Dynamic.Core;
    using Ralsara.ExceptionManagement;
    using RALVAVEX.DTO;
    using RALVAVEX.GraphService;

    /// <summary>
    /// Sala de un edificio (tabla SALA), con los tipos de recurso que ofrece (SALA_TIPO_RECURSO). TIPO_SALA es una letra:
    /// N normal, F formación, E especial (estas dos con un responsable que aprueba las reservas). Una sala con CUENTA_OFFICE
    /// es un buzón de sala de Office 365.
    /// </summary>
    [Serializable]
    public partial class SALA
    {
        #region Propiedades

        public int ID_SALA { get; set; }
        public int ID_EDIFICIO { get; set; }
        public string DESC_SALA { get; set; }
        public string UBICACION { get; set; }
        public char TIPO_SALA { get; set; }
        public bool RESERVABLE { get; set; }
        public bool RESERVABLE_FIN_DE_SEMANA { get; set; }
        public bool AUDIOVISUAL { get; set; }
        public bool VIDEOCONFERENCIA { get; set; }
        public string EMAIL_RESPONSABLE { get; set; }
        public int CAPACIDAD { get; set; }
        public string OBSERVACIONES { get; set; }
        public int? REPETICION_DIAS { get; set; }
        public int? REPETICION_VECES { get; set; }
        public Binary IMAGEN { get; set; }
        public string CUENTA_OFFICE { get; set; }
        public string LOGIN_CUENTA { get; set; }
        public string PASS_CUENTA { get; set; }
        public string PASS_CUENTA2 { get; set; }
        public bool BAJA { get; set; }

        private EDIFICIO edificio;

        /// <summary>
        /// Edificio de la sala: se carga al leerlo; al asignarlo cambia ID_EDIFICIO.
        /// </summary>
        public EDIFICIO EDIFICIO
        {
            get
            {
                // Reloads whenever ID_EDIFICIO no longer matches the cached edificio, so changing
                // ID_EDIFICIO directly also switches the object. With 0 or less nothing is loaded.
                if (ID_EDIFICIO > 0 && (edificio == null || edificio.ID_EDIFICIO != ID_EDIFICIO))
                    edificio = new EDIFICIO(ID_EDIFICIO);
                return edificio;
            }
            set
            {
                edificio = value;
                // Keeps ID_EDIFICIO, which Guardar writes, in step with the object.
                ID_EDIFICIO = value == null ? 0 : value.ID_EDIFICIO;
            }
        }

        /// <summary>
        /// Tipos de recurso que ofrece la sala, cada uno con el correo de su responsable.
        /// </summary>
        public List<SALA_TIPO_RECURSO> SALA_TIPO_RECURSO { get; set; }

        /// <summary>
        /// Reservas, repeticiones y preferencias de la sala: las páginas las copian de una sala a otra; la sala no las carga.
        /// </summary>
        public List<RESERVA> RESERVA { get; set; }
        public List<RESERVA_REPETICION> RESERVA_REPETICION { get; set; }
        public List<PREFERENCIAS> PREFERENCIAS { get; set; }

        #endregion

        #region Constructores

        public SALA()
        {
            // Never null after construction, so Guardar's checks on SALA_TIPO_RECURSO can run on a
            // new sala.
            SALA_TIPO_RECURSO = new List<SALA_TIPO_RECURSO>();
        }

        public SALA(int id) : this()
        {
            Obtener(id);
        }

        #endregion

        #region Consultas

        /// <summary>
        /// Carga en la sala la que tiene el id indicado.
        /// </summary>
        public void Obtener(int id)
        {
            AccesoDatos.Cargar(this, "SELECT * FROM SALA WHERE ID_SALA = @p0", id);
            SALA_TIPO_RECURSO = AccesoDatos.Listar<SALA_TIPO_RECURSO>("SELECT * FROM SALA_TIPO_RECURSO WHERE ID_SALA = @p0 ORDER BY ID_TIPO_RECURSO", id);
        }

        /// <summary>
        /// Carga en la sala la que tiene el nombre indicado.
        /// </summary>
        public void Obtener(string nombre)
        {
            AccesoDatos.Cargar(this, "SELECT * FROM SALA WHERE DESC_SALA = @p0", nombre);
            // The recursos query uses the ID_SALA that Cargar has just read, so it has to come
            // second.
            SALA_TIPO_RECURSO = AccesoDatos.Listar<SALA_TIPO_RECURSO>("SELECT * FROM SALA_TIPO_RECURSO WHERE ID_SALA = @p0 ORDER BY ID_TIPO_RECURSO", ID_SALA);
        }

        /// <summary>
        /// Salas reservables del edificio (con videoconferencia o medios audiovisuales si se piden a true), por nombre, cada una con
        /// las horas en que está ocupada en la fecha indicada y quién la ha pedido, sin contar la reserva que se está editando (toda,
        /// o solo su repetición idRepeticion si no es 0). Las horas de las salas de Office 365 (con CUENTA_OFFICE) son además las
        /// de los eventos del calendario de su buzón de sala, con su organizador.
        /// </summary>
        public static List<RETURN_SALAS_RESERVA> ListarSalasDisponibles(ConfiguracionGraphDTO configuracionGraph, int idEdificio, DateTime fecha, int idReserva,
            int idRepeticion, bool? videoconferencia, bool? audiovisual)
        {
            // A null videoconferencia or audiovisual means no filter on that column; true or false
            // must match exactly.
            List<RETURN_SALAS_RESERVA> salas = AccesoDatos.Listar<RETURN_SALAS_RESERVA>("SELECT ID_SALA AS Codigo, DESC_SALA AS Descripcion, CAPACIDAD AS Capacidad"
                + " FROM SALA WHERE ID_EDIFICIO = @p0 AND BAJA = 0 AND RESERVABLE = 1 AND (@p1 IS NULL OR VIDEOCONFERENCIA = @p1)"
                + " AND (@p2 IS NULL OR AUDIOVISUAL = @p2) ORDER BY DESC_SALA", idEdificio, videoconferencia, audiovisual);
            // One query covers every sala of the building and is split per sala below. Cancelled
            // (C) repetitions are left out. So is the reservation being edited: all of it with
            // idRepeticion 0, otherwise only that repetition. Sorted by start time, so each sala's
            // hours come in order.
            DataTable ocupadas = AccesoDatos.Consultar("SELECT RR.ID_SALA, RR.HORA_INI, RR.HORA_FIN, COALESCE(R.NOMBRE_SOLICITANTE, R.EMAIL_SOLICITANTE, '') AS SOLICITANTE"
                + " FROM RESERVA_REPETICION RR JOIN RESERVA R ON R.ID_RESERVA = RR.ID_RESERVA JOIN SALA S ON S.ID_SALA = RR.ID_SALA"
                + " WHERE S.ID_EDIFICIO = @p0 AND RR.FECHA = @p1 AND RR.ESTADO <> 'C' AND NOT (RR.ID_RESERVA = @p2 AND (@p3 = 0 OR RR.ID_REPETICION = @p3))"
                + " ORDER BY RR.HORA_INI", idEdificio, fecha.Date, idReserva, idRepeticion);
            foreach (RETURN_SALAS_RESERVA sala in salas)
                sala.Horas = ocupadas.Rows.Cast<DataRow>().Where(f => f["ID_SALA"].ToString() == sala.Codigo)
                    .Select(f => new RETURN_SALAS_RESERVA.HORAS_SALAS_RESERVA
                    {
                        Hora_Ini = f["HORA_INI"].ToString().Substring(0, 5),
                        Hora_Fin = f["HORA_FIN"].ToString().Substring(0, 5),
                        Solicitante = f["SOLICITANTE"].ToString()
                    }).ToList();
            // Only salas already in the list get Office hours, so a sala that is de baja or not
            // reservable is skipped even if it has an account. Graph is called once per such sala
            // and waited on synchronously; an error from it is not caught here. Hours are
            // re-sorted as text, which works because both sources give zero-padded hh:mm, so
            // "09:30" comes before "10:00".
            foreach (DataRow cuenta in AccesoDatos.Consultar("SELECT ID_SALA, CUENTA_OFFICE FROM SALA WHERE ID_EDIFICIO = @p0 AND CUENTA_OFFICE <> ''", idEdificio).Rows)
                foreach (RETURN_SALAS_RESERVA sala in salas.Where(s => s.Codigo == cuenta["ID_SALA"].ToString()))
                    sala.Horas = sala.Horas.Concat(new ClienteGraph(configuracionGraph).ListarHorasOcupadas(cuenta["CUENTA_OFFICE"].ToString(), fecha)
                        .GetAwaiter().GetResult().Select(h => new RETURN_SALAS_RESERVA.HORAS_SALAS_RESERVA
                        {
                            Hora_Ini = h.HoraInicio.ToString(@"hh\:mm"),
                            Hora_Fin = h.HoraFin.ToString(@"hh\:mm"),
                            Solicitante = h.Email_Solicitante
                        })).OrderBy(h => h.Hora_Ini).ToList();
            return salas;
        }

        /// <summary>
        /// Las salas reservables del edificio con sus horas ocupadas en la fecha indicada, una fila por reserva (una sin horas si está
        /// libre): Codigo, Descripcion, HoraIni, MinIni, HoraFin, MinFin y Solicitante.
        /// </summary>
        public static IQueryable ListarSalasDisponibles(int idEdificio, DateTime fecha)
        {
            RETURN_SALAS_RESERVA.HORAS_SALAS_RESERVA libre = new RETURN_SALAS_RESERVA.HORAS_SALAS_RESERVA { Hora_Ini = string.Empty, Hora_Fin = string.Empty, Solicitante = string.Empty };
            // DefaultIfEmpty gives a free sala a single row with empty hours. Split on ':' turns
            // "09:30" into "09" and "30"; on the empty text both parts are empty.
            return ListaConsulta.Crear(from s in ListarSalasDisponibles(ConfiguracionGraphDTO.LeerAppSettings(), idEdificio, fecha, 0, 0, null, null)
                                       from h in s.Horas.DefaultIfEmpty(libre)
                                       select new
                                       {
                                           s.Codigo,
                                           s.Descripcion,
                                           HoraIni = h.Hora_Ini.Split(':')[0],
                                           MinIni = h.Hora_Ini.Split(':').Last(),
                                           HoraFin = h.Hora_Fin.Split(':')[0],
                                           MinFin = h.Hora_Fin.Split(':').Last(),
                                           h.Solicitante
                                       });
        }

        /// <summary>
        /// Listado de la búsqueda de salas (Codigo, Descripcion, Edificio, IdPais, TipoSala, Capacidad): salas cuyo nombre contiene
        /// el indicado, de baja o no, y con los filtros indicados (null: todos); idTipoRecurso, las que ofrecen ese tipo de recurso;
        /// audio o video a true, las que tienen medios audiovisuales o videoconferencia. Ordenado por la columna y el sentido
        /// indicados ("Descripcion", "Capacidad desc", ...).
        /// </summary>
        public static IQueryable Listar(string nombre, int? idPais, int? idEdificio, char? tipoSala, int? idTipoRecurso, bool baja, bool? audio, bool? video, string ordenadoPor)
        {
            // || is SQLite concatenation, so an empty or null nombre matches every sala. baja is
            // matched exactly: false lists only active salas, true only those de baja. ordenadoPor
            // is parsed by System.Linq.Dynamic.Core after the rows are loaded, so it must name
            // properties of SalaBusquedaDTO.
            return new ListaConsulta<SalaBusquedaDTO>(AccesoDatos.Listar<SalaBusquedaDTO>(
                "SELECT S.ID_SALA AS Codigo, S.DESC_SALA AS Descripcion, E.DESC_EDIFICIO AS Edificio, E.ID_PAIS AS IdPais, S.TIPO_SALA AS TipoSala,"
                + " S.CAPACIDAD AS Capacidad FROM SALA S JOIN EDIFICIO E ON E.ID_EDIFICIO = S.ID_EDIFICIO"
                + " WHERE S.BAJA = @p0 AND S.DESC_SALA LIKE '%' || @p1 || '%' AND (@p2 IS NULL OR E.ID_PAIS = @p2) AND (@p3 IS NULL OR S.ID_EDIFICIO = @p3)"
                + " AND (@p4 IS NULL OR S.TIPO_SALA = @p4) AND (@p5 IS NULL OR S.ID_SALA IN (SELECT ID_SALA FROM SALA_TIPO_RECURSO WHERE ID_TIPO_RECURSO = @p5))"
                + " AND (@p6 IS NULL OR S.AUDIOVISUAL = @p6) AND (@p7 IS NULL OR S.VIDEOCONFERENCIA = @p7)",
                baja, (nombre ?? string.Empty).Trim(), idPais, idEdificio, tipoSala, idTipoRecurso, audio, video)
                .AsQueryable().OrderBy(ordenadoPor));
        }

        /// <summary>
        /// Indica si alguna reserva, o alguna repetición de una reserva, usa la sala.
        /// </summary>
        public bool ExisteRelaciones()
        {
            // Both tables count, because a repetition can be in a sala different from its
            // reservation's.
            return Convert.ToInt32(AccesoDatos.Escalar("SELECT (SELECT COUNT(*) FROM RESERVA WHERE ID_SALA = @p0)"
                + " + (SELECT COUNT(*) FROM RESERVA_REPETICION WHERE ID_SALA = @p0)", ID_SALA)) > 0;
        }

        /// <summary>
        /// Cuentas de Office 365 (buzones de sala) de las salas que no están de baja.
        /// </summary>
        public static List<string> ListarEmailSalas365()
        {
            return AccesoDatos.Consultar("SELECT DISTINCT CUENTA_OFFICE FROM SALA WHERE BAJA = 0 AND CUENTA_OFFICE <> '' ORDER BY 1").Rows
                .Cast<DataRow>().Select(f => f[0].ToString()).ToList();
        }

        /// <summary>
        /// La sala del sitio con la cuenta de Office 365 indicada (la que no está de baja, si hay varias); vacía si no hay ninguna.
        /// </summary>
        public static SALA SalaDeCuenta(string cuentaOffice)
        {
            SALA sala = new SALA();
            // COLLATE NOCASE matches the account regardless of case. ORDER BY BAJA puts a sala not
            // de baja (0) first.
            AccesoDatos.Cargar(sala, "SELECT * FROM SALA WHERE CUENTA_OFFICE = @p0 COLLATE NOCASE ORDER BY BAJA", cuentaOffice);
            return sala;
        }

        /// <summary>
        /// Datos de la sala de Office 365 con la cuenta (buzón) indicada: nombre, capacidad, audio y video. Sin NombreSala si no
        /// existe; con MensajeError si Office 365 ha fallado.
        /// </summary>
        public InfoSalaDTO RecuperaInfoSala(string cuentaOffice)
        {
            try
            {
                InfoSalaDTO info = new ClienteGraph(ConfiguracionGraphDTO.LeerAppSettings()).RecuperarSala(cuentaOffice).GetAwaiter().GetResult();
                // A null answer from Graph becomes an empty DTO, and any exception becomes
                // MensajeError, so callers check fields instead of catching.
                return info ?? new InfoSalaDTO();
            }
            catch (Exception ex)
            {
                return new InfoSalaDTO { MensajeError = ex.Message };
            }
        }

        #endregion

        #region Grabación

        /// <summary>
        /// Valida la sala y sus recursos y la inserta (ID_SALA 0) o la actualiza, con sus recursos. Los errores de validación se
        /// lanzan como BusinessException.
        /// </summary>
        public void Guardar()
        {
            List<string> errores = new List<string>();
            if (string.IsNullOrWhiteSpace(DESC_SALA))
                errores.Add("El nombre de la sala es obligatorio.");
            if (ID_EDIFICIO <= 0)
                errores.Add("Debe seleccionar el edificio de la sala.");
            // '\0' is the default char, meaning no type was chosen. Any type other than N, not
            // only F and E, requires EMAIL_RESPONSABLE.
            if (TIPO_SALA == '\0')
                errores.Add("Debe seleccionar el tipo de sala.");
            else if (TIPO_SALA != 'N' && string.IsNullOrWhiteSpace(EMAIL_RESPONSABLE))
                errores.Add("Las salas de formación y especiales necesitan el correo del responsable que aprueba sus reservas.");
            if (SALA_TIPO_RECURSO.Any(r => r.ID_TIPO_RECURSO <= 0))
                errores.Add("Debe seleccionar el tipo de recurso de cada recurso de la sala.");
            if (SALA_TIPO_RECURSO.Any(r => string.IsNullOrWhiteSpace(r.EMAIL_RESPONSABLE)))
                errores.Add("Debe indicar el correo del responsable de cada recurso de la sala.");
            // Recursos without a type are left out here, since they were reported above.
            if (SALA_TIPO_RECURSO.Where(r => r.ID_TIPO_RECURSO > 0).GroupBy(r => r.ID_TIPO_RECURSO).Any(g => g.Count() > 1))
                errores.Add("Un tipo de recurso no puede estar dos veces en la sala.");
            // Throws before any write, so the sala and its recursos stay as they were.
            if (errores.Count > 0)
                throw new BusinessException(string.Join("<br/>", errores));

            // The order of valores is the @p numbering. ID_SALA is last (@p19) and is used only by
            // the UPDATE's WHERE. DESC_SALA is known to be non-empty here, so Trim does not meet
            // null.
            object[] valores = { ID_EDIFICIO, DESC_SALA.Trim(), UBICACION, TIPO_SALA, RESERVABLE, RESERVABLE_FIN_DE_SEMANA, AUDIOVISUAL, VIDEOCONFERENCIA,
                EMAIL_RESPONSABLE, CAPACIDAD, OBSERVACIONES, REPETICION_DIAS, REPETICION_VECES, IMAGEN, CUENTA_OFFICE, LOGIN_CUENTA, PASS_CUENTA,
                PASS_CUENTA2, BAJA, ID_SALA };
            if (ID_SALA == 0)
                ID_SALA = AccesoDatos.Insertar("INSERT INTO SALA (ID_EDIFICIO, DESC_SALA, UBICACION, TIPO_SALA, RESERVABLE, RESERVABLE_FIN_DE_SEMANA,"
                    + " AUDIOVISUAL, VIDEOCONFERENCIA, EMAIL_RESPONSABLE, CAPACIDAD, OBSERVACIONES, REPETICION_DIAS, REPETICION_VECES, IMAGEN, CUENTA_OFFICE,"
                    + " LOGIN_CUENTA, PASS_CUENTA, PASS_CUENTA2, BAJA) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14,"
                    + " @p15, @p16, @p17, @p18)", valores);
            else
                AccesoDatos.Ejecutar("UPDATE SALA SET ID_EDIFICIO = @p0, DESC_SALA = @p1, UBICACION = @p2, TIPO_SALA = @p3, RESERVABLE = @p4,"
                    + " RESERVABLE_FIN_DE_SEMANA = @p5, AUDIOVISUAL = @p6, VIDEOCONFERENCIA = @p7, EMAIL_RESPONSABLE = @p8, CAPACIDAD = @p9,"
                    + " OBSERVACIONES = @p10, REPETICION_DIAS = @p11, REPETICION_VECES = @p12, IMAGEN = @p13, CUENTA_OFFICE = @p14, LOGIN_CUENTA = @p15,"
                    + " PASS_CUENTA = @p16, PASS_CUENTA2 = @p17, BAJA = @p18 WHERE ID_SALA = @p19", valores);

            // Recursos are replaced wholesale on every save. EMAIL_RESPONSABLE was validated
            // above, so Trim does not meet null.
            AccesoDatos.Ejecutar("DELETE FROM SALA_TIPO_RECURSO WHERE ID_SALA = @p0", ID_SALA);
            foreach (SALA_TIPO_RECURSO recurso in SALA_TIPO_RECURSO)
            {
                recurso.ID_SALA = ID_SALA;
                AccesoDatos.Ejecutar("INSERT INTO SALA_TIPO_RECURSO (ID_SALA, ID_TIPO_RECURSO, EMAIL_RESPONSABLE) VALUES (@p0, @p1, @p2)",
                    ID_SALA, recurso.ID_TIPO_RECURSO, recurso.EMAIL_RESPONSABLE.Trim());
            }
        }

        /// <summary>
        /// Elimina la sala con sus recursos; si alguna reserva la usa, la da de baja y conserva sus reservas.
        /// </summary>
        public void Borrar()
        {
            // A sala in use is only marked de baja, both in the database and in this object, and
            // it keeps its recursos.
            if (ExisteRelaciones())
            {
                AccesoDatos.Ejecutar("UPDATE SALA SET BAJA = 1 WHERE ID_SALA = @p0", ID_SALA);
                BAJA = true;
                return;
            }
            // Recursos are removed before the sala row they belong to.
            AccesoDatos.Ejecutar("DELETE FROM SALA_TIPO_RECURSO WHERE ID_SALA = @p0", ID_SALA);
            AccesoDatos.Ejecutar("DELETE FROM SALA WHERE ID_SALA = @p0", ID_SALA);
        }

        #endregion

        #region Preferencias y reservas

        /// <summary>
        /// Países de la lista indicada (los de los datos maestros) que tienen alguna sala en alguno de sus edificios (sin contar las
        /// salas ni los edificios de baja); null si no se indica la lista.
        /// </summary>
        public static List<WSRalvavexBuscador.WsPais> ListarPaisesConSalas(WSRalvavexBuscador.WsPais[] paises)
        {
            // A null list gives null, not an empty list.
            if (paises == null)
                return null;
            // Edificios and salas that are de baja do not count.
            List<int> conSalas = AccesoDatos.Consultar("SELECT DISTINCT E.ID_PAIS FROM EDIFICIO E JOIN SALA S ON S.ID_EDIFICIO = E.ID_EDIFICIO"
                + " WHERE E.BAJA = 0 AND S.BAJA = 0").Rows.Cast<System.Data.DataRow>().Select(f => Convert.ToInt32(f[0])).ToList();
            return paises.Where(p => conSalas.Contains(p.ID_PAIS)).ToList();
        }

        /// <summary>
        /// Salas (no dadas de baja) del edificio indicado, por nombre; videoconferencia o audiovisual a true, solo las que los tienen.
        /// </summary>
        public static List<SALA> ListarSalasEdificio(int idEdificio, bool? videoconferencia, bool? audiovisual)
        {
            return AccesoDatos.Listar<SALA>("SELECT * FROM SALA WHERE ID_EDIFICIO = @p0 AND BAJA = 0 AND (@p1 IS NULL OR VIDEOCONFERENCIA = @p1)"
                + " AND (@p2 IS NULL OR AUDIOVISUAL = @p2) ORDER BY DESC_SALA", idEdificio, videoconferencia, audiovisual);
        }

        #endregion

        #region Salas disponibles

        /// <summary>
        /// Sala de la lista de salas disponibles para reservar: Codigo (el ID_SALA), Descripcion, Capacidad y sus horas ocupadas.
        /// </summary>
        [Serializable]
        public class RETURN_SALAS_RESERVA
        {
            public string Codigo { get; set; }
            public string Descripcion { get; set; }
            public int Capacidad { get; set; }
            public List<HORAS_SALAS_RESERVA> Horas { get; set; }

            /// <summary>
            /// Horas (hh:mm) en que la sala está ocupada por una reserva, y quién la ha pedido.
            /// </summary>
            [Serializable]
            public class HORAS_SALAS_RESERVA
            {
                public string Hora_Ini { get; set; }
                public string Hora_Fin { get; set; }
                public string Solicitante { get; set; }
            }
        }

        #endregion
    }

    /// <summary>
    /// Fila de la búsqueda de salas.
    /// </summary>
    [Serializable]
    public class SalaBusquedaDTO
    {
        public int Codigo { get; set; }
        public string Descripcion { get; set; }
        public string Edificio { get; set; }
        public int IdPais { get; set; }
        public string TipoSala { get; set; }
        public int Capacidad { get; set; }
    }
}
