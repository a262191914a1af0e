/*
 * Booking tests at two levels. The page tests log in as a fixed user, drive Reserva.aspx,
 * SeleccionarSala, its copy and Periodicidad with form posts and named postback events, then check
 * the stored RESERVA and RESERVA_REPETICION rows. The rule tests create rows through AccesoDatos
 * and call RESERVA and SALA methods directly for repetition dates, room limits, weekends,
 * overlaps, approval states and available rooms. Formulario rebuilds the form from the last
 * returned HTML, so each postback carries the page's current values plus the given overrides, and
 * Enviar, Evento, Boton and Periodicidad build on it. The constructor makes sure the user exists.
 */
namespace GRSalas.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using Ralsara.ExceptionManagement;
    using RALVAVEX.GRSalas.BC;
    using Xunit;
    using static GRSalas.Tests.Navegador;

    /// <summary>
    /// Reservas: nueva, sala elegida en SeleccionarSala, series de Periodicidad, cambios y bajas de la reserva y de una repetición,
    /// y sus mensajes, a través de las páginas; y las reglas de RESERVA y de las salas disponibles.
    /// </summary>
    [Collection("Sitio")]
    public partial class PruebasReserva : IClassFixture<BaseDatos>
    {
        /// <summary>
        /// Email the page tests log in with, also stored as EMAIL_PETICIONARIO on the bookings that
        /// Reserva seeds.
        /// </summary>
        private const string Usuario = "reservas.prueba@ralvavex.es";
        private readonly Sitio sitio;

        public PruebasReserva(Sitio sitio, BaseDatos baseDatos)
        {
            this.sitio = sitio;
            // This runs before each test because xUnit creates a new instance per test. NOT EXISTS
            // keeps a single USUARIO row.
            sitio.Sql("INSERT INTO USUARIO (NOMBRE, APELLIDO1, EMAIL) SELECT 'Reservas', 'Prueba', '" + Usuario + "' WHERE NOT EXISTS"
                + " (SELECT 1 FROM USUARIO WHERE EMAIL = '" + Usuario + "')");
        }

        #region Ayudas

        private int Edificio()
        {
            sitio.Sql(string.Format("INSERT INTO EDIFICIO (DESC_EDIFICIO, ID_PAIS, ID_TIME_ZONE) VALUES ('{0}', 1, 1)", Sitio.Unico("Edificio")));
            // The new building's id is taken as the highest id in the table, so this relies on no
            // other building being inserted in between.
            return int.Parse(sitio.Filas("SELECT MAX(ID_EDIFICIO) FROM EDIFICIO")[0]);
        }

        private int Sala(int edificio, string nombre, string tipo = "N", string responsable = null)
        {
            // A null responsible is written as SQL NULL, and any other value is quoted.
            sitio.Sql(string.Format("INSERT INTO SALA (ID_EDIFICIO, DESC_SALA, TIPO_SALA, CAPACIDAD, EMAIL_RESPONSABLE) VALUES ({0}, '{1}', '{2}', 10, {3})",
                edificio, nombre, tipo, responsable == null ? "NULL" : "'" + responsable + "'"));
            return int.Parse(sitio.Filas("SELECT MAX(ID_SALA) FROM SALA")[0]);
        }

        /// <summary>
        /// Reserva de Luis Martín en la sala, desde la fecha indicada, un día tras otro tantas veces como se indique.
        /// </summary>
        private int Reserva(int sala, string fecha, string inicio, string fin, int veces = 1)
        {
            // With veces = 3 from day D, the booking runs from D to D+2 with REPETICIONES 3 and
            // daily interval 1, and three repetitions numbered 1 to 3 are inserted on D, D+1 and
            // D+2, each with the same hours and ESTADO 'A'.
            DateTime dia = DateTime.Parse(fecha);
            sitio.Sql(string.Format("INSERT INTO RESERVA (ID_SALA, FECHA_INI, FECHA_FIN, HORA_INI, HORA_FIN, DESCRIPCION, EMAIL_PETICIONARIO, EMAIL_SOLICITANTE,"
                + " NOMBRE_SOLICITANTE, TIPO_FRECUENCIA, REPETICIONES, INTERVALO) VALUES ({0}, '{1:yyyy-MM-dd} 00:00:00', '{2:yyyy-MM-dd} 00:00:00', '{3}:00', '{4}:00',"
                + " 'Reunión', '{5}', 'luis.martin@ralvavex.es', 'Luis Martín', 'D', {6}, 1)", sala, dia, dia.AddDays(veces - 1), inicio, fin, Usuario, veces));
            int id = int.Parse(sitio.Filas("SELECT MAX(ID_RESERVA) FROM RESERVA")[0]);
            for (int i = 0; i < veces; i++)
                sitio.Sql(string.Format("INSERT INTO RESERVA_REPETICION VALUES ({0}, {1}, {2}, '{3:yyyy-MM-dd} 00:00:00', '{4}:00', '{5}:00', 'A')",
                    id, i + 1, sala, dia.AddDays(i), inicio, fin));
            return id;
        }

        private static Navegador Entrar()
        {
            // Logs in through PruebasDefault.Entrar with this class's user.
            return PruebasDefault.Entrar(Usuario);
        }

        private static Pagina Abrir(Navegador navegador, int reserva, int repeticion = 0)
        {
            // Tests pass 0 to open the booking as a whole and a repetition number to open only
            // that repetition.
            return PruebasDefault.Abrir(navegador, reserva, repeticion);
        }

        /// <summary>
        /// Campos del formulario como los envía el navegador (cajas de texto, casillas marcadas y opciones elegidas), con los indicados.
        /// </summary>
        internal static Dictionary<string, string> Formulario(Pagina pagina, params string[] pares)
        {
            Dictionary<string, string> campos = new Dictionary<string, string>();
            // Text inputs are always sent. Checkboxes and radios are sent only if "checked"
            // appears anywhere in their tag, and a checked box without a value sends "on".
            foreach (Match input in Regex.Matches(pagina.Html, "<input[^>]*type=\"(text|checkbox|radio)\"[^>]*>"))
                if (input.Groups[1].Value == "text" || input.Value.Contains("checked"))
                {
                    Match valor = Regex.Match(input.Value, "value=\"([^\"]*)\"");
                    campos[WebUtility.HtmlDecode(Regex.Match(input.Value, "name=\"([^\"]*)\"").Groups[1].Value)] =
                        valor.Success ? WebUtility.HtmlDecode(valor.Groups[1].Value) : input.Groups[1].Value == "text" ? "" : "on";
                }
            // Each select sends its chosen option, or its first option when none is marked
            // selected, read by Seleccion.
            foreach (Match select in Regex.Matches(pagina.Html, "<select name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
                campos[WebUtility.HtmlDecode(select.Groups[1].Value)] = Seleccion(select.Groups[2].Value);
            // Overrides are paired as name, value with the content prefix added: ("cboSala", "7")
            // sets C + "cboSala" to "7". An odd number of items makes the last pair index past the
            // array.
            for (int i = 0; i < pares.Length; i += 2)
                campos[C + pares[i]] = pares[i + 1];
            return campos;
        }

        private static string Seleccion(string opciones)
        {
            // This relies on selected preceding value in the option tag, falls back to the first
            // value, and returns "" for a select with no options.
            Match opcion = Regex.Match(opciones, "selected=\"selected\" value=\"([^\"]*)\"");
            return WebUtility.HtmlDecode((opcion.Success ? opcion : Regex.Match(opciones, "value=\"([^\"]*)\"")).Groups[1].Value);
        }

        private static string Combo(Pagina pagina, string combo)
        {
            // Reads the value a combo would submit, located by its prefixed name.
            return Seleccion(Regex.Match(pagina.Html, "<select name=\"" + Regex.Escape(C + combo) + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline).Groups[1].Value);
        }

        private static Pagina Enviar(Navegador navegador, Pagina pagina, params string[] pares)
        {
            return navegador.Post(pagina, Formulario(pagina, pares));
        }

        private static Pagina Evento(Navegador navegador, Pagina pagina, string evento, params string[] pares)
        {
            // Raises a named postback event with an empty argument, posting the page's current
            // form plus the overrides.
            return navegador.Evento(pagina, evento, "", Formulario(pagina, pares));
        }

        private static Pagina Boton(Navegador navegador, Pagina pagina, string boton, params string[] pares)
        {
            // Presses a button of the ToolbarEdicion toolbar with the page's current form plus the
            // overrides.
            return navegador.Post(pagina, Navegador.Boton("ToolbarEdicion", boton, Formulario(pagina, pares)));
        }

        private static void VaAlInicio(Pagina pagina)
        {
            // A successful save or delete is recognised only as a 302 whose Location is exactly
            // "/Default.aspx".
            Assert.Equal(HttpStatusCode.Found, pagina.Respuesta.StatusCode);
            Assert.Equal("/Default.aspx", pagina.Respuesta.Headers.Location.OriginalString);
        }

        /// <summary>
        /// Abre Periodicidad desde la reserva, elige la frecuencia y pide la vista previa con los campos indicados.
        /// </summary>
        private static Pagina Periodicidad(Navegador navegador, Pagina reserva, string frecuencia, params string[] pares)
        {
            // Posting imgAgregarPeriodicidad answers with script that opens the Periodicidad
            // popup. The popup is then fetched, its frequency combo is posted as an autopostback,
            // and calcularDatos asks for the preview with the series fields.
            Assert.Contains("AbrirEmergente('Periodicidad.aspx", Enviar(navegador, reserva, "imgAgregarPeriodicidad", "Periodicidad").Html);
            Pagina periodicidad = navegador.Get("Periodicidad.aspx");
            periodicidad = navegador.Post(periodicidad, new Dictionary<string, string>(Formulario(periodicidad, "cboFrecuencia", frecuencia)) { { "__EVENTTARGET", C + "cboFrecuencia" } });
            return Evento(navegador, periodicidad, "calcularDatos", pares);
        }

        #endregion

        #region Páginas

        [Fact]
        public void NuevaReservaDesdeLasPreferenciasConRejillaRecursosYAsistentes()
        {
            int edificio = Edificio(), azul = Sala(edificio, "Azul"), verde = Sala(edificio, "Verde");
            // INSERT OR REPLACE gives the user this test's preference row: building, room, then 1
            // and 1 for the remaining two columns, in table order.
            sitio.Sql(string.Format("INSERT OR REPLACE INTO PREFERENCIAS VALUES ('{0}', {1}, {2}, 1, 1)", Usuario, edificio, azul));
            // Creates a resource type, gives it a text for language 1, and links it to room Verde
            // with a technician email. The new type's id is then read as the highest one.
            sitio.Sql(string.Format("INSERT INTO TIPO_RECURSO (DESC_TIPO_RECURSO) VALUES ('Pizarra'); INSERT INTO TIPO_RECURSO_IDIOMA SELECT MAX(ID_TIPO_RECURSO), 1, 'Pizarra'"
                + " FROM TIPO_RECURSO; INSERT INTO SALA_TIPO_RECURSO SELECT {0}, MAX(ID_TIPO_RECURSO), 'tecnico@ralvavex.es' FROM TIPO_RECURSO", verde));
            string pizarra = sitio.Filas("SELECT MAX(ID_TIPO_RECURSO) FROM TIPO_RECURSO")[0];
            // Two bookings on Verde on the same day, one of an hour and one of ten minutes, occupy
            // the grid checked below.
            Reserva(verde, "2030-01-07", "09:00", "10:00");
            Reserva(verde, "2030-01-07", "12:10", "12:20");

            using (Navegador navegador = Entrar())
            {
                Pagina pagina = navegador.Get("Reserva.aspx");
                Assert.Equal(new[] { "1", edificio.ToString(), azul.ToString() }, new[] { Combo(pagina, "cboPais"), Combo(pagina, "cboEdificio"), Combo(pagina, "cboSala") });
                Assert.Equal("(UTC+01:00) Madrid", pagina.Texto("ctl00_ContentPlaceHolder1_lblZonaHoraria"));

                pagina = Evento(navegador, pagina, "CalcularPeriodicidadSalas", "dpFechaInicio$TextBoxResultado", "07/01/2030");
                // Cuts the HTML from Verde's hidden value to the end of the following table, which
                // holds that room's grid row. The test expects three cells there whose tooltip
                // names the seeded requester.
                string filaVerde = Regex.Match(pagina.Html, "value=\"" + verde + "\" />.*?</table>", RegexOptions.Singleline).Value;
                Assert.Equal(3, Regex.Matches(filaVerde, "title=\"Solicitante: Luis Martín").Count);

                // Mimics a click on a free grid slot: the hidden fields carry room, day and hours,
                // and the page takes them into the combo and the hour boxes.
                pagina = Evento(navegador, pagina, "ActualizarSalaHorario", "hiddenIdSala", verde.ToString(), "hiddenFecha", "07/01/2030", "hiddenHoraInicio", "10:00", "hiddenHoraFin", "11:30");
                Assert.Equal(verde.ToString(), Combo(pagina, "cboSala"));
                Assert.Equal("10:00", pagina.Valor(C + "txtHoraInicio$TextBoxResultado"));
                Assert.Equal("11:30", pagina.Valor(C + "txtHoraFin$TextBoxResultado"));

                // ctl02 is the first data row of each grid: the posts add a resource row, set its
                // type, then add an attendee row.
                pagina = Enviar(navegador, pagina, "imgAdd.x", "1", "imgAdd.y", "1");
                pagina = Enviar(navegador, pagina, "grdRecursosSala$ctl02$cboTipoRecurso", pizarra, "imgAddAsistente.x", "1", "imgAddAsistente.y", "1");
                // The requester comes as the event argument "name,email". The form fills the new
                // attendee row with an address and a name.
                pagina = navegador.Evento(pagina, "ActualizarSolicitante", "Marta Ruiz,marta.ruiz@ralvavex.es",
                    Formulario(pagina, "grdAsistentes$ctl02$txtEmail", "luis.martin@ralvavex.es", "grdAsistentes$ctl02$txtNombreCompleto", "Luis Martín"));
                Assert.Equal("marta.ruiz@ralvavex.es", pagina.Valor(C + "txtSolicitante$textBoxResultado"));

                VaAlInicio(Boton(navegador, pagina, "Guardar", "txtDescripcion$textBoxResultado", "Comité"));
            }
            string reserva = sitio.Filas("SELECT MAX(ID_RESERVA) FROM RESERVA")[0];
            // One repetition is stored, on the chosen day and hours with ESTADO 'A', and the
            // requester name comes from the event argument.
            Assert.Equal(new[] { "Comité|Marta Ruiz|2030-01-07 00:00:00|10:00:00|11:30:00|A" }, sitio.Filas("SELECT R.DESCRIPCION, R.NOMBRE_SOLICITANTE, RR.FECHA,"
                + " RR.HORA_INI, RR.HORA_FIN, RR.ESTADO FROM RESERVA R JOIN RESERVA_REPETICION RR ON RR.ID_RESERVA = R.ID_RESERVA WHERE R.ID_RESERVA = " + reserva));
            Assert.Equal(new[] { pizarra }, sitio.Filas("SELECT ID_TIPO_RECURSO FROM RESERVA_REPETICION_TIPO_RECURSO WHERE ID_RESERVA = " + reserva));
            Assert.Equal(new[] { "luis.martin@ralvavex.es|Luis Martín" }, sitio.Filas("SELECT EMAIL_ASISTENTE, NOMBRE_ASISTENTE FROM RESERVA_CONVOCATORIA_ASISTENTE WHERE ID_RESERVA = " + reserva));
        }

        [Fact]
        public void ElegirLaSalaEnSeleccionarSalaYEnSuCopia()
        {
            int edificio = Edificio(), azul = Sala(edificio, "Azul"), verde = Sala(edificio, "Verde");
            sitio.Sql(string.Format("INSERT OR REPLACE INTO PREFERENCIAS VALUES ('{0}', {1}, {2}, 1, 1)", Usuario, edificio, azul));
            Reserva(verde, "2030-01-08", "09:00", "10:00");
            Reserva(azul, "2030-01-08", "11:10", "11:20");

            // Both popup pages are tried with the same login. Each pass starts a new Reserva page,
            // and SeleccionarSala.aspx is the page the script opens either way.
            using (Navegador navegador = Entrar())
                foreach (string emergente in new[] { "SeleccionarSala.aspx", "SeleccionarSalaPrueba.aspx" })
                {
                    Pagina pagina = Enviar(navegador, navegador.Get("Reserva.aspx"), "dpFechaInicio$TextBoxResultado", "08/01/2030", "imgSeleccionarSala.x", "1", "imgSeleccionarSala.y", "1");
                    Assert.Contains("AbrirEmergente('SeleccionarSala.aspx'", pagina.Html);

                    Pagina salas = navegador.Get(emergente);
                    Assert.Contains("value=\"Luis Martín\"", salas.Html);
                    // The original page marks each occupied cell with a "Solicitante:" tooltip,
                    // and the copy marks it with a red background div. Both are expected three
                    // times for the two seeded bookings.
                    Assert.Equal(3, Regex.Matches(salas.Html, emergente == "SeleccionarSala.aspx" ? "Solicitante: Luis Martín\\(" : "<div[^>]*background-color:Red").Count);
                    // The room link's postback target is taken from the link whose text is Verde.
                    // The quotes appear HTML-encoded as &#39; in the markup.
                    string fila = Regex.Match(salas.Html, "__doPostBack\\(&#39;([^&]*lnkSala)&#39;,&#39;&#39;\\)\">Verde<").Groups[1].Value;
                    // The link is posted as the event target with new hours. The popup answers
                    // with script that makes the parent call Actualizar, and the parent's
                    // ActualizarDatos event then picks up room, day and hours.
                    salas = navegador.Post(salas, new Dictionary<string, string>(Formulario(salas, "txtHoraInicio$TextBoxResultado", "12:00", "txtHoraFin$TextBoxResultado", "13:00"))
                        { { "__EVENTTARGET", fila } });
                    Assert.Contains("window.parent.Actualizar();", salas.Html);

                    pagina = Evento(navegador, pagina, "ActualizarDatos");
                    Assert.Equal(verde.ToString(), Combo(pagina, "cboSala"));
                    Assert.Equal(new[] { "08/01/2030", "12:00", "13:00" }, new[] { "dpFechaInicio$TextBoxResultado", "txtHoraInicio$TextBoxResultado", "txtHoraFin$TextBoxResultado" }
                        .Select(c => pagina.Valor(C + c)));
                }
        }

        [Fact]
        public void SeriesDiariaSemanalYMensualEnPeriodicidad()
        {
            int edificio = Edificio(), sala = Sala(edificio, "Serie");
            sitio.Sql(string.Format("INSERT OR REPLACE INTO PREFERENCIAS VALUES ('{0}', {1}, {2}, 1, 1)", Usuario, edificio, sala));
            // Each entry gives frequency, hour, popup fields, the expected end date of the preview
            // and the days of month finally stored. The daily series, every 2 days 3 times, stores
            // start, +2 and +4. The weekly series on Monday and Saturday, 4 times, stores only the
            // two Mondays. Monthly day 31 is clamped to each month's last day, giving 28, 31 and
            // 30.
            var series = new[]
            {
                new { Frecuencia = "D", Hora = "08", Campos = new[] { "txtIntervaloDias$txtNumero", "2", "txtNumeroRepeticiones$txtNumero", "3" }, Fin = "11/01/2030",
                    Fechas = new[] { "07", "09", "11" } },
                new { Frecuencia = "S", Hora = "10", Campos = new[] { "chkLunes", "on", "chkSabado", "on", "txtNumeroRepeticiones$txtNumero", "4" }, Fin = "19/01/2030",
                    Fechas = new[] { "07", "14" } },
                new { Frecuencia = "M", Hora = "12", Campos = new[] { "txtDiaMes$txtNumero", "15", "dpFechaInicio$TextBoxResultado", "07/01/2030", "txtNumeroRepeticiones$txtNumero", "2" }, Fin = "15/02/2030",
                    Fechas = new[] { "15", "15" } },
                new { Frecuencia = "M", Hora = "14", Campos = new[] { "txtDiaMes$txtNumero", "31", "dpFechaInicio$TextBoxResultado", "10/02/2031", "txtNumeroRepeticiones$txtNumero", "3" }, Fin = "30/04/2031",
                    Fechas = new[] { "28", "31", "30" } },
                new { Frecuencia = "M", Hora = "16", Campos = new[] { "Mensual", "rdbMensualOpcion2", "cboOrdenMes", "2", "cboDiasSemana", "1", "dpFechaInicio$TextBoxResultado", "10/01/2030",
                    "txtNumeroRepeticiones$txtNumero", "2" }, Fin = "11/02/2030", Fechas = new[] { "14", "11" } }
            };
            using (Navegador navegador = Entrar())
                foreach (var serie in series)
                {
                    // Each series starts on a new Reserva page, with description "Serie HH" and
                    // hours HH:00 to HH:45, so its stored rows can be told apart.
                    Pagina reserva = Evento(navegador, navegador.Get("Reserva.aspx"), "CalcularPeriodicidadSalas", "dpFechaInicio$TextBoxResultado", "07/01/2030",
                        "txtDescripcion$textBoxResultado", "Serie " + serie.Hora, "txtHoraInicio$TextBoxResultado", serie.Hora + ":00", "txtHoraFin$TextBoxResultado", serie.Hora + ":45");
                    Pagina periodicidad = Periodicidad(navegador, reserva, serie.Frecuencia, serie.Campos);
                    // The preview's end date counts all generated dates. For the weekly series it
                    // is the last Saturday, which is not stored.
                    Assert.Equal(serie.Fin, periodicidad.Valor(C + "txtFechaFin$textBoxResultado"));

                    periodicidad = Boton(navegador, periodicidad, "Guardar");
                    // Only the weekly series, which includes weekend days, gets the extra
                    // GuardarSalir step. The popup first answers with script calling GuardarSalir,
                    // and the test raises that event.
                    if (serie.Frecuencia == "S")
                    {
                        Assert.Contains("GuardarSalir();", periodicidad.Html);
                        periodicidad = Evento(navegador, periodicidad, "GuardarSalir");
                    }
                    Assert.Contains("window.parent.ActualizarDatos();", periodicidad.Html);

                    reserva = Evento(navegador, reserva, "ActualizarDatos");
                    Assert.StartsWith("Se repite cada", reserva.Texto("ctl00_ContentPlaceHolder1_lblInformePeriodicidad"));
                    // Saving the weekly booking also answers with the GuardarSalir step before it
                    // redirects.
                    Pagina grabada = Boton(navegador, reserva, "Guardar");
                    if (serie.Frecuencia == "S")
                        grabada = Evento(navegador, grabada, "GuardarSalir");
                    VaAlInicio(grabada);
                    // strftime('%d') gives the day of month of each stored repetition, ordered by
                    // date.
                    Assert.Equal(serie.Fechas, sitio.Filas("SELECT strftime('%d', RR.FECHA) FROM RESERVA_REPETICION RR JOIN RESERVA R ON R.ID_RESERVA = RR.ID_RESERVA"
                        + " WHERE R.DESCRIPCION = 'Serie " + serie.Hora + "' AND RR.ID_SALA = " + sala + " ORDER BY RR.FECHA"));
                }
        }

        [Fact]
        public void AbrirUnaReservaCambiarlaYGrabarla()
        {
            int sala = Sala(Edificio(), "Cambios");
            int reserva = Reserva(sala, "2030-02-04", "09:00", "10:00");

            using (Navegador navegador = Entrar())
            {
                // Opening the whole booking fills the code, the description and the room combo
                // from the stored row.
                Pagina pagina = Abrir(navegador, reserva);
                Assert.Equal(reserva.ToString(), pagina.Valor(C + "txtCodigo$textBoxResultado"));
                Assert.Equal("Reunión", pagina.Valor(C + "txtDescripcion$textBoxResultado"));
                Assert.Equal(sala.ToString(), Combo(pagina, "cboSala"));
                VaAlInicio(Boton(navegador, pagina, "Guardar", "txtDescripcion$textBoxResultado", "Reunión larga", "txtHoraFin$TextBoxResultado", "11:00"));
            }
            Assert.Equal(new[] { "Reunión larga|11:00:00" }, sitio.Filas("SELECT R.DESCRIPCION, RR.HORA_FIN FROM RESERVA R JOIN RESERVA_REPETICION RR"
                + " ON RR.ID_RESERVA = R.ID_RESERVA WHERE R.ID_RESERVA = " + reserva));
        }

        [Fact]
        public void CambiarSoloUnaRepeticion()
        {
            int sala = Sala(Edificio(), "Repeticiones");
            // Three daily repetitions. Opening repetition 2 shows the second day in the date
            // picker.
            int reserva = Reserva(sala, "2030-02-11", "09:00", "10:00", 3);

            using (Navegador navegador = Entrar())
            {
                Pagina pagina = Abrir(navegador, reserva, 2);
                Assert.Equal("12/02/2030", pagina.Valor(C + "dpFechaInicio$TextBoxResultado"));
                VaAlInicio(Boton(navegador, pagina, "Guardar", "txtHoraInicio$TextBoxResultado", "15:00", "txtHoraFin$TextBoxResultado", "16:00"));
            }
            // Only repetition 2 gets the new hours. Repetitions 1 and 3 keep the original start.
            Assert.Equal(new[] { "1|09:00:00", "2|15:00:00", "3|09:00:00" },
                sitio.Filas("SELECT ID_REPETICION, HORA_INI FROM RESERVA_REPETICION WHERE ID_RESERVA = " + reserva + " ORDER BY ID_REPETICION"));
        }

        [Fact]
        public void ElegirEnSeleccionarSalaLaSalaDeUnaRepeticionConAsistentes()
        {
            int edificio = Edificio(), sala = Sala(edificio, "Convocada"), otra = Sala(edificio, "Otra");
            int reserva = Reserva(sala, "2030-02-25", "09:00", "10:00", 2);
            // Seeds a convocation for the booking, one attendee at booking level, and the same
            // attendee on every repetition.
            sitio.Sql(string.Format("INSERT INTO RESERVA_CONVOCATORIA VALUES ({0}, 'c{0}'); INSERT INTO RESERVA_CONVOCATORIA_ASISTENTE VALUES ({0}, 'luis.martin@ralvavex.es', 'Luis');"
                + " INSERT INTO RESERVA_REPETICION_CONVOCATORIA_ASISTENTE SELECT ID_RESERVA, ID_REPETICION, 'luis.martin@ralvavex.es', 'Luis' FROM RESERVA_REPETICION WHERE ID_RESERVA = {0}", reserva));

            using (Navegador navegador = Entrar())
            {
                // Opens repetition 2 and presses the room selector before fetching the popup.
                Pagina pagina = Enviar(navegador, Abrir(navegador, reserva, 2), "imgSeleccionarSala.x", "1", "imgSeleccionarSala.y", "1");
                Pagina salas = navegador.Get("SeleccionarSala.aspx");
                string fila = Regex.Match(salas.Html, "__doPostBack\\(&#39;([^&]*lnkSala)&#39;,&#39;&#39;\\)\">Otra<").Groups[1].Value;
                salas = navegador.Post(salas, new Dictionary<string, string>(Formulario(salas, "txtHoraInicio$TextBoxResultado", "12:00", "txtHoraFin$TextBoxResultado", "13:00"))
                    { { "__EVENTTARGET", fila } });
                Assert.Contains("window.parent.Actualizar();", salas.Html);
                pagina = Evento(navegador, pagina, "ActualizarDatos");
                Assert.Equal(otra.ToString(), Combo(pagina, "cboSala"));
                VaAlInicio(Boton(navegador, pagina, "Guardar"));
            }
            // Only repetition 2 moves to the other room and hour, and repetition 1 keeps the
            // original room and time.
            Assert.Equal(new[] { "1|" + sala + "|09:00:00", "2|" + otra + "|12:00:00" },
                sitio.Filas("SELECT ID_REPETICION, ID_SALA, HORA_INI FROM RESERVA_REPETICION WHERE ID_RESERVA = " + reserva + " ORDER BY ID_REPETICION"));
        }

        [Fact]
        public void BorrarUnaRepeticionYDespuesLaReserva()
        {
            int sala = Sala(Edificio(), "Bajas");
            int reserva = Reserva(sala, "2030-02-18", "09:00", "10:00", 3);

            using (Navegador navegador = Entrar())
            {
                // Deleting repetition 2 leaves repetitions 1 and 3 with their numbers, and
                // REPETICIONES drops from 3 to 2.
                VaAlInicio(Boton(navegador, Abrir(navegador, reserva, 2), "Eliminar"));
                Assert.Equal(new[] { "1", "3" }, sitio.Filas("SELECT ID_REPETICION FROM RESERVA_REPETICION WHERE ID_RESERVA = " + reserva + " ORDER BY 1"));
                Assert.Equal(new[] { "2" }, sitio.Filas("SELECT REPETICIONES FROM RESERVA WHERE ID_RESERVA = " + reserva));

                // Opening the whole booking and deleting it removes the RESERVA row and all its
                // repetitions.
                VaAlInicio(Boton(navegador, Abrir(navegador, reserva), "Eliminar"));
            }
            Assert.Equal(new[] { "0|0" }, sitio.Filas("SELECT (SELECT COUNT(*) FROM RESERVA WHERE ID_RESERVA = " + reserva + "),"
                + " (SELECT COUNT(*) FROM RESERVA_REPETICION WHERE ID_RESERVA = " + reserva + ")"));
        }

        [Fact]
        public void SolapeRechazadoYSerieSinSala()
        {
            int edificio = Edificio(), sala = Sala(edificio, "Ocupada");
            sitio.Sql(string.Format("INSERT OR REPLACE INTO PREFERENCIAS VALUES ('{0}', {1}, {2}, 1, 1)", Usuario, edificio, sala));
            Reserva(sala, "2030-03-04", "09:00", "10:00");

            using (Navegador navegador = Entrar())
            {
                // The new booking, from half past nine to eleven, overlaps the seeded nine-to-ten
                // booking. The page stays open with one message quoting the existing slot.
                Pagina pagina = Boton(navegador, navegador.Get("Reserva.aspx"), "Guardar", "txtDescripcion$textBoxResultado", "Encima", "dpFechaInicio$TextBoxResultado", "04/03/2030",
                    "txtHoraInicio$TextBoxResultado", "09:30", "txtHoraFin$TextBoxResultado", "11:00");
                Assert.Equal(new[] { "La sala ya está reservada el 04/03/2030 de 09:00 a 10:00." }, pagina.Mensajes());

                // Without a preference the new page opens with no room, so asking for a
                // periodicity is refused with its own message.
                sitio.Sql("DELETE FROM PREFERENCIAS WHERE EMAIL_USUARIO = '" + Usuario + "'");
                pagina = Enviar(navegador, navegador.Get("Reserva.aspx"), "imgAgregarPeriodicidad", "Periodicidad");
                Assert.Equal("", Combo(pagina, "cboSala"));
                Assert.Equal(new[] { "Debe seleccionar una sala antes de indicar la periodicidad." }, pagina.Mensajes());
            }
            // The overlapping booking was never stored.
            Assert.Empty(sitio.Filas("SELECT 1 FROM RESERVA WHERE DESCRIPCION = 'Encima'"));
        }

        #endregion

        #region Reglas de RESERVA

        private static int NuevoEdificio()
        {
            // Parameters are passed positionally as @p0, @p1 and so on. Insertar's return value is
            // used as the new row's id.
            return AccesoDatos.Insertar("INSERT INTO EDIFICIO (DESC_EDIFICIO, ID_PAIS, ID_TIME_ZONE) VALUES (@p0, 1, 1)", Sitio.Unico("Edificio"));
        }

        private static int NuevaSala(int edificio, string nombre = "Sala", char tipo = 'N', string responsable = null, bool finDeSemana = false, int? dias = null,
            int? veces = null, bool video = false, bool baja = false)
        {
            // Every optional argument is written as given. Null responsible, day limit and count
            // limit are passed as null values.
            return AccesoDatos.Insertar("INSERT INTO SALA (ID_EDIFICIO, DESC_SALA, TIPO_SALA, EMAIL_RESPONSABLE, RESERVABLE_FIN_DE_SEMANA, REPETICION_DIAS, REPETICION_VECES,"
                + " VIDEOCONFERENCIA, BAJA) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)", edificio, nombre, tipo, responsable, finDeSemana, dias, veces, video, baja);
        }

        /// <summary>
        /// Reserva diaria en la sala, desde la fecha indicada, con sus repeticiones calculadas.
        /// </summary>
        private static RESERVA Nueva(int sala, string fecha, string inicio, string fin, int veces = 1, string solicitante = "ana.garcia@ralvavex.es")
        {
            // The booking is built as a daily series with interval 1, and CalculaDatos fills
            // RESERVA_REPETICION. Nothing is saved here.
            RESERVA reserva = new RESERVA { ID_SALA = sala, FECHA_INI = DateTime.Parse(fecha), HORA_INI = TimeSpan.Parse(inicio), HORA_FIN = TimeSpan.Parse(fin),
                DESCRIPCION = "Reunión", EMAIL_SOLICITANTE = solicitante, TIPO_FRECUENCIA = 'D', INTERVALO = 1, REPETICIONES = veces };
            reserva.CalculaDatos();
            return reserva;
        }

        private static string[] Fechas(RESERVA reserva)
        {
            // Recalculates first, so the dates reflect any field changed since the booking was
            // built.
            reserva.CalculaDatos();
            return reserva.RESERVA_REPETICION.Select(r => r.FECHA.ToString("MM-dd")).ToArray();
        }

        [Fact]
        public void FechasDeLasRepeticionesSegunLaFrecuenciaYLosLimitesDeLaSala()
        {
            DateTime enero2 = new DateTime(2030, 1, 2), enero10 = new DateTime(2030, 1, 10);
            // Daily with interval 2, three times from a Wednesday, gives the start day, +2 and +4.
            Assert.Equal(new[] { "01-02", "01-04", "01-06" }, Fechas(new RESERVA { FECHA_INI = enero2, TIPO_FRECUENCIA = 'D', INTERVALO = 2, REPETICIONES = 3 }));
            // Every 2 weeks on Tuesday and Thursday, 4 times, counts weeks as seven-day blocks
            // from the start day. The first block holds a Thursday and the following Tuesday, the
            // second block is skipped, and the third gives the next Thursday and Tuesday.
            RESERVA semanal = new RESERVA { FECHA_INI = enero2, TIPO_FRECUENCIA = 'S', INTERVALO = 2, REPETICIONES = 4, DIAS_SEMANA_TU = true, DIAS_SEMANA_TH = true };
            Assert.Equal(new[] { "01-03", "01-08", "01-17", "01-22" }, Fechas(semanal));
            // CalculaDatos moves FECHA_INI to the first generated date and sets FECHA_FIN to the
            // last one.
            Assert.Equal(new[] { new DateTime(2030, 1, 3), new DateTime(2030, 1, 22) }, new[] { semanal.FECHA_INI, semanal.FECHA_FIN });
            Assert.Equal(new[] { "01-31", "02-28", "03-31" }, Fechas(new RESERVA { FECHA_INI = enero10, TIPO_FRECUENCIA = 'M', INTERVALO = 1, REPETICIONES = 3, DIA_MES = 31 }));
            // The second Wednesday of the start month is already past on the start day, so the
            // series begins the following month.
            Assert.Equal(new[] { "02-13", "03-13" }, Fechas(new RESERVA { FECHA_INI = enero10, TIPO_FRECUENCIA = 'M', INTERVALO = 1, REPETICIONES = 2, ORDEN_MES = 2, DIAS_SEMANA_WE = true }));
            // ORDEN_MES −1 takes the last Friday, here every two months from the start month.
            Assert.Equal(new[] { "01-25", "03-29" }, Fechas(new RESERVA { FECHA_INI = enero2, TIPO_FRECUENCIA = 'M', INTERVALO = 2, REPETICIONES = 2, ORDEN_MES = -1, DIAS_SEMANA_FR = true }));

            int sala = NuevaSala(NuevoEdificio(), "Limitada", dias: 10, veces: 3);
            // The room allows at most 3 repetitions within 10 days, so Validar rejects 4
            // repetitions with the count message.
            Assert.Equal("La sala Limitada admite como mucho 3 repeticiones.", Assert.Throws<BusinessException>(() => Nueva(sala, "2030-01-07", "09:00", "10:00", 4).Validar(false, null)).Message);
            RESERVA larga = Nueva(sala, "2030-01-07", "09:00", "10:00", 3);
            larga.INTERVALO = 5;
            // With interval 5, three repetitions fall on days 0, 5 and 10 and break the 10-day
            // rule. Interval 1 spans only days 0 to 2 and passes.
            larga.CalculaDatos();
            Assert.Equal("Las repeticiones en la sala Limitada deben caber en 10 días.", Assert.Throws<BusinessException>(() => larga.Validar(false, null)).Message);
            Assert.True(Nueva(sala, "2030-01-07", "09:00", "10:00", 3).Validar(false, null));
        }

        [Fact]
        public void FinesDeSemanaDeUnaSalaQueNoSeReservaEnFinDeSemana()
        {
            int edificio = NuevoEdificio(), sala = NuevaSala(edificio), abierta = NuevaSala(edificio, finDeSemana: true);
            // Four daily repetitions from a Friday fall on Friday, Saturday, Sunday and Monday.
            RESERVA reserva = Nueva(sala, "2030-01-11", "09:00", "10:00", 4);
            bool finDeSemana = false;
            // The result lists the Saturday and Sunday as culture-dependent short dates, each
            // followed by a space, and sets the flag.
            Assert.Equal(new DateTime(2030, 1, 12).ToShortDateString() + " " + new DateTime(2030, 1, 13).ToShortDateString() + " ", reserva.ValidarFinesSemanaNoReservables(ref finDeSemana));
            Assert.True(finDeSemana);
            finDeSemana = false;
            // The static overload checks a single repetition. The Friday yields "".
            Assert.Equal("", RESERVA.ValidarFinesSemanaNoReservables(ref finDeSemana, reserva.RESERVA_REPETICION[0]));
            // A room open at weekends yields "" and leaves the flag false.
            Assert.Equal("", Nueva(abierta, "2030-01-11", "09:00", "10:00", 4).ValidarFinesSemanaNoReservables(ref finDeSemana));
            Assert.False(finDeSemana);

            reserva.Guardar();
            RESERVA leida = new RESERVA(reserva.ID_RESERVA);
            // Saving drops the weekend repetitions, leaving Friday and Monday, and updates
            // REPETICIONES to 2.
            Assert.Equal(new[] { "01-11", "01-14" }, leida.RESERVA_REPETICION.Select(r => r.FECHA.ToString("MM-dd")));
            Assert.Equal(2, leida.REPETICIONES);
            // A single booking on a Saturday is refused outright with its own message.
            Assert.Equal("La sala no se puede reservar en fin de semana.", Assert.Throws<BusinessException>(() => Nueva(sala, "2030-01-12", "09:00", "10:00").Guardar()).Message);
        }

        [Fact]
        public void UnaSalaYaReservadaAEsasHorasNoSePuedeReservar()
        {
            int sala = NuevaSala(NuevoEdificio());
            RESERVA primera = Nueva(sala, "2030-01-07", "09:00", "10:00");
            primera.Guardar();
            string mensaje = "La sala ya está reservada el " + new DateTime(2030, 1, 7).ToShortDateString() + " de 09:00 a 10:00.";
            // A half-overlapping booking is refused with a message quoting the existing slot in
            // short date form.
            Assert.Equal(mensaje, Assert.Throws<BusinessException>(() => Nueva(sala, "2030-01-07", "09:30", "11:00").Guardar()).Message);
            // A booking that starts when the first one ends is accepted, and re-saving the first
            // booking does not conflict with itself.
            Nueva(sala, "2030-01-07", "10:00", "11:00").Guardar();
            primera.DESCRIPCION = "Cambiada";
            primera.Guardar();

            RESERVA serie = Nueva(sala, "2030-01-08", "12:00", "13:00", 2);
            serie.Guardar();
            RESERVA_REPETICION segunda = new RESERVA(serie.ID_RESERVA).ObtenerRepeticion(2);
            segunda.FECHA = new DateTime(2030, 1, 8);
            // Moving the series' second repetition onto the day of the first, with the same hours,
            // clashes with its sibling and is refused.
            Assert.Throws<BusinessException>(() => segunda.RESERVA.GuardarRepeticion(segunda));

            // Once the first booking's repetitions have ESTADO 'C', the same slot can be booked
            // again.
            AccesoDatos.Ejecutar("UPDATE RESERVA_REPETICION SET ESTADO = 'C' WHERE ID_RESERVA = @p0", primera.ID_RESERVA);
            Nueva(sala, "2030-01-07", "09:00", "10:00").Guardar();
        }

        [Fact]
        public void LaReservaDeUnaSalaConResponsableEsperaSuAprobacion()
        {
            // A room with a responsible is compared with a room without one.
            int edificio = NuevoEdificio(), formacion = NuevaSala(edificio, tipo: 'F', responsable: "jefe@ralvavex.es"), normal = NuevaSala(edificio);
            RESERVA pendiente = Nueva(formacion, "2030-01-07", "09:00", "10:00", 2), delResponsable = Nueva(formacion, "2030-01-09", "09:00", "10:00", 1, "jefe@ralvavex.es"),
                enNormal = Nueva(normal, "2030-01-07", "09:00", "10:00");
            foreach (RESERVA reserva in new[] { pendiente, delResponsable, enNormal })
                reserva.Guardar();
            Func<RESERVA, string> estados = r => string.Join("", new RESERVA(r.ID_RESERVA).RESERVA_REPETICION.Select(x => x.ESTADO));
            // Each booking's repetition states are joined into one string. A booking by another
            // user in the responsible's room stores 'P' on each repetition, while the
            // responsible's own booking and the booking in the normal room store 'A'.
            Assert.Equal(new[] { "PP", "A", "A" }, new[] { estados(pendiente), estados(delResponsable), estados(enNormal) });
        }

        [Fact]
        public void SalasDisponiblesConSusHorasOcupadas()
        {
            // Two active rooms and one in baja are created. The room in baja is never listed.
            int edificio = NuevoEdificio(), azul = NuevaSala(edificio, "Azul"), video = NuevaSala(edificio, "Video", video: true);
            NuevaSala(edificio, "Baja", baja: true);
            // The first booking has a requester name and the second does not, so its slot shows
            // the requester email instead.
            RESERVA manana = Nueva(azul, "2030-01-07", "09:00", "10:00");
            manana.NOMBRE_SOLICITANTE = "Luis Martín";
            manana.Guardar();
            Nueva(azul, "2030-01-07", "12:00", "13:30").Guardar();
            DateTime dia = new DateTime(2030, 1, 7);

            // Formats each room as "name:" followed by its occupied slots, "start-end requester",
            // joined with commas. A free room ends right after the colon.
            Func<List<SALA.RETURN_SALAS_RESERVA>, string[]> salas = l => l.Select(s => s.Descripcion + ":" + string.Join(",", s.Horas.Select(h => h.Hora_Ini + "-" + h.Hora_Fin + " " + h.Solicitante))).ToArray();
            Assert.Equal(new[] { "Azul:09:00-10:00 Luis Martín,12:00-13:30 ana.garcia@ralvavex.es", "Video:" }, salas(SALA.ListarSalasDisponibles(null, edificio, dia, 0, 0, null, null)));
            // Passing a booking id leaves that booking's slot out of the occupied hours.
            Assert.Equal(new[] { "Azul:12:00-13:30 ana.garcia@ralvavex.es", "Video:" }, salas(SALA.ListarSalasDisponibles(null, edificio, dia, manana.ID_RESERVA, 0, null, null)));
            // A true sixth argument keeps only the room with videoconference.
            Assert.Equal(new[] { "Video:" }, salas(SALA.ListarSalasDisponibles(null, edificio, dia, 0, 0, true, null)));
            // The next day has no bookings, so both rooms are listed with no hours.
            Assert.Equal(new[] { "Azul:", "Video:" }, salas(SALA.ListarSalasDisponibles(null, edificio, dia.AddDays(1), 0, 0, null, null)));

            // The two-argument overload returns one item per occupied slot, and an item with empty
            // hour fields for a free room. Its properties are read by reflection, with hours and
            // minutes as separate two-digit strings.
            Func<object, string> fila = o => string.Join("|", new[] { "Descripcion", "HoraIni", "MinIni", "HoraFin", "MinFin" }.Select(p => o.GetType().GetProperty(p).GetValue(o, null)));
            Assert.Equal(new[] { "Azul|09|00|10|00", "Azul|12|00|13|30", "Video||||" }, SALA.ListarSalasDisponibles(edificio, dia).Cast<object>().Select(fila));
        }

        #endregion
    }
}
