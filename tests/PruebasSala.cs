/*
 * Tests for room management, run against the shared test site and database in two ways. The page
 * tests seed buildings and rooms with raw SQL and then drive BuscarSala.aspx, Sala.aspx and their
 * pop-ups through a Navegador session. They post fields, toolbar buttons and postback events, and
 * read the results back out of the returned HTML with regular expressions. The rule tests call the
 * SALA business class directly to list, save, load and delete rooms. Each test prefixes its names
 * with Sitio.Unico, so rows left by other tests in the shared database do not match its searches
 * or its assertions.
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
    /// Salas: búsqueda, alta y edición con foto y recursos, baja y consulta de Office 365 a través de las páginas; y las reglas de SALA.
    /// </summary>
    [Collection("Sitio")]
    public class PruebasSala : IClassFixture<BaseDatos>
    {
        /// <summary>
        /// Shared site from the "Sitio" collection, used here for seeding rows and querying them
        /// with plain SQL.
        /// </summary>
        private readonly Sitio sitio;

        /// <summary>
        /// The BaseDatos argument is only requested so that xUnit builds the class fixture before
        /// the tests run; it is not kept.
        /// </summary>
        public PruebasSala(Sitio sitio, BaseDatos baseDatos)
        {
            this.sitio = sitio;
        }

        #region Ayudas

        /// <summary>
        /// Crea en el sitio un edificio con el nombre indicado y sus salas: nombre, país del edificio, tipo, capacidad, audiovisual, baja.
        /// </summary>
        private void Salas(string edificio, int pais, params object[][] salas)
        {
            // The building gets time zone 1 and repetition values 30 days and 5 times; the
            // creation test later expects exactly these two values to be copied into a new room.
            sitio.Sql(string.Format("INSERT INTO EDIFICIO (DESC_EDIFICIO, ID_PAIS, ID_TIME_ZONE, REPETICION_DIAS, REPETICION_VECES) VALUES ('{0}', {1}, 1, 30, 5)", edificio, pais));
            // Each room array is name, type, capacity, then an optional audiovisual flag at index
            // 3 and an optional baja flag at index 4, both defaulting to 0. For example, { n + "
            // Baja", "N", 4, 0, 1 } inserts a room that is not audiovisual and is marked baja. The
            // INSERT ... SELECT finds the building by its name, so a building name used twice
            // would give one room per matching building.
            foreach (object[] s in salas)
                sitio.Sql(string.Format("INSERT INTO SALA (ID_EDIFICIO, DESC_SALA, TIPO_SALA, CAPACIDAD, AUDIOVISUAL, BAJA) SELECT ID_EDIFICIO, '{1}', '{2}', {3}, {4}, {5}"
                    + " FROM EDIFICIO WHERE DESC_EDIFICIO = '{0}'", edificio, s[0], s[1], s[2], s.Length > 3 ? s[3] : 0, s.Length > 4 ? s[4] : 0));
        }

        /// <summary>
        /// Pairs are read as name, value, name, value; each name gets the C prefix. An odd number
        /// of arguments throws on the missing value, and a repeated name keeps the last value.
        /// </summary>
        private static Dictionary<string, string> Campos(params string[] pares)
        {
            Dictionary<string, string> campos = new Dictionary<string, string>();
            for (int i = 0; i < pares.Length; i += 2)
                campos[C + pares[i]] = pares[i + 1];
            return campos;
        }

        private static Pagina Buscar(Navegador navegador, string sala, params string[] pares)
        {
            // Loads a fresh search page and presses Buscar with the room-name text first; any
            // extra pairs follow it, so Buscar(navegador, n, "cboTipoSala", "F") also filters by
            // type.
            return navegador.Post(navegador.Get("BuscarSala.aspx"), Navegador.Boton("ToolbarBusqueda", "Buscar", Campos(new[] { "txtSala$textBoxResultado", sala }.Concat(pares).ToArray())));
        }

        private static Pagina Abrir(Navegador navegador, string sala)
        {
            // Opens the first row of the result, so callers rely on the wanted room being listed
            // first (n sorts before n + " Otra").
            return navegador.Evento(Buscar(navegador, sala), "filaSeleccionada", "0");
        }

        /// <summary>
        /// Envía la página con los campos indicados como lo hace el control que se ha cambiado (AutoPostBack).
        /// </summary>
        private static Pagina Cambiar(Navegador navegador, Pagina pagina, string control, Dictionary<string, string> campos)
        {
            // Copies the fields so that adding __EVENTTARGET does not change the caller's
            // dictionary, which the tests reuse for later posts.
            return navegador.Post(pagina, new Dictionary<string, string>(campos) { { "__EVENTTARGET", C + control } });
        }

        /// <summary>
        /// Nombres de las salas de la rejilla, en su orden.
        /// </summary>
        private static string[] Filas(Pagina pagina)
        {
            // Takes the text of the cell that follows the hidden txtCodigo input in each grid row.
            // Only the rows of the page currently shown are returned. HtmlDecode lets accented
            // names compare equal to the seeded text.
            return Regex.Matches(pagina.Html, "txtCodigo\"[^>]*/></td><td>([^<]*)</td>").Cast<Match>().Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToArray();
        }

        /// <summary>
        /// Valor de la opción con el texto indicado.
        /// </summary>
        private static string Opcion(Pagina pagina, string texto)
        {
            // Returns "" when no option has exactly that text, because a failed match yields an
            // empty group; the search test uses this to check that a building is not offered.
            return Regex.Match(pagina.Html, "<option value=\"(\\d+)\">" + Regex.Escape(texto) + "</option>").Groups[1].Value;
        }

        private static string Seleccionada(Pagina pagina, string combo)
        {
            // Singleline lets the lazy match run from the select's name across line breaks to its
            // first selected option. If nothing matches, the result is "".
            return Regex.Match(pagina.Html, "name=\"" + Regex.Escape(C + combo) + "\".*?selected=\"selected\" value=\"([^\"]*)\"", RegexOptions.Singleline).Groups[1].Value;
        }

        private static string Foto(Pagina pagina)
        {
            // Reads the src of the room photo image by its client id.
            return Regex.Match(pagina.Html, "id=\"ctl00_ContentPlaceHolder1_foto\" src=\"([^\"]*)\"").Groups[1].Value;
        }

        #endregion

        #region Páginas

        [Fact]
        public void BuscarPorFiltrosContarOrdenarYPaginar()
        {
            // The unique prefix keeps these twelve rooms separate from rows created by other
            // tests.
            string n = Sitio.Unico("Busca");
            // Rooms n 01 to n 11 get capacity 12 - i, so 11 down to 1, which makes capacity order
            // the reverse of name order.
            Salas(n + " Torre", 1, Enumerable.Range(1, 11).Select(i => new object[] { string.Format("{0} {1:00}", n, i), "N", 12 - i }).ToArray());
            // A second building in country 3 holds a training room with capacity 50 that is
            // audiovisual, and a room that is marked baja.
            Salas(n + " Andes", 3, new object[] { n + " Chile", "F", 50, 1 }, new object[] { n + " Baja", "N", 4, 0, 1 });

            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                Pagina lista = Buscar(navegador, n);
                // 11 + 1 = 12 records, because the baja room is left out while chkBaja is off.
                // Replacing '$' with '_' turns the C name prefix into the client id prefix.
                Assert.Equal("Resultado de la búsqueda:  [12  registros]", lista.Texto(C.Replace('$', '_') + "lblNumRegistros"));
                // The grid shows 10 rows per page, and the default order is by name.
                Assert.Equal(10, Filas(lista).Length);
                Assert.Equal(n + " 01", Filas(lista)[0]);

                // Chile is the only F room with audiovisual, so both filters together leave just
                // it.
                lista = Buscar(navegador, n, "cboTipoSala", "F", "cboVideoAudio", "A");
                Assert.Equal(new[] { n + " Chile" }, Filas(lista));
                // The result rows carry the type description and the country written as "[3]
                // Chile".
                Assert.Contains("value=\"Formación\"", WebUtility.HtmlDecode(lista.Html));
                Assert.Contains("value=\"[3]  Chile\"", WebUtility.HtmlDecode(lista.Html));
                Assert.Equal(new[] { n + " Baja" }, Filas(Buscar(navegador, n, "chkBaja", "on")));

                // Choosing country 3 limits the building combo to that country, so Andes has an
                // option value and Torre returns "".
                Pagina pais = Cambiar(navegador, navegador.Get("BuscarSala.aspx"), "cboPais", Campos("cboPais", "3"));
                string andes = Opcion(pais, n + " Andes");
                Assert.Equal("", Opcion(pais, n + " Torre"));
                // Choosing a building on its own sets the country combo to that building's
                // country.
                Pagina edificio = Cambiar(navegador, navegador.Get("BuscarSala.aspx"), "cboEdificio", Campos("cboEdificio", andes));
                Assert.Equal("3", Seleccionada(edificio, "cboPais"));
                lista = navegador.Post(edificio, Navegador.Boton("ToolbarBusqueda", "Buscar", Campos("txtSala$textBoxResultado", n, "cboPais", "3", "cboEdificio", andes)));
                Assert.Equal(new[] { n + " Chile" }, Filas(lista));

                lista = Buscar(navegador, n);
                // Posting the capacity header link twice sorts ascending first, putting n 11
                // (capacity 1) at the top. The second post switches to descending, putting Chile
                // (capacity 50) first.
                Dictionary<string, string> porCapacidad = new Dictionary<string, string> { { "__EVENTTARGET", C + "grdBuscar$ctl01$lnkCapacidad" } };
                lista = navegador.Post(lista, porCapacidad);
                Assert.Equal(n + " 11", Filas(lista)[0]);
                Assert.Contains("<th class=\"asc\"", lista.Html);
                lista = navegador.Post(lista, porCapacidad);
                Assert.Equal(n + " Chile", Filas(lista)[0]);
                // Page 2 in descending capacity holds the last two of the 12 rows: n 10 (capacity
                // 2) and n 11 (capacity 1).
                lista = navegador.Post(lista, new Dictionary<string, string> { { "__EVENTTARGET", C + "grdBuscar" }, { "__EVENTARGUMENT", "Page$2" } });
                Assert.Equal(new[] { n + " 10", n + " 11" }, Filas(lista));

                // Opening a row and pressing Salir comes back with the same sort and the same
                // page.
                lista = navegador.Post(navegador.Evento(lista, "filaSeleccionada", "0"), Navegador.Boton("ToolbarEdicion", "Salir"));
                Assert.Equal(new[] { n + " 10", n + " 11" }, Filas(lista));
                Assert.Contains("<th class=\"desc\"", lista.Html);
            }
        }

        [Fact]
        public void AbrirUnaSalaYVolverConElFiltro()
        {
            string n = Sitio.Unico("Vuelta");
            // Only room B has type E, so filtering by E puts it in row 0.
            Salas(n + " Torre", 2, new object[] { n + " A", "N", 8 }, new object[] { n + " B", "E", 9 });
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                Pagina sala = navegador.Evento(Buscar(navegador, n, "cboTipoSala", "E"), "filaSeleccionada", "0");
                Assert.EndsWith("/Sala.aspx", sala.Url.AbsolutePath);
                Assert.Equal(n + " B", sala.Valor(C + "txtNombre$textBoxResultado"));
                Assert.Equal("9", sala.Valor(C + "txtCapacidad$txtNumero"));

                // Salir restores the name text, the selected type and the filtered result from
                // before the room was opened.
                Pagina lista = navegador.Post(sala, Navegador.Boton("ToolbarEdicion", "Salir"));
                Assert.EndsWith("/BuscarSala.aspx", lista.Url.AbsolutePath);
                Assert.Equal(n, lista.Valor(C + "txtSala$textBoxResultado"));
                Assert.Equal("E", Seleccionada(lista, "cboTipoSala"));
                Assert.Equal(new[] { n + " B" }, Filas(lista));
            }
        }

        [Fact]
        public void ExportarAExcelYModoLista()
        {
            string n = Sitio.Unico("Excel");
            Salas(n + " Torre", 2, new object[] { n, "N", 14 });
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                // The Excel button only writes a script that opens the report; the report itself
                // is fetched with a separate GET in the same session and lists the rows of the
                // last search.
                Pagina lista = navegador.Post(Buscar(navegador, n), Navegador.Boton("ToolbarBusqueda", "Excel"));
                Assert.Contains("window.open('Includes/ExcelReport.aspx', 'FrmExcelReport'", lista.Html);
                Pagina excel = navegador.Get("Includes/ExcelReport.aspx");
                Assert.Contains("<th>Codigo</th><th>Descripcion</th><th>Edificio</th><th>IdPais</th><th>TipoSala</th><th>Capacidad</th>", excel.Html);
                // The match starts at the description cell, so the code cell before it is not
                // checked.
                Assert.Contains("<td>" + n + "</td><td>" + n + " Torre</td><td>2</td><td>N</td><td>14</td>", excel.Html);

                // List mode renders the page as a pop-up (emergente body).
                lista = navegador.Get("BuscarSala.aspx?TipoBusqueda=lista&Fnc_Actualiza_Busqueda=ActualizaUsuario");
                Assert.Contains("<body class=\"emergente\">", lista.Html);
                lista = navegador.Evento(navegador.Post(lista, Navegador.Boton("ToolbarBusqueda", "Buscar", Campos("txtSala$textBoxResultado", n))), "filaSeleccionada", "0");
                // Reads the digits from the value attribute that precedes txtCodigo, which is the
                // room code the pop-up hands back to its parent window.
                string id = Regex.Match(lista.Html, "value=\"(\\d+)\"[^>]*txtCodigo").Groups[1].Value;
                Assert.Contains("window.parent.ActualizaBusquedaAbogado(" + id + ",'ActualizaAbogado');", lista.Html);
            }
        }

        [Fact]
        public void CrearSalaConRecursosYMensajeDeLaReglaIncumplida()
        {
            string n = Sitio.Unico("Nueva");
            // A building with no rooms, so that the new room is the only one under it.
            Salas(n + " Torre", 1);
            sitio.Sql("INSERT INTO TIPO_RECURSO (DESC_TIPO_RECURSO) VALUES ('" + n + " Proyector'), ('" + n + " Catering')");
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                // Nuevo opens an empty Sala.aspx.
                Pagina sala = navegador.Post(navegador.Get("BuscarSala.aspx"), Navegador.Boton("ToolbarBusqueda", "Nuevo"));
                Assert.EndsWith("/Sala.aspx", sala.Url.AbsolutePath);
                // This dictionary gathers every field chosen so far and is resent with each
                // postback, so earlier choices travel with later changes.
                Dictionary<string, string> datos = Campos("txtNombre$textBoxResultado", n, "txtCapacidad$txtNumero", "12", "chkReservable", "on",
                    "chkReservableFinSemana", "on", "cboPais", "1");
                // Choosing the country fills the building combo, which is then read for the new
                // building's option value.
                sala = Cambiar(navegador, sala, "cboPais", datos);
                datos[C + "cboEdificio"] = Opcion(sala, n + " Torre");
                // Choosing the building copies its repetition values, the 30 and 5 seeded by
                // Salas.
                sala = Cambiar(navegador, sala, "cboEdificio", datos);
                Assert.Equal("30", sala.Valor(C + "txtRepeticionDias$txtNumero"));
                Assert.Equal("5", sala.Valor(C + "txtRepeticionVeces$txtNumero"));
                datos[C + "cboTipoSala"] = "F";
                // Type F is what enables the approver email input.
                sala = Cambiar(navegador, sala, "cboTipoSala", datos);
                Assert.DoesNotContain("disabled", Regex.Match(sala.Html, "<input[^>]*txtEmailAprobador[^>]*>").Value);

                // An image button is posted through its .x and .y coordinates; it is posted twice
                // to add two resource rows.
                Dictionary<string, string> anadir = new Dictionary<string, string>(datos) { { C + "imgAdd.x", "1" }, { C + "imgAdd.y", "1" } };
                sala = navegador.Post(navegador.Post(sala, anadir), anadir);
                string proyector = Opcion(sala, n + " Proyector"), catering = Opcion(sala, n + " Catering");
                // Grid row ctl02 is filled with the projector and a responsible email; row ctl03
                // is set to catering and deleted in the same post, leaving one email field.
                datos[C + "grdRecursosSala$ctl02$cboTipoRecurso"] = proyector;
                datos[C + "grdRecursosSala$ctl02$txtEmailResponsable$textBoxResultado"] = "luis.martin@ralvavex.es";
                sala = navegador.Post(sala, new Dictionary<string, string>(datos) { { C + "grdRecursosSala$ctl03$cboTipoRecurso", catering },
                    { C + "grdRecursosSala$ctl03$imgBorrarRecurso.x", "1" }, { C + "grdRecursosSala$ctl03$imgBorrarRecurso.y", "1" } });
                Assert.Single(Regex.Matches(sala.Html, "txtEmailResponsable\\$textBoxResultado\""));

                // The first Guardar has no approver email, so the F room breaks the rule and the
                // page shows only that message.
                Pagina respuesta = navegador.Post(sala, Navegador.Boton("ToolbarEdicion", "Guardar", new Dictionary<string, string>(datos)));
                Assert.Equal(new[] { "Las salas de formación y especiales necesitan el correo del responsable que aprueba sus reservas." }, respuesta.Mensajes());
                datos[C + "txtEmailAprobador$textBoxResultado"] = "marta.ruiz@ralvavex.es";
                // A password is set here so the test can later check that it is kept when the
                // field is left blank.
                datos[C + "txtPassCuenta$textBoxResultado"] = "Clave.Sala1";
                respuesta = navegador.Post(respuesta, Navegador.Boton("ToolbarEdicion", "Guardar", datos));
                Assert.EndsWith("/BuscarSala.aspx", respuesta.Url.AbsolutePath);

                // Reopening the room from the search shows what was actually saved.
                sala = Abrir(navegador, n);
                Assert.Equal("marta.ruiz@ralvavex.es", sala.Valor(C + "txtEmailAprobador$textBoxResultado"));
                Assert.Equal(datos[C + "cboEdificio"], Seleccionada(sala, "cboEdificio"));
                Assert.Contains("checked=\"checked\"", Regex.Match(sala.Html, "<input[^>]*chkReservableFinSemana[^>]*>").Value);
                Assert.Equal(proyector, Seleccionada(sala, "grdRecursosSala$ctl02$cboTipoRecurso"));
                Assert.Equal("luis.martin@ralvavex.es", sala.Valor(C + "grdRecursosSala$ctl02$txtEmailResponsable$textBoxResultado"));

                // La contraseña de la cuenta no se envía a la página, y guardar sin escribirla conserva la grabada
                Assert.DoesNotContain("Clave.Sala1", sala.Html);
                // Leaving the password field out of the post must keep the stored password, which
                // the query below reads straight from SALA.
                datos.Remove(C + "txtPassCuenta$textBoxResultado");
                Assert.EndsWith("/BuscarSala.aspx", navegador.Post(sala, Navegador.Boton("ToolbarEdicion", "Guardar", datos)).Url.AbsolutePath);
                Assert.Equal(new[] { "Clave.Sala1" }, sitio.Filas("SELECT PASS_CUENTA FROM SALA WHERE DESC_SALA = '" + n + "'"));
            }
        }

        [Fact]
        public void SubirVerYQuitarLaFoto()
        {
            string n = Sitio.Unico("Foto");
            // A second room under the same building is used to check that the upload does not leak
            // into it.
            Salas(n + " Torre", 1, new object[] { n, "N", 6 }, new object[] { n + " Otra", "N", 6 });
            byte[] imagen = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                Pagina sala = Abrir(navegador, n);
                // With no image, the placeholder path is shown.
                Assert.Equal("App_Themes/img/UI/imagen_no_disponible.png", Foto(sala));
                Assert.Contains("AbrirEmergente(&#39;SubirFichero.aspx&#39;", sala.Html);

                Pagina subida = navegador.Get("SubirFichero.aspx");
                // The file goes up through the separate upload page as multipart content in the
                // same session.
                subida = navegador.PostFichero(subida, Campos("btnSubir", "Subir"), C + "fupFichero", "sala.png", imagen);
                // The upload page only tells its parent to raise ActualizarFoto, so the test fires
                // that event on the room page itself.
                Assert.Contains("window.parent.LanzarEvento('ActualizarFoto', '');", subida.Html);
                sala = navegador.Evento(sala, "ActualizarFoto", "");
                Assert.StartsWith("MuestraImagen.aspx?id=", Foto(sala));
                // Before saving, MuestraImagen.aspx already returns the uploaded bytes unchanged.
                Assert.Equal(imagen, navegador.Get("MuestraImagen.aspx").Respuesta.Content.ReadAsByteArrayAsync().Result);

                navegador.Post(sala, Navegador.Boton("ToolbarEdicion", "Guardar"));
                // After saving, the stored photo is shown from MuestraImagen.aspx without a query
                // string.
                Assert.Equal("MuestraImagen.aspx", Foto(Abrir(navegador, n)));
                // Saving a different room must not pick up the uploaded image.
                navegador.Post(Abrir(navegador, n + " Otra"), Navegador.Boton("ToolbarEdicion", "Guardar"));
                Assert.Equal("App_Themes/img/UI/imagen_no_disponible.png", Foto(Abrir(navegador, n + " Otra")));

                sala = Abrir(navegador, n);
                // Quitar foto resets the image to the placeholder, and saving after it keeps the
                // room without a photo.
                sala = navegador.Post(sala, Campos("imgBorrarFoto", "Quitar foto"));
                Assert.Equal("App_Themes/img/UI/imagen_no_disponible.png", Foto(sala));
                navegador.Post(sala, Navegador.Boton("ToolbarEdicion", "Guardar"));
                Assert.Equal("App_Themes/img/UI/imagen_no_disponible.png", Foto(Abrir(navegador, n)));
            }
        }

        [Fact]
        public void EliminarYConReservasTrasLaSegundaConfirmacion()
        {
            string n = Sitio.Unico("Borra");
            // Room A has no reservations; room B gets one through the INSERT below.
            Salas(n + " Torre", 1, new object[] { n + " A", "N", 6 }, new object[] { n + " B", "N", 6 });
            sitio.Sql("INSERT INTO RESERVA (ID_SALA, FECHA_INI, HORA_INI, HORA_FIN) SELECT ID_SALA, '2030-01-10 00:00:00', '10:00:00', '11:00:00' FROM SALA WHERE DESC_SALA = '" + n + " B'");
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                Pagina sala = Abrir(navegador, n);
                // The first confirm runs only in the browser; the server post below skips it.
                Assert.Contains("return confirm('¿Desea eliminar el registro?')", WebUtility.HtmlDecode(sala.Html));
                Pagina lista = navegador.Post(sala, Navegador.Boton("ToolbarEdicion", "Eliminar"));
                // A disappears even from the baja search, so it was removed rather than marked.
                Assert.Equal(new[] { n + " B" }, Filas(lista));
                Assert.Empty(Filas(Buscar(navegador, n, "chkBaja", "on")));

                // Only B remains, so Abrir opens it. With reservations the server stays on the
                // page and asks for a second confirmation.
                Pagina aviso = navegador.Post(Abrir(navegador, n), Navegador.Boton("ToolbarEdicion", "Eliminar"));
                Assert.EndsWith("/Sala.aspx", aviso.Url.AbsolutePath);
                Assert.Contains("if(confirm('Existen reservas de esta sala. ¿Desea eliminarla de todos modos?')){ EliminarRegistro();}", aviso.Html);
                // Firing EliminarRegistro stands for accepting that prompt; B is marked baja and
                // appears only with chkBaja.
                lista = navegador.Evento(aviso, "EliminarRegistro", "");
                Assert.EndsWith("/BuscarSala.aspx", lista.Url.AbsolutePath);
                Assert.Empty(Filas(lista));
                Assert.Equal(new[] { n + " B" }, Filas(Buscar(navegador, n, "chkBaja", "on")));
            }
        }

        [Fact]
        public void CuentaDeOffice365RellenaLaSalaOAvisaDeQueNoExiste()
        {
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                Pagina sala = navegador.Post(navegador.Get("BuscarSala.aspx"), Navegador.Boton("ToolbarBusqueda", "Nuevo"));
                // Changing the account looks it up on Office 365 and fills in the name, capacity
                // and flags, so this test depends on that account existing there.
                sala = Cambiar(navegador, sala, "txtCuentaOffice", Campos("txtCuentaOffice", "sala.tejo@ralvavex.pt"));
                Assert.Empty(sala.Mensajes());
                Assert.Equal("Lisboa - Sala Tejo", sala.Valor(C + "txtNombre$textBoxResultado"));
                Assert.Equal("20", sala.Valor(C + "txtCapacidad$txtNumero"));
                Assert.DoesNotContain("checked", Regex.Match(sala.Html, "<input[^>]*chkAudiovisual[^>]*>").Value);
                Assert.Contains("checked", Regex.Match(sala.Html, "<input[^>]*chkVideoConferencia[^>]*>").Value);

                // For an unknown account the page shows a message, and both the name and the
                // account fields come back with no value.
                sala = Cambiar(navegador, sala, "txtCuentaOffice", Campos("txtCuentaOffice", "no.existe@ralvavex.es"));
                Assert.Equal(new[] { "Esta sala no existe." }, sala.Mensajes());
                Assert.Null(sala.Valor(C + "txtNombre$textBoxResultado"));
                Assert.Null(sala.Valor(C + "txtCuentaOffice"));
            }
        }

        #endregion

        #region Reglas de SALA

        /// <summary>
        /// The responsible email is always set so that F and E rooms pass the approver rule; each
        /// resource id gets its own responsible email. Guardar stores the room and its ID_SALA is
        /// used afterwards.
        /// </summary>
        private static SALA Nueva(string nombre, int edificio, char tipo, int capacidad, params int[] recursos)
        {
            SALA sala = new SALA { DESC_SALA = nombre, ID_EDIFICIO = edificio, TIPO_SALA = tipo, CAPACIDAD = capacidad, EMAIL_RESPONSABLE = "marta.ruiz@ralvavex.es" };
            sala.SALA_TIPO_RECURSO.AddRange(recursos.Select(r => new SALA_TIPO_RECURSO { ID_TIPO_RECURSO = r, EMAIL_RESPONSABLE = "luis.martin@ralvavex.es" }));
            sala.Guardar();
            return sala;
        }

        /// <summary>
        /// Creates the building through its business class and returns the id that Guardar
        /// assigned.
        /// </summary>
        private static int Edificio(int pais)
        {
            EDIFICIO edificio = new EDIFICIO { DESC_EDIFICIO = Sitio.Unico("Edificio"), ID_PAIS = pais, ID_TIME_ZONE = 1 };
            edificio.Guardar();
            return edificio.ID_EDIFICIO;
        }

        [Fact]
        public void ListarFiltraPorCadaFiltroYOrdena()
        {
            string n = Sitio.Unico("Reglas");
            int madrid = Edificio(1), lisboa = Edificio(2);
            // Insertar returns the new resource type id.
            int proyector = AccesoDatos.Insertar("INSERT INTO TIPO_RECURSO (DESC_TIPO_RECURSO) VALUES ('Proyector')");
            Nueva(n + " Azul", madrid, 'N', 10, proyector);
            SALA verde = Nueva(n + " Verde", madrid, 'F', 20);
            // Flags are set after creation and saved again, so Guardar updates an existing room.
            verde.AUDIOVISUAL = true;
            verde.Guardar();
            SALA roja = Nueva(n + " Roja", lisboa, 'E', 30);
            roja.VIDEOCONFERENCIA = true;
            roja.Guardar();
            SALA gris = Nueva(n + " Gris", lisboa, 'N', 5);
            gris.BAJA = true;
            gris.Guardar();

            Func<IQueryable, string[]> nombres = l => l.Cast<SalaBusquedaDTO>().Select(s => s.Descripcion).ToArray();
            // The lowercased prefix still matches, so the name filter ignores case; Gris is left
            // out because the baja argument is false.
            Assert.Equal(new[] { n + " Azul", n + " Roja", n + " Verde" }, nombres(SALA.Listar(n.ToLower(), null, null, null, null, false, null, null, "Descripcion")));
            // The arguments are name, country, building, type, resource, baja, audiovisual,
            // videoconference and sort expression. Descending capacity gives 30, 20, 10.
            Assert.Equal(new[] { n + " Roja", n + " Verde", n + " Azul" }, nombres(SALA.Listar(n, null, null, null, null, false, null, null, "Capacidad desc")));
            // Country 2 holds Roja and Gris, but Gris is baja, so only Roja is returned.
            Assert.Equal(new[] { n + " Roja" }, nombres(SALA.Listar(n, 2, null, null, null, false, null, null, "Descripcion")));
            Assert.Equal(new[] { n + " Azul", n + " Verde" }, nombres(SALA.Listar(n, null, madrid, null, null, false, null, null, "Descripcion")));
            Assert.Equal(new[] { n + " Verde" }, nombres(SALA.Listar(n, null, null, 'F', null, false, null, null, "Descripcion")));
            Assert.Equal(new[] { n + " Azul" }, nombres(SALA.Listar(n, null, null, null, proyector, false, null, null, "Descripcion")));
            Assert.Equal(new[] { n + " Verde" }, nombres(SALA.Listar(n, null, null, null, null, false, true, null, "Descripcion")));
            Assert.Equal(new[] { n + " Roja" }, nombres(SALA.Listar(n, null, null, null, null, false, null, true, "Descripcion")));
            Assert.Equal(new[] { n + " Gris" }, nombres(SALA.Listar(n, null, null, null, null, true, null, null, "Descripcion")));
        }

        [Fact]
        public void GuardarValidaYGrabaLaSalaConSusRecursosYSuFoto()
        {
            // A blank name, no building, type '\0', a resource with id int.MinValue and an empty
            // email each fail a rule. All five messages come back in one exception, joined by
            // <br/> in this order.
            SALA mala = new SALA { DESC_SALA = " ", TIPO_SALA = '\0' };
            mala.SALA_TIPO_RECURSO.Add(new SALA_TIPO_RECURSO { ID_TIPO_RECURSO = int.MinValue, EMAIL_RESPONSABLE = "" });
            BusinessException error = Assert.Throws<BusinessException>(() => mala.Guardar());
            Assert.Equal("El nombre de la sala es obligatorio.<br/>Debe seleccionar el edificio de la sala.<br/>Debe seleccionar el tipo de sala.<br/>"
                + "Debe seleccionar el tipo de recurso de cada recurso de la sala.<br/>Debe indicar el correo del responsable de cada recurso de la sala.", error.Message);
            // Resource id 7 twice is the only broken rule here, since Nueva sets the approver
            // email for the E room.
            error = Assert.Throws<BusinessException>(() => Nueva("Sala", Edificio(1), 'E', 4, 7, 7));
            Assert.Equal("Un tipo de recurso no puede estar dos veces en la sala.", error.Message);
            // EMAIL_RESPONSABLE is the approver email that the F and E rule checks.
            SALA sinResponsable = new SALA { DESC_SALA = "Sala", ID_EDIFICIO = Edificio(1), TIPO_SALA = 'F' };
            Assert.Equal("Las salas de formación y especiales necesitan el correo del responsable que aprueba sus reservas.",
                Assert.Throws<BusinessException>(() => sinResponsable.Guardar()).Message);

            int edificio = Edificio(3);
            // The room is saved with resources 1 and 2, then changed and saved again. Removing the
            // first resource must delete it from the stored set.
            SALA sala = Nueva(Sitio.Unico("Guarda"), edificio, 'N', 8, 1, 2);
            sala.IMAGEN = new byte[] { 1, 2, 3 };
            sala.REPETICION_DIAS = 15;
            sala.SALA_TIPO_RECURSO.RemoveAt(0);
            sala.Guardar();

            // Loading by name and saving without changes must leave the stored room as it is.
            SALA porNombre = new SALA();
            porNombre.Obtener(sala.DESC_SALA);
            porNombre.Guardar();

            SALA leida = new SALA(sala.ID_SALA);
            Assert.Equal(sala.DESC_SALA, leida.DESC_SALA);
            Assert.Equal('N', leida.TIPO_SALA);
            // EDIFICIO is loaded with the room and gives country 3.
            Assert.Equal(3, leida.EDIFICIO.ID_PAIS);
            Assert.Equal(15, leida.REPETICION_DIAS);
            Assert.Equal(new byte[] { 1, 2, 3 }, leida.IMAGEN.ToArray());
            Assert.Equal(new[] { 2 }, leida.SALA_TIPO_RECURSO.Select(r => r.ID_TIPO_RECURSO));
        }

        [Fact]
        public void BorrarEliminaLaSalaODaDeBajaLaQueTieneReservas()
        {
            int edificio = Edificio(1);
            // A room with no reservations has no relations, so Borrar deletes it together with its
            // resource rows.
            SALA libre = Nueva(Sitio.Unico("Libre"), edificio, 'N', 4, 1);
            Assert.False(libre.ExisteRelaciones());
            libre.Borrar();
            Assert.Equal(0L, AccesoDatos.Escalar("SELECT COUNT(*) FROM SALA WHERE ID_SALA = @p0", libre.ID_SALA));
            Assert.Equal(0L, AccesoDatos.Escalar("SELECT COUNT(*) FROM SALA_TIPO_RECURSO WHERE ID_SALA = @p0", libre.ID_SALA));

            SALA reservada = Nueva(Sitio.Unico("Reservada"), edificio, 'N', 4);
            // Once it has a reservation, Borrar only marks the room baja and keeps the
            // reservation.
            AccesoDatos.Ejecutar("INSERT INTO RESERVA (ID_SALA, FECHA_INI, HORA_INI, HORA_FIN) VALUES (@p0, @p1, @p2, @p3)",
                reservada.ID_SALA, new DateTime(2030, 1, 10), new TimeSpan(10, 0, 0), new TimeSpan(11, 0, 0));
            Assert.True(reservada.ExisteRelaciones());
            reservada.Borrar();
            Assert.True(new SALA(reservada.ID_SALA).BAJA);
            Assert.Equal(1L, AccesoDatos.Escalar("SELECT COUNT(*) FROM RESERVA WHERE ID_SALA = @p0", reservada.ID_SALA));

            // Una repetición cambiada a otra sala también la usa
            SALA repetida = Nueva(Sitio.Unico("Repetida"), edificio, 'N', 4);
            // The repetition copies the reservation but points to the new room, and that alone
            // counts as a relation, so this room is also marked baja.
            AccesoDatos.Ejecutar("INSERT INTO RESERVA_REPETICION (ID_RESERVA, ID_REPETICION, ID_SALA, FECHA, HORA_INI, HORA_FIN) SELECT ID_RESERVA, 2, @p0, FECHA_INI, HORA_INI, HORA_FIN"
                + " FROM RESERVA WHERE ID_SALA = @p1", repetida.ID_SALA, reservada.ID_SALA);
            repetida.Borrar();
            Assert.True(new SALA(repetida.ID_SALA).BAJA);
        }

        #endregion
    }
}
