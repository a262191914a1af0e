/*
 * Drives the resource-type search and edit pages over HTTP with a Navegador session, and
 * separately tests the TIPO_RECURSO business rules directly. Page tests build form posts with
 * Boton, which fakes an image-button click and adds prefixed field values. They read results back
 * by scraping the grid with Filas, by reading field values, or by querying the database through
 * the shared Sitio. Each page test calls Entrar on a new Navegador, and most first create their
 * own rows under a random Unico name so that searches only hit data the test made. The second
 * class calls Guardar, Borrar and the listing methods without any page.
 */
namespace GRSalas.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Ralsara.ExceptionManagement;
    using RALVAVEX.GRSalas.BC;
    using Xunit;
    using static GRSalas.Tests.Navegador;

    /// <summary>
    /// Tipos de recurso a través de las páginas BuscarTipoRecurso.aspx y TipoRecurso.aspx.
    /// </summary>
    [Collection("Sitio")]
    public class PruebasTipoRecurso
    {
        /// <summary>
        /// Full posted name of the search page's description box, where C is the content prefix
        /// brought in from Navegador, the same one Boton adds to every field name.
        /// </summary>
        private const string DESCRIPCION = C + "txtDescripcion$textBoxResultado";
        private readonly Sitio sitio;

        /// <summary>
        /// Sitio is supplied through the "Sitio" test collection, which xUnit shares among the
        /// classes in it and runs them one after another.
        /// </summary>
        public PruebasTipoRecurso(Sitio sitio)
        {
            this.sitio = sitio;
        }

        #region Ayudas

        /// <summary>
        /// Campos del botón de la barra pulsado, más los pares nombre (sin el prefijo del contenido), valor.
        /// </summary>
        private static Dictionary<string, string> Boton(string barra, string boton, params string[] pares)
        {
            // Posts both .x and .y coordinates for the button, which is how a browser submits a
            // click on an image button; for example Boton("ToolbarBusqueda", "Nuevo") yields C +
            // "ToolbarBusqueda$BotonNuevo.x" and the matching ".y", each set to "1".
            Dictionary<string, string> campos = new Dictionary<string, string>
            {
                { C + barra + "$Boton" + boton + ".x", "1" }, { C + barra + "$Boton" + boton + ".y", "1" }
            };
            // pares alternates name and value, so an odd count throws on the last pares[i + 1],
            // and a repeated name keeps the later value.
            for (int i = 0; i < pares.Length; i += 2)
                campos[C + pares[i]] = pares[i + 1];
            return campos;
        }

        private static string Descripcion(int fila)
        {
            // Row 0 maps to grdDescripcion$ctl02$txtDescripcion because the grid's header row
            // takes ctl01; rows 1 and 2 give ctl03 and ctl04.
            return "grdDescripcion$ctl0" + (fila + 2) + "$txtDescripcion";
        }

        private static Pagina Buscar(Navegador navegador, string texto, bool baja = false)
        {
            // Loads the search page afresh, so each search starts from that page rather than from
            // wherever the session currently is.
            Pagina pagina = navegador.Get("BuscarTipoRecurso.aspx");
            // chkBaja is sent as "on" to ask for withdrawn types, and as an empty value otherwise.
            return navegador.Post(pagina, Boton("ToolbarBusqueda", "Buscar", "txtDescripcion$textBoxResultado", texto, "chkBaja", baja ? "on" : ""));
        }

        /// <summary>
        /// Filas de la rejilla de búsqueda: código y descripción.
        /// </summary>
        private static List<string[]> Filas(Pagina pagina)
        {
            // Each match takes the digits right after a txtCodigo element as the code and the text
            // of the next cell as the description, giving code and description pairs in grid
            // order.
            return Regex.Matches(pagina.Html, @"txtCodigo[^>]*>(\d+)\s*</td><td>([^<]*)</td>").Cast<Match>()
                .Select(m => new[] { m.Groups[1].Value, m.Groups[2].Value }).ToList();
        }

        private Pagina Crear(Navegador navegador, string es, string en, string pt)
        {
            // Nuevo on the search page leads to the edit form, and Guardar then posts one
            // description per language row, in the order Spanish, English, Portuguese.
            Pagina nuevo = navegador.Post(navegador.Get("BuscarTipoRecurso.aspx"), Boton("ToolbarBusqueda", "Nuevo"));
            return navegador.Post(nuevo, Boton("ToolbarEdicion", "Guardar", Descripcion(0), es, Descripcion(1), en, Descripcion(2), pt));
        }

        private Pagina Abrir(Navegador navegador, string texto)
        {
            // Searches first and then raises filaSeleccionada for row 0, so the text must make the
            // wanted type the grid's first row.
            return navegador.Evento(Buscar(navegador, texto), "filaSeleccionada", "0");
        }

        private static string Unico()
        {
            // A "T" followed by eight lowercase hex characters of a new Guid, so that searches
            // filtered by it only see rows this test created, even though the database is shared.
            return "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        #endregion

        [Fact]
        public void BuscarPorDescripcionYBajaCuentaOrdenaYPagina()
        {
            string prefijo = Unico();
            // Twelve types named prefix01 to prefix12 are inserted, each with a row for language
            // 1. Only prefix12 has BAJA = 1, which leaves eleven active; last_insert_rowid() links
            // each language row to the type inserted just before it.
            for (int i = 1; i <= 12; i++)
                sitio.Sql("INSERT INTO TIPO_RECURSO (DESC_TIPO_RECURSO, BAJA) VALUES ('" + prefijo + i.ToString("00") + "', " + (i == 12 ? 1 : 0) + ");" +
                    "INSERT INTO TIPO_RECURSO_IDIOMA VALUES (last_insert_rowid(), 1, '" + prefijo + i.ToString("00") + "');");
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                // Searching with the lowercased prefix still finds rows that begin with an
                // uppercase T, so the match ignores case; the 11 hits fill a first page of 10.
                Pagina activos = Buscar(navegador, prefijo.ToLower());
                Assert.Equal("Resultado de la búsqueda:  [11  registros]", activos.Texto("ctl00_ContentPlaceHolder1_lblNumRegistros"));
                Assert.Equal(prefijo + "01", Filas(activos)[0][1]);
                Assert.Equal(10, Filas(activos).Count);

                // Page$2 is the grid's paging argument, and the second page holds only the
                // eleventh active row.
                Pagina pagina2 = navegador.Post(activos, new Dictionary<string, string> { { "__EVENTTARGET", C + "grdBuscar" }, { "__EVENTARGUMENT", "Page$2" } });
                Assert.Equal(new[] { prefijo + "11" }, Filas(pagina2).Select(f => f[1]));

                // Posting the description header link twice sorts ascending and then descending,
                // so the first row becomes prefix11 (prefix12 is withdrawn) and the header gets
                // the desc class. The filter is resent with the click.
                Dictionary<string, string> ordenar = new Dictionary<string, string> { { "__EVENTTARGET", C + "grdBuscar$ctl01$lnkDescripcion" }, { DESCRIPCION, prefijo } };
                Pagina descendente = navegador.Post(navegador.Post(activos, ordenar), ordenar);
                Assert.Equal(prefijo + "11", Filas(descendente)[0][1]);
                Assert.Contains("class=\"desc\"", descendente.Html);

                // With the withdrawn box checked, only the single BAJA row comes back.
                Assert.Equal(new[] { prefijo + "12" }, Filas(Buscar(navegador, prefijo, true)).Select(f => f[1]));
            }
        }

        [Fact]
        public void AbrirFilaYVolverConservaElFiltro()
        {
            string nombre = Unico();
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                Crear(navegador, nombre, nombre + " en", nombre + " pt");
                // Selecting the row opens TipoRecurso.aspx, with the English description in the
                // second language row.
                Pagina edicion = Abrir(navegador, nombre);
                Assert.EndsWith("/TipoRecurso.aspx", edicion.Url.AbsolutePath);
                Assert.Equal(nombre + " en", edicion.Valor(C + Descripcion(1)));

                // Salir returns to the search page with the earlier filter text back in the box
                // and the grid already showing the single match.
                Pagina vuelta = navegador.Post(edicion, Boton("ToolbarEdicion", "Salir"));
                Assert.EndsWith("/BuscarTipoRecurso.aspx", vuelta.Url.AbsolutePath);
                Assert.Equal(nombre, vuelta.Valor(DESCRIPCION));
                Assert.Equal(new[] { nombre }, Filas(vuelta).Select(f => f[1]));
            }
        }

        [Fact]
        public void ExportarAExcelAbreExcelReportConElListado()
        {
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                // Excel does not download here: the page comes back with no messages and a script
                // that opens Includes/ExcelReport.aspx in a window named FrmExcelReport.
                Pagina pagina = navegador.Post(navegador.Get("BuscarTipoRecurso.aspx"), Boton("ToolbarBusqueda", "Excel"));
                Assert.Empty(pagina.Mensajes());
                Assert.Contains("FrmBusquedaCtrlPadre = window.open('Includes/ExcelReport.aspx', 'FrmExcelReport'", pagina.Html);
            }
        }

        [Fact]
        public void ModoListaDevuelveLaFilaElegidaAQuienLaAbrio()
        {
            string nombre = Unico();
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                Crear(navegador, nombre, nombre, nombre);
                // TipoBusqueda=lista opens the page as a picker that draws no cabecera header, and
                // Fnc_Actualiza_Busqueda gives the name of the parent function that is called
                // back.
                Pagina lista = navegador.Get("BuscarTipoRecurso.aspx?TipoBusqueda=lista&Fnc_Actualiza_Busqueda=Actualiza");
                Assert.DoesNotContain("class=\"cabecera\"", lista.Html);
                lista = navegador.Post(lista, Boton("ToolbarBusqueda", "Buscar", "txtDescripcion$textBoxResultado", nombre));
                // The code of the first row is what the picker must hand back.
                string codigo = Filas(lista)[0][0];

                // Picking row 0 writes a script that calls window.parent.Actualiza with that code
                // and the function name, then closes the parent's modal.
                Pagina elegida = navegador.Evento(lista, "filaSeleccionada", "0");
                Assert.Contains("window.parent.Actualiza(" + codigo + ",'Actualiza');", elegida.Html);
                Assert.Contains("window.parent.$.modal.close();", elegida.Html);

                // El código de la fila vuelve de la página: otro texto que un código no pasa al script
                elegida = navegador.Evento(lista, "filaSeleccionada", "0", new Dictionary<string, string> { { C + "grdBuscar$ctl02$txtCodigo", codigo + "x" } });
                Assert.DoesNotContain("Actualiza(" + codigo + "x", elegida.Html);
            }
        }

        [Fact]
        public void CrearConUnaDescripcionPorIdioma()
        {
            string nombre = Unico();
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                Pagina nuevo = navegador.Post(navegador.Get("BuscarTipoRecurso.aspx"), Boton("ToolbarBusqueda", "Nuevo"));
                // The new form shows one description row per language, labelled in this order, and
                // the Portuguese row carries its flag image.
                Assert.Equal(new[] { "Español", "Inglés", "Portugués" }, Regex.Matches(nuevo.Html, "lblDescIdioma[^>]*>([^<]*)<").Cast<Match>().Select(m => m.Groups[1].Value));
                Assert.Contains("title=\"Portugués\" src=\"App_Themes/img/banderas/pt.png\"", nuevo.Html);

                // Saving with only the Spanish description fails with a single message, and the
                // next post is made from that same form.
                Pagina incompleto = navegador.Post(nuevo, Boton("ToolbarEdicion", "Guardar", Descripcion(0), nombre));
                Assert.Equal(new[] { "Debe indicar la descripción del tipo de recurso en todos los idiomas." }, incompleto.Mensajes());

                // With all three filled in, the save redirects to the search page and stores one
                // TIPO_RECURSO_IDIOMA row for each language id from 1 to 3; sitio.Filas returns
                // each row as its columns joined by |.
                Pagina guardado = navegador.Post(incompleto, Boton("ToolbarEdicion", "Guardar", Descripcion(0), nombre, Descripcion(1), "Chair", Descripcion(2), "Cadeira"));
                Assert.EndsWith("/BuscarTipoRecurso.aspx", guardado.Url.AbsolutePath);
                Assert.Equal(new[] { "1|" + nombre, "2|Chair", "3|Cadeira" }, sitio.Filas("SELECT I.ID_IDIOMA, I.DESC_TIPO_RECURSO FROM TIPO_RECURSO_IDIOMA I JOIN TIPO_RECURSO T " +
                    "ON T.ID_TIPO_RECURSO = I.ID_TIPO_RECURSO WHERE T.DESC_TIPO_RECURSO = '" + nombre + "' ORDER BY 1"));
            }
        }

        [Fact]
        public void EditarYGuardar()
        {
            string nombre = Unico();
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                Crear(navegador, nombre, "Screen", "Ecra");
                Pagina edicion = Abrir(navegador, nombre);
                // Saves over the opened type, changing only the English text; the test checks the
                // reopened form rather than the page this post returns.
                navegador.Post(edicion, Boton("ToolbarEdicion", "Guardar", Descripcion(0), nombre, Descripcion(1), "Big screen", Descripcion(2), "Ecra"));

                Assert.Equal("Big screen", Abrir(navegador, nombre).Valor(C + Descripcion(1)));
            }
        }

        [Fact]
        public void EliminarElQueNadieUsa()
        {
            string nombre = Unico();
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                Crear(navegador, nombre, nombre, nombre);
                Pagina edicion = Abrir(navegador, nombre);
                // The Eliminar link asks for confirmation in the browser, and its quotes arrive
                // HTML-encoded as &#39;.
                Assert.Contains("return confirm(&#39;¿Desea eliminar el registro?&#39;)", edicion.Html);

                // A type that no room uses is deleted outright, and the user lands back on the
                // search page.
                Pagina vuelta = navegador.Post(edicion, Boton("ToolbarEdicion", "Eliminar"));
                Assert.EndsWith("/BuscarTipoRecurso.aspx", vuelta.Url.AbsolutePath);
                Assert.Equal(new[] { "0" }, sitio.Filas("SELECT COUNT(*) FROM TIPO_RECURSO WHERE DESC_TIPO_RECURSO = '" + nombre + "'"));
            }
        }

        [Fact]
        public void EliminarElQueUsaUnaSalaPreguntaYLoDaDeBaja()
        {
            string nombre = Unico();
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                Crear(navegador, nombre, nombre, nombre);
                Pagina edicion = Abrir(navegador, nombre);
                // The code is read from the edit form so that the new room link can point at this
                // type.
                string codigo = edicion.Valor(C + "txtCodigo$textBoxResultado");
                // Linking the type to room 1 puts it in use, so Eliminar must not delete it.
                sitio.Sql("INSERT INTO SALA_TIPO_RECURSO (ID_SALA, ID_TIPO_RECURSO, EMAIL_RESPONSABLE) VALUES (1, " + codigo + ", 'ana.garcia@ralvavex.es')");

                // Instead of deleting, the response carries a ConfirmarBaja() script, and BAJA is
                // still 0.
                Pagina pregunta = navegador.Post(edicion, Boton("ToolbarEdicion", "Eliminar"));
                Assert.Contains("ConfirmarBaja();", pregunta.Html);
                Assert.Equal(new[] { "0" }, sitio.Filas("SELECT BAJA FROM TIPO_RECURSO WHERE ID_TIPO_RECURSO = " + codigo));

                // Raising darBaja answers that question: the type is withdrawn, the user returns
                // to the search page, and only a withdrawn-type search finds it.
                Pagina vuelta = navegador.Evento(pregunta, "darBaja", "");
                Assert.EndsWith("/BuscarTipoRecurso.aspx", vuelta.Url.AbsolutePath);
                Assert.Equal(new[] { nombre }, Filas(Buscar(navegador, nombre, true)).Select(f => f[1]));
            }
        }
    }

    /// <summary>
    /// Reglas de BC de los tipos de recurso: descripciones por idioma, eliminar frente a dar de baja.
    /// </summary>
    [Collection("Sitio")]
    public class PruebasReglasTipoRecurso : IClassFixture<BaseDatos>
    {
        /// <summary>
        /// Builds an unsaved type whose main description is the first argument, giving language ids
        /// 1, 2 and 3 to the descriptions in order; Nuevo("A") yields a single language row.
        /// </summary>
        private static TIPO_RECURSO Nuevo(params string[] descripciones)
        {
            TIPO_RECURSO tipo = new TIPO_RECURSO { DESC_TIPO_RECURSO = descripciones[0] };
            for (int i = 0; i < descripciones.Length; i++)
                tipo.TIPO_RECURSO_IDIOMA.Add(new TIPO_RECURSO_IDIOMA { ID_IDIOMA = i + 1, DESC_TIPO_RECURSO = descripciones[i] });
            return tipo;
        }

        [Fact]
        public void GuardarExigeUnaDescripcionEnCadaIdiomaYCadaIdiomaVeLaSuya()
        {
            // An empty English text makes Guardar throw, and so do missing English and Portuguese
            // rows.
            Assert.Throws<BusinessException>(() => Nuevo("Pizarra", "", "Quadro").Guardar());
            Assert.Throws<BusinessException>(() => Nuevo("Pizarra").Guardar());

            TIPO_RECURSO tipo = Nuevo("Pizarra", "Whiteboard", "Quadro");
            tipo.Guardar();

            // Reloading by id reads the language rows back with their IDIOMA names in id order.
            TIPO_RECURSO leido = new TIPO_RECURSO(tipo.ID_TIPO_RECURSO);
            Assert.Equal(new[] { "Español", "Inglés", "Portugués" }, leido.TIPO_RECURSO_IDIOMA.Select(d => d.IDIOMA.DESC_IDIOMA));
            // Listar filters on the description in the given language: "board" finds the English
            // Whiteboard, while the Spanish word finds nothing in English.
            int ingles = new IDIOMA("en-GB").ID_IDIOMA;
            Assert.Equal("Whiteboard", TIPO_RECURSO.Listar("board", false, ingles, "Descripcion").Single().Descripcion);
            Assert.Empty(TIPO_RECURSO.Listar("Pizarra", false, ingles, "Descripcion"));
            // Listar_LeftJoin takes a language id, and with 3 the saved type shows its Portuguese
            // text.
            Assert.Contains(TIPO_RECURSO.Listar_LeftJoin(3), t => t.Codigo == tipo.ID_TIPO_RECURSO && t.Descripcion == "Quadro");
        }

        [Fact]
        public void BorrarEliminaElQueNadieUsaYDaDeBajaElQueUsanSalasOReservas()
        {
            TIPO_RECURSO libre = Nuevo("Libre", "Free", "Livre");
            TIPO_RECURSO deSala = Nuevo("Sala", "Room", "Sala");
            TIPO_RECURSO deReserva = Nuevo("Reserva", "Booking", "Reserva");
            foreach (TIPO_RECURSO tipo in new[] { libre, deSala, deReserva })
                tipo.Guardar();
            // One type is linked to room 1 and another to booking 1 through plain SQL, with @p0
            // taking the id.
            AccesoDatos.Ejecutar("INSERT INTO SALA_TIPO_RECURSO (ID_SALA, ID_TIPO_RECURSO) VALUES (1, @p0)", deSala.ID_TIPO_RECURSO);
            AccesoDatos.Ejecutar("INSERT INTO RESERVA_TIPO_RECURSO (ID_RESERVA, ID_TIPO_RECURSO) VALUES (1, @p0)", deReserva.ID_TIPO_RECURSO);

            // ExisteRelacion is true for a link from either a room or a booking.
            Assert.False(libre.ExisteRelacion());
            Assert.True(deSala.ExisteRelacion());
            Assert.True(deReserva.ExisteRelacion());
            // Borrar deletes the unlinked type, so loading its id yields ID 0, and only sets BAJA
            // on the linked ones; Listar_LeftJoin then leaves the withdrawn types out.
            foreach (TIPO_RECURSO tipo in new[] { libre, deSala, deReserva })
                tipo.Borrar();

            Assert.Equal(0, new TIPO_RECURSO(libre.ID_TIPO_RECURSO).ID_TIPO_RECURSO);
            Assert.True(new TIPO_RECURSO(deSala.ID_TIPO_RECURSO).BAJA);
            Assert.True(new TIPO_RECURSO(deReserva.ID_TIPO_RECURSO).BAJA);
            Assert.DoesNotContain(TIPO_RECURSO.Listar_LeftJoin(1), t => t.Codigo == deSala.ID_TIPO_RECURSO);
        }
    }
}
