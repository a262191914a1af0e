/*
 * Drives the site's home page over HTTP with a signed-in browser and checks the business lists
 * behind it directly. Each test first seeds its own users, rooms, bookings and repetitions with
 * raw SQL through the shared site fixture, then signs in as the user concerned. It then reads the
 * grids from the returned HTML with regular expressions and posts grid events, checkboxes and
 * buttons back to the page. The helpers build on each other: Filas isolates data rows, Caja reads
 * one text box of a row, and Marcar and Abrir use both to pick rows by booking id. The last test
 * calls the RESERVA list methods without the browser.
 */
namespace GRSalas.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using RALVAVEX.GRSalas.BC;
    using Xunit;
    using static GRSalas.Tests.Navegador;

    /// <summary>
    /// Página de inicio: Mis reservas (del sitio y de Office 365), aprobar y rechazar en Mis salas, gestionar en Mis recursos, abrir
    /// una reserva y nueva reserva, a través de la página; y quién ve cada reserva en cada lista.
    /// </summary>
    [Collection("Sitio")]
    public class PruebasDefault : IClassFixture<BaseDatos>
    {
        /// <summary>
        /// Shared site fixture: runs SQL against the site database, returns query rows as
        /// pipe-joined strings and exposes the mails the site has sent.
        /// </summary>
        private readonly Sitio sitio;

        public PruebasDefault(Sitio sitio, BaseDatos baseDatos)
        {
            this.sitio = sitio;
        }

        #region Ayudas

        /// <summary>
        /// Usuario nuevo del sitio: su correo.
        /// </summary>
        private string Usuario(string nombre)
        {
            // The unique name, with spaces turned into dots, becomes the mailbox part, so a name
            // like "Ana" gives an address that other tests don't reuse.
            string email = Sitio.Unico(nombre).Replace(" ", ".") + "@ralvavex.es";
            sitio.Sql(string.Format("INSERT INTO USUARIO (NOMBRE, APELLIDO1, EMAIL) VALUES ('{0}', 'Prueba', '{1}')", nombre, email));
            return email;
        }

        /// <summary>
        /// Each room gets a building of its own in the given country (time zone 1). Type "N" is the
        /// default, while the tests that need approval pass "F" together with a responsible
        /// address.
        /// </summary>
        private int Sala(string nombre, string tipo = "N", string responsable = null, string cuenta = null, int pais = 1)
        {
            // The room takes MAX(ID_EDIFICIO), so it belongs to the building inserted by the first
            // statement of the same batch.
            sitio.Sql(string.Format("INSERT INTO EDIFICIO (DESC_EDIFICIO, ID_PAIS, ID_TIME_ZONE) VALUES ('{0}', {4}, 1); INSERT INTO SALA (ID_EDIFICIO, DESC_SALA, TIPO_SALA,"
                + " RESERVABLE_FIN_DE_SEMANA, EMAIL_RESPONSABLE, CUENTA_OFFICE) SELECT MAX(ID_EDIFICIO), '{0}', '{1}', 1, {2}, {3} FROM EDIFICIO", nombre, tipo,
                responsable == null ? "NULL" : "'" + responsable + "'", cuenta == null ? "NULL" : "'" + cuenta + "'", pais));
            // The newest room id is read back as the id of the room just inserted.
            return int.Parse(sitio.Filas("SELECT MAX(ID_SALA) FROM SALA")[0]);
        }

        /// <summary>
        /// Reserva diaria del solicitante en la sala, desde el día indicado, tantas veces como se indique, en el estado dado.
        /// </summary>
        private int Reserva(int sala, DateTime dia, string inicio, string solicitante, string descripcion, int veces = 1, string estado = "P")
        {
            // For the day/hour pair a start of "09" with veces = 3 stores from dia to dia + 2,
            // from 09:00 to 09:59, as daily frequency with interval 1 and 3 repetitions.
            sitio.Sql(string.Format("INSERT INTO RESERVA (ID_SALA, FECHA_INI, FECHA_FIN, HORA_INI, HORA_FIN, DESCRIPCION, EMAIL_PETICIONARIO, EMAIL_SOLICITANTE,"
                + " TIPO_FRECUENCIA, INTERVALO, REPETICIONES) VALUES ({0}, '{1:yyyy-MM-dd} 00:00:00', '{2:yyyy-MM-dd} 00:00:00', '{3}:00', '{3}:59', '{4}', '{5}', '{5}', 'D', 1, {6})",
                sala, dia, dia.AddDays(veces - 1), inicio, descripcion, solicitante, veces));
            int id = int.Parse(sitio.Filas("SELECT MAX(ID_RESERVA) FROM RESERVA")[0]);
            // One repetition row per occurrence, numbered from 1 and one day apart, all in the
            // given state and each with the same invited attendee. The log assertions in the
            // approval test expect that attendee in CONVOCADOS.
            for (int i = 0; i < veces; i++)
                sitio.Sql(string.Format("INSERT INTO RESERVA_REPETICION VALUES ({0}, {1}, {2}, '{3:yyyy-MM-dd} 00:00:00', '{4}:00', '{4}:59', '{5}');"
                    + " INSERT INTO RESERVA_REPETICION_CONVOCATORIA_ASISTENTE VALUES ({0}, {1}, 'luis.martin@ralvavex.es', 'Luis')", id, i + 1, sala, dia.AddDays(i), inicio, estado));
            return id;
        }

        internal static Navegador Entrar(string email)
        {
            Navegador navegador = new Navegador(false);
            navegador.Entrar(email);
            return navegador;
        }

        /// <summary>
        /// Filas de datos de la rejilla indicada de la página, en su orden (el índice de la fila).
        /// </summary>
        internal static List<string> Filas(Pagina pagina, string rejilla)
        {
            // Keeps only table rows whose control names carry the grid id followed by "$" and that
            // hold a txtReserva box. This leaves out rows without one, so index 0 is the first
            // booking shown.
            return Regex.Matches(pagina.Html, "<tr.*?</tr>", RegexOptions.Singleline).Cast<Match>().Select(m => m.Value)
                .Where(f => f.Contains(rejilla + "$") && f.Contains("txtReserva")).ToList();
        }

        /// <summary>
        /// Valor de la caja de texto (control de texto de Ralsara) indicada de la fila.
        /// </summary>
        internal static string Caja(string fila, string caja)
        {
            // Matches the input whose name ends in "$<caja>$textBoxResultado" and returns its
            // decoded value attribute. When there is no such box the failed match yields an empty
            // string rather than an exception.
            string input = Regex.Match(fila, "<input[^>]*\\$" + caja + "\\$textBoxResultado\"[^>]*>").Value;
            return WebUtility.HtmlDecode(Regex.Match(input, "value=\"([^\"]*)\"").Groups[1].Value);
        }

        private static Dictionary<string, string> Marcar(Pagina pagina, string rejilla, params int[] reservas)
        {
            // Builds the form fields that tick the chkSeleccionar box of every row whose booking
            // id is listed. A series therefore contributes one entry per visible repetition, keyed
            // by each row's own checkbox name.
            return Filas(pagina, rejilla).Where(f => reservas.Contains(int.Parse(Caja(f, "txtReserva"))))
                .ToDictionary(f => Regex.Match(f, "name=\"([^\"]*chkSeleccionar)\"").Groups[1].Value, f => "on");
        }

        /// <summary>
        /// Abre desde Mis reservas de la página de inicio (pasando de página si hace falta) la reserva indicada: si es una serie,
        /// solo la repetición indicada, o toda la serie con 0. Devuelve Reserva.aspx.
        /// </summary>
        internal static Pagina Abrir(Navegador navegador, object reserva, int repeticion = 0)
        {
            // Starts from a fresh GET, so the grid is on its first page and in its default order.
            Pagina pagina = navegador.Get("Default.aspx");
            int fila;
            // The loop condition searches the current page; while the booking is missing it posts
            // the pager event for page p, starting at 2. The assertion caps the search at page 19.
            for (int p = 2; (fila = Filas(pagina, "grdMisReservas").FindIndex(f => Caja(f, "txtReserva") == reserva.ToString()
                && (repeticion == 0 || Caja(f, "txtRepeticion") == repeticion.ToString()))) < 0; p++)
            {
                Assert.True(p < 20, "La reserva no está en Mis reservas");
                pagina = navegador.Post(pagina, new Dictionary<string, string> { { "__EVENTTARGET", C + "grdMisReservas" }, { "__EVENTARGUMENT", "Page$" + p } });
            }
            // The selection event returns the row index. A plain redirect means the page went
            // straight to the booking, while a 200 response means the page stopped to ask how to
            // open a series.
            pagina = navegador.Evento(pagina, "filaSeleccionadaMisReservas", fila.ToString());
            if (pagina.Respuesta.StatusCode == HttpStatusCode.OK)
            {
                Assert.Contains("divAbrirSerie", pagina.Html);
                // Answers the series dialog: option "1" opens the whole series (repeticion 0) and
                // option "2" opens only the selected repetition.
                pagina = navegador.Post(pagina, new Dictionary<string, string> { { C + "rdbAbrirReserva", repeticion == 0 ? "1" : "2" }, { C + "btnAceptar", "Aceptar" } });
            }
            // Both paths must end in a redirect to Reserva.aspx, which is then fetched so the
            // caller gets the form itself.
            Assert.Equal("/Reserva.aspx", pagina.Respuesta.Headers.Location.OriginalString);
            return navegador.Get("Reserva.aspx");
        }

        #endregion

        #region Páginas

        [Fact]
        public void MisReservasDelSitioYDeOffice365PorFechaYHoraConElMensajeDeReservaYAbrirLaDeOffice365()
        {
            string usuario = Usuario("Ana");
            // Takes any existing room on that Office account out of service first, so the room
            // created next is the one the saved booking is tied to.
            sitio.Sql("UPDATE SALA SET BAJA = 1 WHERE CUENTA_OFFICE = 'sala.andes@ralvavex.cl'");
            // The second room is in country 3, which the page later shows as Chile, needs
            // approval, and carries the Office account.
            int normal = Sala(Sitio.Unico("Normal")), andes = Sala(Sitio.Unico("Andes"), "F", "jefe@ralvavex.es", "sala.andes@ralvavex.cl", 3);
            DateTime dia = DateTime.Today.AddDays(20);
            Reserva(normal, dia, "12", usuario, "Del sitio", estado: "A");
            // Stores the user's preferred building and room as the new room, so a new Reserva.aspx
            // opens on it without choosing a room.
            sitio.Sql(string.Format("INSERT INTO PREFERENCIAS VALUES ('{0}', (SELECT ID_EDIFICIO FROM SALA WHERE ID_SALA = {1}), {1}, 1, 1)", usuario, andes));

            using (Navegador navegador = Entrar(usuario))
            {
                Pagina reserva = navegador.Get("Reserva.aspx");
                // Saves a new booking through the edit toolbar. Because the preferred room needs
                // approval, the home page then shows the pending-approval message.
                Pagina grabada = navegador.Post(reserva, Navegador.Boton("ToolbarEdicion", "Guardar", PruebasReserva.Formulario(reserva, "txtDescripcion$textBoxResultado", "De Teams",
                    "dpFechaInicio$TextBoxResultado", dia.ToString("dd/MM/yyyy"), "txtHoraInicio$TextBoxResultado", "07:15", "txtHoraFin$TextBoxResultado", "08:00")));
                Assert.Equal("/Default.aspx", grabada.Respuesta.Headers.Location.OriginalString);

                Pagina pagina = navegador.Get("Default.aspx");
                // The tab header counts both bookings: the one saved through the page and the
                // accepted one inserted directly.
                Assert.Equal(new[] { "La reserva «De Teams» queda pendiente de la aprobación del responsable de la sala." }, pagina.Mensajes());
                Assert.Equal("Mis reservas (2)", pagina.Texto("ctl00_ContentPlaceHolder1_liMisReservas"));
                List<string> filas = Filas(pagina, "grdMisReservas");
                // Rows are ordered by date and start time, so the 07:15 booking comes before the
                // one at 12:00 on the same day.
                Assert.Equal(new[] { "07:15", "12:00" }, filas.Select(f => Caja(f, "txtHoraInicio")));
                Assert.Contains("De Teams", filas[0]);
                Assert.Equal("Chile", Caja(filas[0], "txtDescPais"));
                Assert.Equal(new[] { "España", "Aceptado" }, new[] { Caja(filas[1], "txtDescPais"), Caja(filas[1], "txtEstado") });
                // A second GET shows no message, so the confirmation is shown only once.
                Assert.Empty(navegador.Get("Default.aspx").Mensajes());

                string evento = Caja(filas[0], "txtReserva");
                // The saved booking is listed with a code starting with "AAMk" instead of a
                // numeric site id, and Abrir is given that code as-is.
                Assert.StartsWith("AAMk", evento);
                Pagina abierta = Abrir(navegador, evento);
                Assert.Equal(new[] { evento, "De Teams", dia.ToString("dd/MM/yyyy") }, new[] { "txtCodigo$textBoxResultado", "txtDescripcion$textBoxResultado",
                    "dpFechaInicio$TextBoxResultado" }.Select(c => abierta.Valor(C + c)));
            }
        }

        [Fact]
        public void OrdenarMisReservasPorLaColumnaElegidaPrimeroDeMenorAMayor()
        {
            string usuario = Usuario("Orden");
            int zeta = Sala("Zeta"), alfa = Sala("Alfa");
            DateTime dia = DateTime.Today.AddDays(30);
            Reserva(zeta, dia, "10", usuario, "Primera");
            Reserva(alfa, dia.AddDays(1), "12", usuario, "Segunda");
            Reserva(zeta, dia.AddDays(2), "08", usuario, "Tercera");

            using (Navegador navegador = Entrar(usuario))
            {
                Pagina pagina = navegador.Get("Default.aspx");
                // horas reads the captured page variable, which ordenar replaces after each post,
                // so each call sees the latest sort.
                Func<string[]> horas = () => Filas(pagina, "grdMisReservas").Select(f => Caja(f, "txtHoraInicio")).ToArray();
                Func<string, string[]> ordenar = columna =>
                {
                    pagina = navegador.Post(pagina, new Dictionary<string, string> { { "__EVENTTARGET", C + "grdMisReservas$ctl01$lnk" + columna } });
                    return horas();
                };
                // Default order is by date: 10:00 (Zeta, day 0), 12:00 (Alfa, day 1), 08:00 (Zeta,
                // day 2).
                Assert.Equal(new[] { "10:00", "12:00", "08:00" }, horas());
                // The first click on the room column sorts ascending, putting Alfa (12:00) ahead
                // of both Zeta rows.
                Assert.Equal(new[] { "12:00", "10:00", "08:00" }, ordenar("NombreSala"));
                // A second click on the same column reverses it; the two Zeta rows keep their date
                // order, 10:00 then 08:00, before Alfa.
                Assert.Equal(new[] { "10:00", "08:00", "12:00" }, ordenar("NombreSala"));
                // Switching column starts ascending again, giving 08:00, 10:00, 12:00.
                Assert.Equal(new[] { "08:00", "10:00", "12:00" }, ordenar("HoraInicio"));
            }
        }

        [Fact]
        public void SinNadaQueMostrarElAvisoYNuevaReservaVacia()
        {
            using (Navegador navegador = Entrar(Usuario("Nadie")))
            {
                Pagina pagina = navegador.Get("Default.aspx");
                // A user with no bookings and nothing to approve gets the information label and an
                // empty grid.
                Assert.Equal("No tiene reservas, ni reservas o recursos pendientes de aprobar.", pagina.Texto("ctl00_ContentPlaceHolder1_lblMensajeInformativo"));
                Assert.Empty(Filas(pagina, "grdMisReservas"));

                Pagina nueva = navegador.Post(pagina, new Dictionary<string, string> { { C + "btnNuevo", "Nueva reserva" } });
                // The new-booking button answers with a 301 redirect to Reserva.aspx rather than
                // rendering a page.
                Assert.Equal(HttpStatusCode.MovedPermanently, nueva.Respuesta.StatusCode);
                Assert.Equal("/Reserva.aspx", nueva.Respuesta.Headers.Location.OriginalString);
            }
        }

        [Fact]
        public void AbrirUnaSerieEnteraOSoloUnaRepeticionYCancelarAntesDeNueva()
        {
            string usuario = Usuario("Serie");
            // Three daily repetitions in state "A" starting on the first of the month, so
            // repetition 2 falls on the second.
            int serie = Reserva(Sala(Sitio.Unico("Serie")), new DateTime(2030, 4, 1), "09", usuario, "Serie", 3, "A");

            using (Navegador navegador = Entrar(usuario))
            {
                Pagina repeticion = Abrir(navegador, serie, 2);
                Assert.Equal(new[] { serie.ToString(), "02/04/2030" }, new[] { repeticion.Valor(C + "txtCodigo$textBoxResultado"), repeticion.Valor(C + "dpFechaInicio$TextBoxResultado") });
                Pagina entera = Abrir(navegador, serie);
                Assert.StartsWith("Se repite cada 1 días desde el 01/04/2030 hasta el 03/04/2030", entera.Texto("ctl00_ContentPlaceHolder1_lblInformePeriodicidad"));

                // Selects row index 1, which is repetition 2 of the series, and so brings up the
                // series dialog.
                Pagina pagina = navegador.Evento(navegador.Get("Default.aspx"), "filaSeleccionadaMisReservas", "1");
                // Cancelling the dialog stays on the home page with all three repetitions still
                // listed.
                pagina = navegador.Post(pagina, new Dictionary<string, string> { { C + "btnCancelar", "Cancelar" } });
                Assert.Equal(3, Filas(pagina, "grdMisReservas").Count);
                navegador.Post(pagina, new Dictionary<string, string> { { C + "btnNuevo", "Nueva reserva" } });
                // After Nueva reserva the booking form must not carry the series selected earlier.
                // The "?? """ treats a missing value the same as an empty one.
                Assert.Equal("", navegador.Get("Reserva.aspx").Valor(C + "txtCodigo$textBoxResultado") ?? "");
            }
        }

        [Fact]
        public void AprobarYRechazarEnMisSalasConSuRegistroSusCorreosYElCorreoQueFalla()
        {
            string responsable = Usuario("Responsable"), solicitante = Usuario("Solicitante");
            int sala = Sala(Sitio.Unico("Aula"), "F", responsable);
            DateTime dia = new DateTime(2030, 5, 6);
            int aprobada = Reserva(sala, dia, "09", solicitante, "Curso"), rechazada = Reserva(sala, dia, "10", solicitante, "Taller"),
                sinCorreo = Reserva(sala, dia, "11", solicitante, "Visita");
            // Replaces the requester address with text that is not a mail address and contains an
            // apostrophe (doubled for SQL), so sending mail for that booking fails.
            sitio.Sql("UPDATE RESERVA SET EMAIL_SOLICITANTE = 'visita sin correo''s' WHERE ID_RESERVA = " + sinCorreo);

            using (Navegador navegador = Entrar(responsable))
            {
                Pagina pagina = navegador.Get("Default.aspx");
                Assert.Equal("Mis salas (3)", pagina.Texto("ctl00_ContentPlaceHolder1_liMisSalas"));
                // Approving with no checkbox ticked is refused with a message and changes nothing.
                Assert.Equal(new[] { "Debe seleccionar algún registro." }, navegador.Evento(pagina, "AprobarMisReservasSalas", "").Mensajes());

                pagina = navegador.Evento(pagina, "AprobarMisReservasSalas", "", Marcar(pagina, "grdMisSalas", aprobada));
                Assert.Equal(new[] { "Las reservas seleccionadas se han aprobado." }, pagina.Mensajes());
                Assert.Equal(2, Filas(pagina, "grdMisSalas").Count);
                pagina = navegador.Evento(pagina, "RechazarMisReservasSalas", "", Marcar(pagina, "grdMisSalas", rechazada, sinCorreo));
                Assert.Equal(new[] { "Las reservas seleccionadas se han rechazado." }, pagina.Mensajes());
                Assert.Contains("alert ('No se han podido enviar los correos a:\\nvisita sin correo\\u0027s');", pagina.Html);
                Assert.Empty(Filas(pagina, "grdMisSalas"));
            }
            // Each approval or rejection writes a log row; OPERACION is 1 for an approval and 0
            // for a rejection, ordered by start hour.
            Assert.Equal(new[] { "1|Curso|09:00:00", "0|Taller|10:00:00", "0|Visita|11:00:00" }.Select(f => responsable + "|" + f + "|" + sala + "|2030-05-06 00:00:00|luis.martin@ralvavex.es"),
                sitio.Filas("SELECT USUARIO_OPERACION, OPERACION, DESCRIPCION, HORA_INI, ID_SALA, FECHA, CONVOCADOS FROM LOG_OPERACIONES_SALAS WHERE ID_SALA = " + sala + " ORDER BY HORA_INI"));
            // Only two mails reach the requester, one approval and one rejection. The bad address
            // gets none, and sorting keeps the comparison independent of send order.
            Assert.Equal(new[] { "Subject: GRSalas: reserva aprobada", "Subject: GRSalas: reserva rechazada" }, sitio.Correos().Where(c => c.Contains("To: " + solicitante))
                .Select(c => Regex.Match(c, "Subject: .*\\w").Value).OrderBy(a => a));

            // The requester still sees the mail-less booking because they remain its PETICIONARIO.
            // Both rejected bookings show as Cancelado.
            using (Navegador navegador = Entrar(solicitante))
                Assert.Equal(new[] { "Aceptado", "Cancelado", "Cancelado" }, Filas(navegador.Get("Default.aspx"), "grdMisReservas").Select(f => Caja(f, "txtEstado")));
        }

        [Fact]
        public void AprobarLosRecursosSeleccionadosEnMisRecursos()
        {
            string tecnico = Usuario("Tecnico"), solicitante = Usuario("Pide");
            int sala = Sala(Sitio.Unico("Salon"));
            // Creates a resource type and assigns it, for this room, to the technician, who then
            // manages that resource there.
            sitio.Sql(string.Format("INSERT INTO TIPO_RECURSO (DESC_TIPO_RECURSO) VALUES ('Proyector'); INSERT INTO SALA_TIPO_RECURSO SELECT {0}, MAX(ID_TIPO_RECURSO), '{1}' FROM TIPO_RECURSO", sala, tecnico));
            int reserva = Reserva(sala, new DateTime(2030, 5, 7), "09", solicitante, "Presentación", 2, "A");
            // Adds the resource, unmanaged (0), to every repetition of the two-day series, so the
            // technician's tab counts two rows.
            sitio.Sql("INSERT INTO RESERVA_REPETICION_TIPO_RECURSO SELECT ID_RESERVA, ID_REPETICION, (SELECT MAX(ID_TIPO_RECURSO) FROM TIPO_RECURSO), 0 FROM RESERVA_REPETICION WHERE ID_RESERVA = " + reserva);

            using (Navegador navegador = Entrar(tecnico))
            {
                Pagina pagina = navegador.Get("Default.aspx");
                Assert.Equal("Mis recursos (2)", pagina.Texto("ctl00_ContentPlaceHolder1_liMisRecursos"));
                // Take(1) ticks only the first repetition's checkbox out of the two that Marcar
                // finds for the series.
                Dictionary<string, string> primera = Marcar(pagina, "grdMisRecursos", reserva).Take(1).ToDictionary(c => c.Key, c => c.Value);
                pagina = navegador.Evento(pagina, "AprobarMisReservasRecursos", "", primera);
                Assert.Equal(new[] { "Las reservas seleccionadas se han aprobado." }, pagina.Mensajes());
                Assert.Equal("Mis recursos (1)", pagina.Texto("ctl00_ContentPlaceHolder1_liMisRecursos"));
            }
            // Only repetition 1 is marked as managed; repetition 2 stays at 0.
            Assert.Equal(new[] { "1|1", "2|0" }, sitio.Filas("SELECT ID_REPETICION, GESTIONADO FROM RESERVA_REPETICION_TIPO_RECURSO WHERE ID_RESERVA = " + reserva + " ORDER BY 1"));
        }

        #endregion

        #region Reglas de RESERVA

        [Fact]
        public void QuienVeCadaReservaEnCadaLista()
        {
            // Uses parameterized data-access calls; Insertar returns the new row's id.
            int edificio = AccesoDatos.Insertar("INSERT INTO EDIFICIO (DESC_EDIFICIO, ID_PAIS, ID_TIME_ZONE) VALUES ('Listas', 1, 1)");
            Func<string, int> sala = r => AccesoDatos.Insertar("INSERT INTO SALA (ID_EDIFICIO, DESC_SALA, TIPO_SALA, EMAIL_RESPONSABLE) VALUES (@p0, 'S', 'F', @p1)", edificio, r);
            int delJefe = sala("jefe@ralvavex.es"), deOtro = sala("otro@ralvavex.es");
            int pizarra = AccesoDatos.Insertar("INSERT INTO TIPO_RECURSO (DESC_TIPO_RECURSO) VALUES ('Pizarra')");
            AccesoDatos.Ejecutar("INSERT INTO SALA_TIPO_RECURSO VALUES (@p0, @p1, 'tecnico@ralvavex.es')", delJefe, pizarra);
            // Lambda that creates a one-repetition booking a number of days from today, in the
            // given state, with the whiteboard resource unmanaged (0).
            Func<int, int, string, string, string, char, int> reserva = (s, dias, peticionario, solicitante, descripcion, estado) =>
            {
                int id = AccesoDatos.Insertar("INSERT INTO RESERVA (ID_SALA, FECHA_INI, HORA_INI, HORA_FIN, DESCRIPCION, EMAIL_PETICIONARIO, EMAIL_SOLICITANTE)"
                    + " VALUES (@p0, @p1, '09:00:00', '10:00:00', @p2, @p3, @p4)", s, DateTime.Today.AddDays(dias), descripcion, peticionario, solicitante);
                AccesoDatos.Ejecutar("INSERT INTO RESERVA_REPETICION VALUES (@p0, 1, @p1, @p2, '09:00:00', '10:00:00', @p3);"
                    + " INSERT INTO RESERVA_REPETICION_TIPO_RECURSO VALUES (@p0, 1, @p4, 0)", id, s, DateTime.Today.AddDays(dias), estado, pizarra);
                return id;
            };
            // The five bookings differ by room, day, requester, beneficiary and state so that each
            // list below includes or leaves out a known subset.
            reserva(delJefe, 1, "ana@ralvavex.es", "ana@ralvavex.es", "Pendiente", 'P');
            reserva(delJefe, 2, "secretaria@ralvavex.es", "ana@ralvavex.es", "Para Ana", 'A');
            reserva(delJefe, 3, "ana@ralvavex.es", "luis@ralvavex.es", "Para Luis", 'C');
            reserva(delJefe, -1, "ana@ralvavex.es", "ana@ralvavex.es", "Pasada", 'P');
            reserva(deOtro, 1, "luis@ralvavex.es", "luis@ralvavex.es", "De otro", 'P');

            // A user's own list includes bookings where they are either requester or beneficiary,
            // in any state. The booking dated yesterday is left out.
            Assert.Equal(new[] { "Pendiente P", "Para Ana A", "Para Luis C" }, RESERVA.Listar_MisReservasV2("ana@ralvavex.es", "Fecha").Select(r => r.Descripcion + " " + r.Estado));
            Assert.Equal(new[] { "De otro", "Para Luis" }, RESERVA.Listar_MisReservasV2("luis@ralvavex.es", "Fecha").Select(r => r.Descripcion));
            Func<IQueryable, string[]> descripciones = l => l.Cast<ReservaPendienteDTO>().Select(r => r.Descripcion).ToArray();
            // The room manager's list holds only future pending bookings of rooms they are
            // responsible for: accepted, cancelled and past ones are missing.
            Assert.Equal(new[] { "Pendiente" }, descripciones(RESERVA.Listar_ReservasSalaResponsable("jefe@ralvavex.es", "Fecha")));
            Assert.Equal(new[] { "De otro" }, descripciones(RESERVA.Listar_ReservasSalaResponsable("otro@ralvavex.es", "Fecha")));
            // The technician sees future non-cancelled bookings with the resource in rooms where
            // they manage it. With "Descripcion desc", "Pendiente" sorts before "Para Ana", and
            // "De otro" is absent because its room has no technician for the resource.
            Assert.Equal(new[] { "Pendiente", "Para Ana" }, descripciones(RESERVA.Listar_ReservasSalaRecursosResponsable("tecnico@ralvavex.es", "Descripcion desc")));
            // The room manager has no resource assignments, so their resource list is empty.
            Assert.Empty(descripciones(RESERVA.Listar_ReservasSalaRecursosResponsable("jefe@ralvavex.es", "Fecha")));
        }

        #endregion
    }
}
