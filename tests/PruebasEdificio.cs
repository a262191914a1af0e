/*
 * Tests building management on two levels: through the search and edit pages over HTTP, and
 * directly through the EDIFICIO business class. Page tests seed buildings with SQL under a unique
 * name prefix and narrow every search to that prefix, so rows left by other tests don't disturb
 * counts or order. The page helpers build the posted form fields, run a search from a fresh page,
 * and read building names out of the result grid. The rule tests create buildings with Guardar and
 * check listing, validation and soft deletion on the stored rows.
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
    /// Edificios: búsqueda, alta, edición, baja y exportación a Excel a través de las páginas; y las reglas de EDIFICIO.
    /// </summary>
    [Collection("Sitio")]
    public class PruebasEdificio : IClassFixture<BaseDatos>
    {
        private readonly Sitio sitio;

        public PruebasEdificio(Sitio sitio, BaseDatos baseDatos)
        {
            this.sitio = sitio;
        }

        #region Ayudas

        /// <summary>
        /// The deleted filter checkbox is added only when it is wanted, because an unchecked box is
        /// never posted.
        /// </summary>
        private static Dictionary<string, string> Filtro(string nombre, string pais = "", string zona = "", bool baja = false)
        {
            Dictionary<string, string> campos = new Dictionary<string, string> {
                { C + "txtNombre$textBoxResultado", nombre }, { C + "cboPais", pais }, { C + "cboZonaHoraria", zona } };
            if (baja)
                campos[C + "chkBaja"] = "on";
            return campos;
        }

        /// <summary>
        /// The edit form uses the same field names as the search filter for name, country and zone,
        /// plus the address.
        /// </summary>
        private static Dictionary<string, string> Edicion(string nombre, string pais, string zona, string direccion = "")
        {
            Dictionary<string, string> campos = Filtro(nombre, pais, zona);
            campos[C + "txtDireccion$textBoxResultado"] = direccion;
            return campos;
        }

        /// <summary>
        /// Nombres de los edificios de la rejilla, en su orden.
        /// </summary>
        private static string[] Filas(Pagina pagina)
        {
            // Takes the text of the cell that follows each row's txtCodigo input, which is the
            // building name, decoded from HTML.
            return Regex.Matches(pagina.Html, "txtCodigo\"[^>]*/></td><td>([^<]*)</td>").Cast<Match>()
                .Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToArray();
        }

        private static Pagina Buscar(Navegador navegador, Dictionary<string, string> filtro)
        {
            // Every search starts from a fresh GET of the search page and then posts the toolbar's
            // Buscar button with the filter.
            return navegador.Post(navegador.Get("BuscarEdificio.aspx"), Navegador.Boton("ToolbarBusqueda", "Buscar", filtro));
        }
        #endregion

        #region Páginas

        [Fact]
        public void BuscarPorFiltrosOrdenarYPaginar()
        {
            string n = Sitio.Unico("Busca");
            // Building i gets address "Calle (12 - i)", so name order and address order run
            // opposite: "… 01" has "Calle 11" and "… 11" has "Calle 01".
            for (int i = 1; i <= 11; i++)
                sitio.Sql(string.Format("INSERT INTO EDIFICIO (DESC_EDIFICIO, DIRECCION, ID_PAIS, ID_TIME_ZONE) VALUES ('{0} {1:00}', 'Calle {2:00}', 1, 1)", n, i, 12 - i));
            sitio.Sql("INSERT INTO EDIFICIO (DESC_EDIFICIO, DIRECCION, ID_PAIS, ID_TIME_ZONE) VALUES ('" + n + " Chile', 'Calle 99', 3, 3)");
            sitio.Sql("INSERT INTO EDIFICIO (DESC_EDIFICIO, ID_PAIS, ID_TIME_ZONE, BAJA) VALUES ('" + n + " Baja', 1, 1, 1)");

            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                Pagina lista = Buscar(navegador, Filtro(n));
                // The 11 numbered buildings plus the Chile one make 12 records, while the deleted
                // one is excluded by default. The first page holds 10 of them.
                Assert.Equal("Resultado de la búsqueda:  [12  registros]", lista.Texto(C.Replace('$', '_') + "lblNumRegistros"));
                Assert.Equal(10, Filas(lista).Length);
                Assert.Equal(n + " 01", Filas(lista)[0]);

                // Country 3 and zone 3 each isolate the Chile building, and the deleted filter
                // shows only the deleted one.
                Assert.Equal(new[] { n + " Chile" }, Filas(Buscar(navegador, Filtro(n, "3"))));
                Assert.Equal(new[] { n + " Chile" }, Filas(Buscar(navegador, Filtro(n, "", "3"))));
                Assert.Equal(new[] { n + " Baja" }, Filas(Buscar(navegador, Filtro(n, baja: true))));

                lista = Buscar(navegador, Filtro(n));
                Dictionary<string, string> porDireccion = new Dictionary<string, string> { { "__EVENTTARGET", C + "grdBuscar$ctl01$lnkDireccion" } };
                // The first click sorts by address ascending, so "… 11" with "Calle 01" comes
                // first and the header gets the asc class.
                lista = navegador.Post(lista, porDireccion);
                Assert.Equal(n + " 11", Filas(lista)[0]);
                Assert.Contains("<th class=\"asc\"", lista.Html);
                // A second click sorts descending, putting "Calle 99" (Chile) first.
                lista = navegador.Post(lista, porDireccion);
                Assert.Equal(n + " Chile", Filas(lista)[0]);

                // Page 2 keeps the descending address order. Its rows are the two lowest
                // addresses, "Calle 02" and "Calle 01", that is "… 10" and "… 11".
                lista = navegador.Post(lista, new Dictionary<string, string> { { "__EVENTTARGET", C + "grdBuscar" }, { "__EVENTARGUMENT", "Page$2" } });
                Assert.Equal(new[] { n + " 10", n + " 11" }, Filas(lista));

                // Un edificio de un país que no está en los datos maestros se lista sin el nombre del país
                sitio.Sql("INSERT INTO EDIFICIO (DESC_EDIFICIO, ID_PAIS, ID_TIME_ZONE) VALUES ('" + n + " Atlántida', 99, 1)");
                Assert.Equal(new[] { n + " Atlántida" }, Filas(Buscar(navegador, Filtro(n + " Atl"))));
            }
        }

        [Fact]
        public void CrearAbrirCambiarYVolverALaBusqueda()
        {
            string n = Sitio.Unico("Torre");
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                // The toolbar's Nuevo button on the search page leads to an empty Edificio.aspx.
                Pagina edicion = navegador.Post(navegador.Get("BuscarEdificio.aspx"), Navegador.Boton("ToolbarBusqueda", "Nuevo"));
                Assert.EndsWith("/Edificio.aspx", edicion.Url.AbsolutePath);

                Pagina respuesta = navegador.Post(edicion, Navegador.Boton("ToolbarEdicion", "Guardar", Edicion(n, "1", "")));
                // Saving without a zone is refused and stays on the form with the validation
                // message.
                Assert.Equal(new[] { "Debe seleccionar la zona horaria del edificio." }, respuesta.Mensajes());

                respuesta = navegador.Post(respuesta, Navegador.Boton("ToolbarEdicion", "Guardar", Edicion(n, "1", "1", "Calle Mayor 1")));
                // A valid save returns to the search page.
                Assert.EndsWith("/BuscarEdificio.aspx", respuesta.Url.AbsolutePath);

                Pagina lista = Buscar(navegador, Filtro(n, "1"));
                // Selecting grid row 0 opens that building for editing with its stored address.
                edicion = navegador.Evento(lista, "filaSeleccionada", "0");
                Assert.EndsWith("/Edificio.aspx", edicion.Url.AbsolutePath);
                Assert.Equal("Calle Mayor 1", edicion.Valor(C + "txtDireccion$textBoxResultado"));

                // After the change is saved the search page comes back with the previous filter
                // (name prefix and country 1) re-applied. The renamed building still matches the
                // prefix.
                lista = navegador.Post(edicion, Navegador.Boton("ToolbarEdicion", "Guardar", Edicion(n + " II", "1", "2", "Calle Mayor 2")));
                Assert.Equal(n, lista.Valor(C + "txtNombre$textBoxResultado"));
                Assert.Contains("<option selected=\"selected\" value=\"1\">España</option>", WebUtility.HtmlDecode(lista.Html));
                Assert.Equal(new[] { n + " II" }, Filas(lista));
                // Zone 2 is listed with its description, not its id.
                Assert.Contains("<td>(UTC+00:00) Lisboa</td>", lista.Html);
            }
        }

        [Fact]
        public void EliminarTrasConfirmarYConSalasTrasLaSegundaConfirmacion()
        {
            string n = Sitio.Unico("Borra");
            sitio.Sql("INSERT INTO EDIFICIO (DESC_EDIFICIO, ID_PAIS, ID_TIME_ZONE) VALUES ('" + n + " A', 1, 1)");
            sitio.Sql("INSERT INTO EDIFICIO (DESC_EDIFICIO, ID_PAIS, ID_TIME_ZONE) VALUES ('" + n + " B', 1, 1)");
            sitio.Sql("INSERT INTO SALA (ID_EDIFICIO, DESC_SALA) SELECT ID_EDIFICIO, 'Sala 1' FROM EDIFICIO WHERE DESC_EDIFICIO = '" + n + " B'");

            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                Pagina edicion = navegador.Evento(Buscar(navegador, Filtro(n)), "filaSeleccionada", "0");
                // The delete button asks for confirmation in the browser only. The post below
                // skips that script and deletes building A directly.
                Assert.Contains("return confirm('¿Desea eliminar el edificio?')", WebUtility.HtmlDecode(edicion.Html));
                Pagina lista = navegador.Post(edicion, Navegador.Boton("ToolbarEdicion", "Eliminar"));
                Assert.Equal(new[] { n + " B" }, Filas(lista));

                edicion = navegador.Evento(lista, "filaSeleccionada", "0");
                // Building B has a room, so the first delete attempt stays on Edificio.aspx and
                // emits a second confirmation script that raises EliminarRegistro.
                Pagina aviso = navegador.Post(edicion, Navegador.Boton("ToolbarEdicion", "Eliminar"));
                Assert.EndsWith("/Edificio.aspx", aviso.Url.AbsolutePath);
                Assert.Contains("if(confirm('Existen salas en este edificio. ¿Desea eliminarlo de todos modos?')){ EliminarRegistro();}", aviso.Html);
                // Raising EliminarRegistro completes the deletion and goes back to the search
                // page, now empty for this prefix.
                lista = navegador.Evento(aviso, "EliminarRegistro", "");
                Assert.EndsWith("/BuscarEdificio.aspx", lista.Url.AbsolutePath);
                Assert.Empty(Filas(lista));
                // Both buildings still exist under the deleted filter, so deletion only marks
                // them.
                Assert.Equal(new[] { n + " A", n + " B" }, Filas(Buscar(navegador, Filtro(n, baja: true))));
            }
        }

        [Fact]
        public void ExportarAExcelElListadoMostrado()
        {
            string n = Sitio.Unico("Excel");
            sitio.Sql("INSERT INTO EDIFICIO (DESC_EDIFICIO, DIRECCION, ID_PAIS, ID_TIME_ZONE) VALUES ('" + n + "', 'Rua Augusta 5', 2, 2)");
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                // Exporting from a result page only injects a script that opens the report page in
                // a new window. The report is then fetched separately.
                Pagina lista = navegador.Post(Buscar(navegador, Filtro(n)), Navegador.Boton("ToolbarBusqueda", "Excel"));
                Assert.Empty(lista.Mensajes());
                Assert.Contains("window.open('Includes/ExcelReport.aspx', 'FrmExcelReport'", lista.Html);

                Pagina excel = navegador.Get("Includes/ExcelReport.aspx");
                Assert.Equal("application/vnd.ms-excel", excel.Respuesta.Content.Headers.ContentType.MediaType);
                Assert.Contains("attachment", excel.Respuesta.Content.Headers.ContentDisposition.ToString());
                Assert.Contains("<th>Descripcion</th><th>Direccion</th>", excel.Html);
                // The export keeps the country as its id (2) but writes the zone as its
                // description.
                Assert.Contains("<td>" + n + "</td><td>Rua Augusta 5</td><td>2</td><td>(UTC+00:00) Lisboa</td>", excel.Html);
                // One header row and one data row: the export holds only the building found by the
                // search.
                Assert.Equal(2, Regex.Matches(excel.Html, "<tr>").Count);
            }
        }

        [Fact]
        public void BusquedaEnModoListaDevuelveElEdificioALaVentanaPadre()
        {
            string n = Sitio.Unico("Lista");
            sitio.Sql("INSERT INTO EDIFICIO (DESC_EDIFICIO, ID_PAIS, ID_TIME_ZONE) VALUES ('" + n + "', 3, 3)");
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                // The query string switches the page to popup mode: a body with the emergente
                // class and no menu.
                Pagina lista = navegador.Get("BuscarEdificio.aspx?TipoBusqueda=lista&Fnc_Actualiza_Busqueda=ActualizaUsuario");
                Assert.Contains("<body class=\"emergente\">", lista.Html);
                Assert.DoesNotContain("class=\"menu\"", lista.Html);

                lista = navegador.Evento(navegador.Post(lista, Navegador.Boton("ToolbarBusqueda", "Buscar", Filtro(n))), "filaSeleccionada", "0");
                // Reads the selected building's id from the value attribute that precedes
                // txtCodigo.
                string id = Regex.Match(lista.Html, "value=\"(\\d+)\"[^>]*txtCodigo").Groups[1].Value;
                // In popup mode selecting a row calls the parent window's function with the id and
                // a fixed second argument instead of opening the edit page. The modal is then
                // closed.
                Assert.Contains("window.parent.ActualizaBusquedaAbogado(" + id + ",'ActualizaAbogado');", lista.Html);
                Assert.Contains("window.parent.$.modal.close();", lista.Html);
            }
        }

        #endregion

        #region Reglas de EDIFICIO

        private static EDIFICIO Nuevo(string nombre, int pais, int zona, string direccion = null)
        {
            // Guardar inserts the building and fills ID_EDIFICIO on the same object, which callers
            // then use.
            EDIFICIO edificio = new EDIFICIO { DESC_EDIFICIO = nombre, ID_PAIS = pais, ID_TIME_ZONE = zona, DIRECCION = direccion };
            edificio.Guardar();
            return edificio;
        }

        [Fact]
        public void ListarFiltraPorNombreBajaPaisYZonaYOrdena()
        {
            string n = Sitio.Unico("Reglas");
            Nuevo(n + " Oporto", 2, 2, "B");
            Nuevo(n + " Lisboa", 2, 2, "C");
            Nuevo(n + " Madrid", 1, 1, "A");
            Nuevo(n + " Viejo", 1, 1).Borrar();

            // Listar returns objects whose type isn't known here, so the name is read through
            // reflection from a property named Descripcion.
            Func<IEnumerable<object>, string[]> nombres = l => l.Select(e => (string)e.GetType().GetProperty("Descripcion").GetValue(e, null)).ToArray();
            // The name filter ignores case (a lower-cased prefix still matches), and the deleted
            // "Viejo" is left out unless asked for.
            Assert.Equal(new[] { n + " Lisboa", n + " Madrid", n + " Oporto" }, nombres(EDIFICIO.Listar(n.ToLower(), false, null, null, "Descripcion")));
            Assert.Equal(new[] { n + " Lisboa", n + " Oporto" }, nombres(EDIFICIO.Listar(n, false, 2, null, "Descripcion")));
            Assert.Equal(new[] { n + " Madrid" }, nombres(EDIFICIO.Listar(n, false, null, 1, "Descripcion")));
            Assert.Equal(new[] { n + " Viejo" }, nombres(EDIFICIO.Listar(n, true, null, null, "Descripcion")));
            // Sorting by "Direccion desc" follows the addresses C, B, A, giving Lisboa, Oporto,
            // Madrid.
            Assert.Equal(new[] { n + " Lisboa", n + " Oporto", n + " Madrid" }, nombres(EDIFICIO.Listar(n, false, null, null, "Direccion desc")));
            // ListarEdificios applies the same name, deleted and country filters but returns
            // EDIFICIO objects.
            Assert.Equal(new[] { n + " Lisboa", n + " Oporto" }, EDIFICIO.ListarEdificios(n, false, 2).Select(e => e.DESC_EDIFICIO));
        }

        [Fact]
        public void GuardarValidaYDespuesInsertaOActualiza()
        {
            // All validation failures are gathered into one exception, joined with "<br/>". A
            // blank name counts as missing, and -1 as an unselected country or zone.
            BusinessException error = Assert.Throws<BusinessException>(() => new EDIFICIO { DESC_EDIFICIO = " ", ID_PAIS = -1, ID_TIME_ZONE = -1 }.Guardar());
            Assert.Equal("El nombre del edificio es obligatorio.<br/>Debe seleccionar el país del edificio.<br/>Debe seleccionar la zona horaria del edificio.", error.Message);

            EDIFICIO edificio = Nuevo(Sitio.Unico("Guarda"), 3, 3);
            Assert.True(edificio.ID_EDIFICIO > 0);
            edificio.DIRECCION = "Avenida Providencia 1";
            edificio.REPETICION_DIAS = 30;
            // A second Guardar on an object that already has an id updates the row instead of
            // inserting another.
            edificio.Guardar();

            // Re-reading by id shows the updated fields stored, while REPETICION_VECES, never set,
            // stays null.
            EDIFICIO leido = new EDIFICIO(edificio.ID_EDIFICIO);
            Assert.Equal(edificio.DESC_EDIFICIO, leido.DESC_EDIFICIO);
            Assert.Equal("Avenida Providencia 1", leido.DIRECCION);
            Assert.Equal(30, leido.REPETICION_DIAS);
            Assert.Null(leido.REPETICION_VECES);
        }

        [Fact]
        public void BorrarDaDeBajaConYSinSalas()
        {
            EDIFICIO sinSalas = Nuevo(Sitio.Unico("SinSalas"), 1, 1);
            // ExisteRelaciones is true only once a room points to the building.
            Assert.False(sinSalas.ExisteRelaciones());
            sinSalas.Borrar();
            Assert.True(new EDIFICIO(sinSalas.ID_EDIFICIO).BAJA);

            EDIFICIO conSalas = Nuevo(Sitio.Unico("ConSalas"), 1, 1);
            AccesoDatos.Ejecutar("INSERT INTO SALA (ID_EDIFICIO, DESC_SALA) VALUES (@p0, 'Sala 1')", conSalas.ID_EDIFICIO);
            Assert.True(conSalas.ExisteRelaciones());
            // Borrar marks the building as deleted even when it has rooms. The room row is kept,
            // as the count of 1 shows.
            conSalas.Borrar();
            Assert.True(new EDIFICIO(conSalas.ID_EDIFICIO).BAJA);
            Assert.Equal(1L, AccesoDatos.Escalar("SELECT COUNT(*) FROM SALA WHERE ID_EDIFICIO = @p0", conSalas.ID_EDIFICIO));
        }

        #endregion
    }
}
