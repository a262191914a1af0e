/*
 * Tests bookings of rooms that carry an Office 365 account, whose events are stored as XML
 * calendar files under the site's App_Data/Calendarios folder, one file per room mailbox. The page
 * tests drive Reserva.aspx and Periodicidad.aspx through a Navegador by posting events, button
 * clicks and form fields, and then check either the calendar file or the site database. The rule
 * tests call the RESERVA and SALA business classes directly. Calendario both seeds a mailbox with
 * events built by EventoDe and reads it back, so a test writes the file before it opens an event
 * and reads it again after saving. Each test creates its own building and rooms, and the
 * development-mailbox test runs in a separate AppDomain that has its own copied configuration.
 */
namespace GRSalas.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using Ralsara.ExceptionManagement;
    using RALVAVEX.GRSalas.BC;
    using RALVAVEX.GraphService.dto;
    using Xunit;
    using static GRSalas.Tests.Navegador;

    /// <summary>
    /// Reservas de las salas de Office 365 (eventos del calendario de su buzón de sala en el sustituto de Graph): reservar con asistentes
    /// y serie, abrir, cambiar y borrar, y el paso entre salas del sitio y de Office 365, a través de las páginas; y las reglas de las
    /// horas ocupadas, de "Mis reservas" de Office 365 y del buzón de desarrollo. Cada prueba usa su propio buzón de sala.
    /// </summary>
    public partial class PruebasReserva
    {
        #region Ayudas de Office 365

        /// <summary>
        /// Creates a room with capacity 10 in the given building and links it to the mailbox in
        /// CUENTA_OFFICE. Passing an empty account gives the room that the move test uses as a site
        /// room.
        /// </summary>
        private int Sala365(int edificio, string cuenta)
        {
            // The description comes from Sitio.Unico, so rooms made by different tests never share
            // a name.
            sitio.Sql(string.Format("INSERT INTO SALA (ID_EDIFICIO, DESC_SALA, TIPO_SALA, CAPACIDAD, CUENTA_OFFICE) VALUES ({0}, '{1}', 'N', 10, '{2}')",
                edificio, Sitio.Unico("Sala"), cuenta));
            // Takes the new id as the largest ID_SALA, which holds only while nothing inserts
            // another room between these two statements.
            return int.Parse(sitio.Filas("SELECT MAX(ID_SALA) FROM SALA")[0]);
        }

        /// <summary>
        /// Fichero del calendario del buzón de sala en el sustituto de Office 365 del sitio; escrito con los eventos indicados si se dan.
        /// </summary>
        private XElement Calendario(string buzon, string eventos = null)
        {
            // The path is under the site root, so the page and the test read and write the same
            // file.
            string fichero = Path.Combine(sitio.Raiz, "App_Data", "Calendarios", buzon + ".xml");
            // Without events the method only reads, so it is used after the page has saved in
            // order to inspect what was stored.
            if (eventos != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fichero));
                // Replaces any earlier content, so the mailbox holds exactly the events given
                // here.
                File.WriteAllText(fichero, "<Calendario Buzon=\"" + buzon + "\">" + eventos + "</Calendario>");
            }
            // Loads even when nothing was written, so reading a mailbox that was never seeded or
            // saved to fails because the file is missing.
            return XElement.Load(fichero);
        }

        /// <summary>
        /// Builds one event organised by the test user with the subject "Reunión". The content is
        /// placed inside the element as raw XML, which is how the Asistente and Recurrencia
        /// children are passed.
        /// </summary>
        private static string EventoDe(string id, string inicio, string fin, string contenido = "")
        {
            return string.Format("<Evento Id=\"{0}\" Organizador=\"{1}\" Ubicacion=\"\" Asunto=\"Reunión\" Cuerpo=\"\" Inicio=\"{2}\" Fin=\"{3}\" EnLinea=\"false\">{4}</Evento>",
                id, Usuario, inicio, fin, contenido);
        }

        /// <summary>
        /// Un lunes de dentro de tres semanas: Mis reservas muestra las reservas de Office 365 del año siguiente.
        /// </summary>
        private static readonly DateTime Lunes = DateTime.Today.AddDays(21 - ((int)DateTime.Today.DayOfWeek + 6) % 7);

        /// <summary>
        /// Abre la reserva de Office 365 desde Mis reservas de la página de inicio, por el id de su evento.
        /// </summary>
        private static Pagina Abrir365(Navegador navegador, string evento)
        {
            // Office 365 bookings are opened by their event id rather than by a numeric booking
            // id, so this goes through the start page's list.
            return PruebasDefault.Abrir(navegador, evento);
        }

        #endregion

        #region Páginas de Office 365

        [Fact]
        public void ReservarUnaSalaDeOffice365ConAsistentesYSerie()
        {
            int edificio = Edificio(), sala = Sala365(edificio, "sala.atlantico@ralvavex.es");
            // Stores the user's preferred building and room so that Reserva.aspx starts with this
            // building.
            sitio.Sql(string.Format("INSERT OR REPLACE INTO PREFERENCIAS VALUES ('{0}', {1}, {2}, 1, 1)", Usuario, edificio, sala));

            using (Navegador navegador = Entrar())
            {
                // Moves the start date first so the room grid shows 1 April 2030 before a slot is
                // picked.
                Pagina reserva = Evento(navegador, navegador.Get("Reserva.aspx"), "CalcularPeriodicidadSalas", "dpFechaInicio$TextBoxResultado", "01/04/2030");
                // Picks the 10:00 to 11:30 slot in the Office 365 room, the same way a click on
                // the grid does.
                reserva = Evento(navegador, reserva, "ActualizarSalaHorario", "hiddenIdSala", sala.ToString(), "hiddenFecha", "01/04/2030", "hiddenHoraInicio", "10:00",
                    "hiddenHoraFin", "11:30");
                // An image button posts its click coordinates, so sending .x and .y is what makes
                // the page add an empty attendee row.
                reserva = Enviar(navegador, reserva, "imgAddAsistente.x", "1", "imgAddAsistente.y", "1", "txtDescripcion$textBoxResultado", "Comité");
                // A daily series with an interval of 1 and 3 repetitions covers 1, 2 and 3 April.
                Pagina periodicidad = Boton(navegador, Periodicidad(navegador, reserva, "D", "txtIntervaloDias$txtNumero", "1", "txtNumeroRepeticiones$txtNumero", "3"), "Guardar");
                Assert.Contains("window.parent.ActualizarDatos();", periodicidad.Html);
                // Replays the call the popup script makes, so the booking page picks up the saved
                // periodicity before Guardar is pressed.
                reserva = Evento(navegador, reserva, "ActualizarDatos");
                VaAlInicio(Boton(navegador, reserva, "Guardar", "grdAsistentes$ctl02$txtEmail", "luis.martin@ralvavex.es", "grdAsistentes$ctl02$txtNombreCompleto", "Luis Martín"));

                // The whole series is stored as one event with a Recurrencia child, not as three
                // events, so Single is expected to find exactly one.
                XElement evento = Calendario("sala.atlantico@ralvavex.es").Elements("Evento").Single();
                // The description typed on the page becomes the event's Asunto, and the times are
                // stored in ISO form.
                Assert.Equal(new[] { Usuario, "Comité", "2030-04-01T10:00:00", "2030-04-01T11:30:00" },
                    new[] { "Organizador", "Asunto", "Inicio", "Fin" }.Select(a => (string)evento.Attribute(a)));
                Assert.Equal(new[] { "luis.martin@ralvavex.es", "Luis Martín" }, new[] { "Email", "Nombre" }.Select(a => (string)evento.Element("Asistente").Attribute(a)));
                Assert.Equal("D|1|3", string.Join("|", new[] { "Tipo", "Intervalo", "Repeticiones" }.Select(a => (string)evento.Element("Recurrencia").Attribute(a))));

                // 3 April is the last day of the series, so the grid must still show the booking
                // on that day.
                Pagina rejilla = Evento(navegador, navegador.Get("Reserva.aspx"), "CalcularPeriodicidadSalas", "dpFechaInicio$TextBoxResultado", "03/04/2030");
                // Cuts the room's row out of the grid, from the hidden field that carries its id
                // up to the end of its table.
                string fila = Regex.Match(rejilla.Html, "value=\"" + sala + "\" />.*?</table>", RegexOptions.Singleline).Value;
                // 10:00 to 11:30 spans three half-hour cells, at 10:00, 10:30 and 11:00, and each
                // one must name the user as requester.
                Assert.Equal(3, Regex.Matches(fila, "title=\"Solicitante: " + Usuario + "\\(Sala: [^(]*\\((10:00|10:30|11:00)/").Count);
                // No other cell in the row may be taken, so the booking occupies exactly those
                // three cells.
                Assert.Equal(3, Regex.Matches(fila, "title=\"Solicitante: ").Count);
            }
        }

        [Fact]
        public void AbrirCambiarYBorrarUnaReservaDeOffice365()
        {
            int sala = Sala365(Edificio(), "sala.mediterraneo@ralvavex.es");
            // Four weekly repetitions on Monday and Wednesday fall on Lunes, Lunes+2, Lunes+7 and
            // Lunes+9, which is why the end date expected below is Lunes+9.
            Calendario("sala.mediterraneo@ralvavex.es", EventoDe("AAMkabrir", Lunes.ToString("yyyy-MM-dd") + "T09:00:00", Lunes.ToString("yyyy-MM-dd") + "T10:00:00",
                "<Asistente Email=\"luis.martin@ralvavex.es\" Nombre=\"Luis Martín\" Tipo=\"required\" />"
                + "<Recurrencia Tipo=\"W\" Intervalo=\"1\" Repeticiones=\"4\" Dias=\"Monday,Wednesday\" DiaMes=\"0\" />"));

            using (Navegador navegador = Entrar())
            {
                Pagina pagina = Abrir365(navegador, "AAMkabrir");
                // Each form field must be filled from the event: its id as the code, its subject,
                // its date and times, and its first attendee.
                Assert.Equal(new[] { "AAMkabrir", "Reunión", Lunes.ToString("dd/MM/yyyy"), "09:00", "10:00", Lunes.AddDays(9).ToString("dd/MM/yyyy"), "luis.martin@ralvavex.es" },
                    new[] { "txtCodigo$textBoxResultado", "txtDescripcion$textBoxResultado", "dpFechaInicio$TextBoxResultado", "txtHoraInicio$TextBoxResultado",
                        "txtHoraFin$TextBoxResultado", "txtFechaFin$textBoxResultado", "grdAsistentes$ctl02$txtEmail" }.Select(c => pagina.Valor(C + c)));
                // The room is found from the mailbox that holds the event.
                Assert.Equal(sala.ToString(), Combo(pagina, "cboSala"));
                Assert.Equal(string.Format("Se repite cada 1 semanas (lunes,miércoles )  desde el {0} hasta el {1}, de 09:00 a 10:00", Lunes.ToString("dd/MM/yyyy"), Lunes.AddDays(9).ToString("dd/MM/yyyy")),
                    pagina.Texto("ctl00_ContentPlaceHolder1_lblInformePeriodicidad"));

                // Changes only the description and the end time, so the checks that follow prove
                // the series and the attendee survive the save.
                VaAlInicio(Boton(navegador, pagina, "Guardar", "txtDescripcion$textBoxResultado", "Reunión larga", "txtHoraFin$TextBoxResultado", "11:00"));
                XElement evento = Calendario("sala.mediterraneo@ralvavex.es").Element("Evento");
                // The event keeps its id and is updated in place rather than recreated, still with
                // 4 repetitions and the same attendee.
                Assert.Equal(new[] { "AAMkabrir", "Reunión larga", Lunes.ToString("yyyy-MM-dd") + "T11:00:00", "4", "luis.martin@ralvavex.es" }, new[] { evento.Attribute("Id"),
                    evento.Attribute("Asunto"), evento.Attribute("Fin"), evento.Element("Recurrencia").Attribute("Repeticiones"), evento.Element("Asistente").Attribute("Email") }
                    .Select(a => a.Value));

                VaAlInicio(Boton(navegador, Abrir365(navegador, "AAMkabrir"), "Eliminar"));
            }
            // After the delete the file still exists but has no events, so loading it succeeds and
            // the root is empty.
            Assert.Empty(Calendario("sala.mediterraneo@ralvavex.es").Elements());
        }

        [Fact]
        public void ElIntervaloCambiadoDeUnaSerieSemanalDeOffice365SeConservaAlVolverAPeriodicidad()
        {
            Sala365(Edificio(), "sala.cantabrico@ralvavex.es");
            Calendario("sala.cantabrico@ralvavex.es", EventoDe("AAMkintervalo", Lunes.ToString("yyyy-MM-dd") + "T09:00:00", Lunes.ToString("yyyy-MM-dd") + "T10:00:00",
                "<Recurrencia Tipo=\"W\" Intervalo=\"1\" Repeticiones=\"4\" Dias=\"Monday,Wednesday\" DiaMes=\"0\" />"));

            using (Navegador navegador = Entrar())
            {
                Pagina reserva = Abrir365(navegador, "AAMkintervalo");
                // The lambda reads the variable reserva when it runs, so its second call uses the
                // page as it is after ActualizarDatos.
                Func<Pagina> periodicidad = () =>
                {
                    // The button only answers with a script that opens the popup, so the test
                    // checks that script and then loads the popup page itself.
                    Assert.Contains("AbrirEmergente('Periodicidad.aspx", Enviar(navegador, reserva, "imgAgregarPeriodicidad", "Periodicidad").Html);
                    return navegador.Get("Periodicidad.aspx");
                };
                Pagina pagina = periodicidad();
                // The first opening shows the interval stored in the event.
                Assert.Equal("1", pagina.Valor(C + "txtIntervaloSemanas$txtNumero"));
                Assert.Contains("window.parent.ActualizarDatos();", Boton(navegador, pagina, "Guardar", "txtIntervaloSemanas$txtNumero", "2").Html);
                reserva = Evento(navegador, reserva, "ActualizarDatos");
                // Reopening after ActualizarDatos must show the edited interval of 2 and not
                // reload the event's 1.
                Assert.Equal("2", periodicidad().Valor(C + "txtIntervaloSemanas$txtNumero"));
            }
        }

        [Fact]
        public void NoSePasaUnaReservaEntreSalasDelSitioYDeOffice365()
        {
            // Both rooms are in the same building, and only the first one has an Office 365
            // account.
            int edificio = Edificio(), office = Sala365(edificio, "sala.tejo@ralvavex.pt"), delSitio = Sala365(edificio, "");
            int reserva = Reserva(delSitio, Lunes.ToString("yyyy-MM-dd"), "09:00", "10:00");
            Calendario("sala.tejo@ralvavex.pt", EventoDe("AAMkmover", Lunes.ToString("yyyy-MM-dd") + "T11:00:00", Lunes.ToString("yyyy-MM-dd") + "T12:00:00"));

            using (Navegador navegador = Entrar())
            {
                // Control case: moving the site booking to another hour in its own room raises no
                // message, so the messages that follow come from the change of room type.
                Assert.Empty(Evento(navegador, Abrir(navegador, reserva), "ActualizarSalaHorario", "hiddenIdSala", delSitio.ToString(), "hiddenFecha", Lunes.ToString("dd/MM/yyyy"),
                    "hiddenHoraInicio", "15:00", "hiddenHoraFin", "16:00").Mensajes());
                // Each case opens one kind of booking and tries to move it to a room of the other
                // kind.
                var casos = new[]
                {
                    new { Abrir = (Func<Pagina>)(() => Abrir(navegador, reserva)), Sala = office,
                        Mensaje = "Está intentando traspasar una reserva de una sala que no es de tipo 'Outlook/Teams' a una sala de Outlook/Teams." },
                    new { Abrir = (Func<Pagina>)(() => Abrir365(navegador, "AAMkmover")), Sala = delSitio,
                        Mensaje = "Está intentando traspasar una reserva de tipo 'Outlook/Teams' a una sala que no es de Outlook/Teams." }
                };
                foreach (var caso in casos)
                {
                    Pagina pagina = caso.Abrir();
                    // The move is tried first through the room grid.
                    Assert.Equal(new[] { caso.Mensaje }, Evento(navegador, pagina, "ActualizarSalaHorario", "hiddenIdSala", caso.Sala.ToString(), "hiddenFecha", Lunes.ToString("dd/MM/yyyy"),
                        "hiddenHoraInicio", "15:00", "hiddenHoraFin", "16:00").Mensajes());
                    // Then through the room combo: the form is posted with the new room and with
                    // __EVENTTARGET naming the combo, so ASP.NET raises its change event.
                    pagina = navegador.Post(pagina, new Dictionary<string, string>(Formulario(pagina, "cboSala", caso.Sala.ToString())) { { "__EVENTTARGET", C + "cboSala" } });
                    // Even after the combo change, saving is refused with the same message.
                    Assert.Equal(new[] { caso.Mensaje }, Boton(navegador, pagina, "Guardar").Mensajes());
                }
            }
            // The site booking keeps its room and its 09:00 start, so neither attempted move was
            // stored.
            Assert.Equal(new[] { delSitio + "|09:00:00" }, sitio.Filas("SELECT ID_SALA, HORA_INI FROM RESERVA_REPETICION WHERE ID_RESERVA = " + reserva));
            // Office 365 bookings carry the id -1, so no row with that id means the Office 365
            // booking was not written into the site tables.
            Assert.Empty(sitio.Filas("SELECT 1 FROM RESERVA_REPETICION WHERE ID_RESERVA = -1"));
            // The event's start is still 11:00, so it was not moved either.
            Assert.Equal(Lunes.ToString("yyyy-MM-dd") + "T11:00:00", (string)Calendario("sala.tejo@ralvavex.pt").Element("Evento").Attribute("Inicio"));
        }

        #endregion

        #region Reglas de Office 365

        private static int NuevaSala365(int edificio, string cuenta)
        {
            // Uses a parameterised insert, and the value returned by AccesoDatos.Insertar is used
            // as the new room id.
            return AccesoDatos.Insertar("INSERT INTO SALA (ID_EDIFICIO, DESC_SALA, TIPO_SALA, CUENTA_OFFICE) VALUES (@p0, @p1, 'N', @p2)", edificio, Sitio.Unico("Sala"), cuenta);
        }

        /// <summary>
        /// Graba como la página una reserva nueva de Office 365 (o cambia el evento indicado) en la sala, del solicitante, con los asistentes.
        /// </summary>
        private static void Guardar365(int sala, DateTime fecha, string inicio, string fin, string solicitante, int veces = 1, string evento = "", params string[] asistentes)
        {
            // An id of 0 asks for a new event, while -1 together with an event id asks to change
            // that event. The series is daily with an interval of 1 and runs for veces days.
            RESERVA reserva = new RESERVA { ID_RESERVA = evento == "" ? 0 : -1, ID_SALA = sala, FECHA_INI = fecha, HORA_INI = TimeSpan.Parse(inicio),
                HORA_FIN = TimeSpan.Parse(fin), DESCRIPCION = "Reunión 365", EMAIL_SOLICITANTE = solicitante, TIPO_FRECUENCIA = 'D', INTERVALO = 1, REPETICIONES = veces };
            // Each attendee address becomes an AsistenteDTO, and the event id is passed so that
            // the same call can either create or update.
            reserva.Guardar365(asistentes.Select(a => new AsistenteDTO { EMAIL_ASISTENTE = a }).ToList(), solicitante, null, null, null, null, "Sala", evento, null, false);
        }

        private static string[] Horas(int edificio, int sala, DateTime dia)
        {
            // Single fails if the room is missing from the available rooms of the building and
            // day, or if it appears twice. Each busy slot becomes "start-end requester".
            return SALA.ListarSalasDisponibles(null, edificio, dia, -1, 0, null, null).Single(s => s.Codigo == sala.ToString()).Horas
                .Select(h => h.Hora_Ini + "-" + h.Hora_Fin + " " + h.Solicitante).ToArray();
        }

        [Fact]
        public void HorasOcupadasDeUnaSalaDeOffice365()
        {
            int edificio = NuevoEdificio(), sala = NuevaSala365(edificio, "sala.atlantico@ralvavex.es");
            DateTime dia = new DateTime(2030, 5, 6);
            // Two daily repetitions occupy 6 and 7 May, from 12:00 to 13:30.
            Guardar365(sala, dia, "12:00", "13:30", "luis.martin@ralvavex.es", 2);
            Guardar365(sala, dia, "09:00", "10:00", "ana.garcia@ralvavex.es");

            // The slots come ordered by start time, so ana's booking is listed first even though
            // it was saved second.
            Assert.Equal(new[] { "09:00-10:00 ana.garcia@ralvavex.es", "12:00-13:30 luis.martin@ralvavex.es" }, Horas(edificio, sala, dia));
            Assert.Equal(new[] { "12:00-13:30 luis.martin@ralvavex.es" }, Horas(edificio, sala, dia.AddDays(1)));
            // On 8 May the two-day series has ended, so the room is free.
            Assert.Empty(Horas(edificio, sala, dia.AddDays(2)));

            // 13:00 to 14:00 on 7 May overlaps the 12:00 to 13:30 repetition. The message uses the
            // culture's short date format.
            Assert.Equal("La sala ya está reservada el " + dia.AddDays(1).ToShortDateString() + " de 12:00 a 13:30.",
                Assert.Throws<BusinessException>(() => Guardar365(sala, dia.AddDays(1), "13:00", "14:00", "ana.garcia@ralvavex.es")).Message);
        }

        [Fact]
        public void MisReservasDeOffice365DelOrganizadorYDeLosAsistentes()
        {
            int sala = NuevaSala365(NuevoEdificio(), "sala.andes@ralvavex.cl");
            string nombre = new SALA(sala).DESC_SALA;
            // Only this booking has an attendee, luis.martin.
            Guardar365(sala, DateTime.Today.AddDays(9), "09:00", "10:00", "marta.ruiz@ralvavex.es", 1, "", "luis.martin@ralvavex.es");
            Guardar365(sala, DateTime.Today.AddDays(2), "11:00", "12:00", "marta.ruiz@ralvavex.es");
            // A booking three days in the past, which must not appear in Mis reservas.
            Guardar365(sala, DateTime.Today.AddDays(-3), "11:00", "12:00", "marta.ruiz@ralvavex.es");

            List<ReservasDTO> organizadas = RESERVA.Listar_MisReservas365("marta.ruiz@ralvavex.es", "Fecha desc", null);
            // "Fecha desc" lists the day+9 booking before the day+2 one, and the past booking is
            // left out.
            Assert.Equal(new[] { DateTime.Today.AddDays(9), DateTime.Today.AddDays(2) }, organizadas.Select(r => DateTime.Parse(r.Fecha)));
            Assert.All(organizadas, r => Assert.Equal(nombre, r.NombreSala));
            // The attendee sees only the booking he was invited to, under the same event id, with
            // the organiser's address.
            ReservasDTO convocada = RESERVA.Listar_MisReservas365("luis.martin@ralvavex.es", "Fecha", null).Single();
            Assert.Equal(new[] { organizadas[0].IdReserva, "marta.ruiz@ralvavex.es", "09:00:00" }, new[] { convocada.IdReserva, convocada.Email_Solicitante, convocada.HoraInicio.ToString() });

            // Saving again with the event id changes that event, so the attendee still sees one
            // booking, now starting at 09:30.
            Guardar365(sala, DateTime.Today.AddDays(9), "09:30", "10:30", "marta.ruiz@ralvavex.es", 1, convocada.IdReserva, "luis.martin@ralvavex.es");
            Assert.Equal("09:30:00", RESERVA.Listar_MisReservas365("luis.martin@ralvavex.es", "Fecha", null).Single().HoraInicio.ToString());
        }

        [Fact]
        public void ElBuzonDeDesarrolloSustituyeAlDelSolicitante()
        {
            // BC lee el AppSetting de la configuración, que no cambia una vez leída: la prueba corre en otro dominio con una copia de App.config que lo tiene
            string fichero = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".config");
            // The copy is changed only if App.config holds that key with an empty value. Otherwise
            // the domain runs without a development mailbox and the final assertion fails.
            File.WriteAllText(fichero, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)
                .Replace("\"GraphMailSolicitanteDesarrollo\" value=\"\"", "\"GraphMailSolicitanteDesarrollo\" value=\"pruebas.desarrollo@ralvavex.es\""));
            // The new domain loads the same assemblies but reads the copied configuration.
            AppDomain desarrollo = AppDomain.CreateDomain("Desarrollo", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = fichero });
            try
            {
                // Copying DataDirectory makes connection strings in the new domain resolve to the
                // same database as this one.
                desarrollo.SetData("DataDirectory", AppDomain.CurrentDomain.GetData("DataDirectory"));
                // The room is created here and its id is handed to the other domain through
                // SetData.
                desarrollo.SetData("Sala", NuevaSala365(NuevoEdificio(), "sala.tejo@ralvavex.pt"));
                // DoCallBack runs a static method in the other domain, so no instance of this
                // class has to cross between domains.
                desarrollo.DoCallBack(ReservarConElBuzonDeDesarrollo);
                // The organiser must be the development mailbox, and the booking must both open
                // and be deleted when ana.garcia's address is given.
                Assert.Equal("pruebas.desarrollo@ralvavex.es|abierta en su sala con 1 repetición|borrada", desarrollo.GetData("Resultado"));
            }
            finally
            {
                // The domain is unloaded before the file is deleted. The finally block cleans up
                // even when the assertion fails.
                AppDomain.Unload(desarrollo);
                File.Delete(fichero);
            }
        }

        /// <summary>
        /// Reserva de ana.garcia con el buzón de desarrollo: quién la organiza, cómo se abre con el buzón de ana.garcia y si se borra con él.
        /// </summary>
        private static void ReservarConElBuzonDeDesarrollo()
        {
            int sala = (int)AppDomain.CurrentDomain.GetData("Sala");
            Guardar365(sala, DateTime.Today.AddDays(5), "09:00", "10:00", "ana.garcia@ralvavex.es");
            // The booking is listed under ana.garcia's address even though its organiser is the
            // development mailbox.
            ReservasDTO reserva = RESERVA.Listar_MisReservas365("ana.garcia@ralvavex.es", "Fecha", null).Single();
            // -1 marks the RESERVA as an Office 365 booking before it is loaded by its event id.
            RESERVA abierta = new RESERVA { ID_RESERVA = -1 };
            abierta.RecuperarReserva365(reserva.IdReserva, null, "ana.garcia@ralvavex.es");
            new RESERVA().Borrar365(reserva.IdReserva, "ana.garcia@ralvavex.es", null);
            // A failed check leaves a bare "|" in its place, so the compared string shows which
            // part went wrong. An empty list for the development mailbox after the delete proves
            // the event is gone.
            AppDomain.CurrentDomain.SetData("Resultado", reserva.Email_Solicitante
                + (abierta.ID_SALA == sala && abierta.RESERVA_REPETICION.Count == 1 ? "|abierta en su sala con 1 repetición" : "|")
                + (RESERVA.Listar_MisReservas365("pruebas.desarrollo@ralvavex.es", "Fecha", null).Count == 0 ? "|borrada" : "|"));
        }

        #endregion
    }
}
