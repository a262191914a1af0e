/*
 * Tests the user search page, the user edit page and the directory person picker by posting forms
 * through a Navegador session, then checks the USUARIO business rules directly. Form data comes
 * from Campos, which prefixes each control name and adds the Activo box, with Filtro and Edicion
 * supplying the search and edit field sets. Results are read by scraping the grid with Filas or
 * Personas and the count label with Cuenta. Users are inserted with plain SQL through the shared
 * Sitio under a name from Unico, so each test's filter only matches its own rows. The directory
 * tests call Entrar with different addresses, and one of them temporarily rewrites the master data
 * XML file.
 */
namespace GRSalas.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using Ralsara.ExceptionManagement;
    using RALVAVEX.GRSalas.BC;
    using Xunit;
    using static GRSalas.Tests.Navegador;

    /// <summary>
    /// Usuarios: búsqueda, alta, edición, baja y exportación a Excel a través de las páginas, el buscador de personas del
    /// directorio (BuscarUsuarioGesusu); y las reglas de USUARIO.
    /// </summary>
    [Collection("Sitio")]
    public class PruebasUsuario : IClassFixture<BaseDatos>
    {
        private readonly Sitio sitio;

        public PruebasUsuario(Sitio sitio, BaseDatos baseDatos)
        {
            this.sitio = sitio;
        }

        #region Ayudas

        /// <summary>
        /// Campos de texto y casilla "Activo" tal como los envía el navegador (valor por control).
        /// </summary>
        private static Dictionary<string, string> Campos(bool activo, params string[] controlValor)
        {
            // Each name becomes C + name + "$textBoxResultado"; for example Campos(true,
            // "txtNombre", "x") gives that one box plus C + "chkActivo" = "on". When activo is
            // false the box is left out, as a browser leaves out an unchecked box.
            Dictionary<string, string> campos = new Dictionary<string, string>();
            for (int i = 0; i < controlValor.Length; i += 2)
                campos[C + controlValor[i] + "$textBoxResultado"] = controlValor[i + 1];
            if (activo)
                campos[C + "chkActivo"] = "on";
            return campos;
        }

        private static Dictionary<string, string> Filtro(string nombre, string apellidos = "", string email = "", bool activo = true)
        {
            // Search form: the name, surnames and email boxes, with the Activo box checked by
            // default.
            return Campos(activo, "txtNombre", nombre, "txtApellidos", apellidos, "txtEmail", email);
        }

        private static Dictionary<string, string> Edicion(string nombre, string apellido1, string email)
        {
            // Edit form: the second surname and notes are always sent empty, and the user is
            // always marked active.
            return Campos(true, "txtNombre", nombre, "txtApellido1", apellido1, "txtApellido2", "", "txtEmail", email, "txtObservaciones", "");
        }

        /// <summary>
        /// Nombre y correo de cada fila de la rejilla de BuscarUsuario, en su orden.
        /// </summary>
        private static string[] Filas(Pagina pagina)
        {
            // The first group is the text after the self-closing txtCodigo input, trimmed, and the
            // second is the next cell. They are joined with a space and HTML-decoded so that
            // accented surnames compare as plain text.
            return Regex.Matches(pagina.Html, "txtCodigo[^>]*/>\\s*([^<]*?)\\s*</td><td>([^<]*)</td>").Cast<Match>()
                .Select(m => WebUtility.HtmlDecode(m.Groups[1].Value + " " + m.Groups[2].Value)).ToArray();
        }

        /// <summary>
        /// Nombre completo de cada persona de la rejilla del buscador del directorio.
        /// </summary>
        private static string[] Personas(Pagina pagina)
        {
            // Full names are the values of the read-only txtDescripcion inputs in the picker grid.
            return Regex.Matches(pagina.Html, "value=\"([^\"]*)\" readonly=\"ReadOnly\" name=\"[^\"]*txtDescripcion\"").Cast<Match>()
                .Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToArray();
        }

        private static string Cuenta(Pagina pagina)
        {
            // This is empty when a search finds nothing, rather than showing a zero count.
            return pagina.Texto("ctl00_ContentPlaceHolder1_lblNumRegistros");
        }

        private static Pagina Buscar(Navegador navegador, Dictionary<string, string> filtro)
        {
            // Starts from a freshly loaded BuscarUsuario.aspx and sends the filter along with the
            // Buscar click.
            return navegador.Post(navegador.Get("BuscarUsuario.aspx"), Navegador.Boton("ToolbarBusqueda", "Buscar", filtro));
        }

        /// <summary>
        /// Usuarios nombre01, nombre02, ... con el apellido indicado y correo nombreNN@ralvavex.es.
        /// </summary>
        private void Usuarios(string nombre, string apellido1, int cuantos, bool activo = true)
        {
            // Numbers restart at 01 on every call, so two calls with the same nombre give users
            // with the same name and email; nombre01 appears twice.
            for (int i = 1; i <= cuantos; i++)
                sitio.Sql(string.Format("INSERT INTO USUARIO (NOMBRE, APELLIDO1, EMAIL, ACTIVO) VALUES ('{0}{1:00}', '{2}', '{0}{1:00}@ralvavex.es', {3})",
                    nombre, i, apellido1, activo ? 1 : 0));
        }

        private static string Unico(string nombre)
        {
            // Six hex characters follow the given word, so each test's filter text is unique.
            return nombre + Guid.NewGuid().ToString("N").Substring(0, 6);
        }

        #endregion

        #region Búsqueda de usuarios

        [Fact]
        public void BuscarPorNombreApellidosCorreoYActivoConSuCuenta()
        {
            string n = Unico("busca");
            // Two active users, n01 and n02, and one inactive user that also gets n01.
            Usuarios(n, "Activo", 2);
            Usuarios(n, "Inactivo", 1, false);
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                // The surname text "activ" also sits inside "Inactivo", so it is the Activo box
                // that brings the count to 2.
                Pagina lista = Buscar(navegador, Filtro(n, "activ", "ralvavex.es"));
                Assert.Equal("Resultado de la búsqueda:  [2  registros]", Cuenta(lista));
                Assert.Equal(new[] { n + "01 Activo " + n + "01@ralvavex.es", n + "02 Activo " + n + "02@ralvavex.es" }, Filas(lista));

                // With Activo unchecked, the search returns only inactive users.
                Assert.Equal(new[] { n + "01 Inactivo " + n + "01@ralvavex.es" }, Filas(Buscar(navegador, Filtro(n, activo: false))));
                // No email contains "nadie", so the grid is empty and the count label is blank.
                Pagina nada = Buscar(navegador, Filtro(n, "", "nadie"));
                Assert.Empty(Filas(nada));
                Assert.Equal(string.Empty, Cuenta(nada));
            }
        }

        [Fact]
        public void OrdenarPorUnaCabeceraYAlReves()
        {
            string n = Unico("orden");
            Usuarios(n, "Apellido", 3);
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                Pagina lista = Buscar(navegador, Filtro(n));
                // The header click is posted with the filter so that the sort applies to the same
                // rows.
                Dictionary<string, string> cabecera = Filtro(n);
                cabecera["__EVENTTARGET"] = C + "grdBuscar$ctl01$lnkEmail";

                // The first click sorts by email ascending and marks the header asc, and a second
                // click on the same header reverses it.
                Pagina asc = navegador.Post(lista, cabecera);
                Assert.Equal(n + "01 Apellido " + n + "01@ralvavex.es", Filas(asc)[0]);
                Assert.Contains("<th class=\"asc\"", asc.Html);

                Pagina desc = navegador.Post(asc, cabecera);
                // Substring skips the name prefix n to pick out the two-digit number of each row.
                Assert.Equal(new[] { "03", "02", "01" }, Filas(desc).Select(f => f.Substring(n.Length, 2)));
                Assert.Contains("<th class=\"desc\"", desc.Html);
            }
        }

        [Fact]
        public void PaginarAbrirUnaFilaYVolverConElFiltro()
        {
            string n = Unico("pagina");
            Usuarios(n, "Paginado", 12);
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                Pagina lista = Buscar(navegador, Filtro(n));
                // Twelve matches, with ten rows per page.
                Assert.Equal(10, Filas(lista).Length);
                Dictionary<string, string> paginar = Filtro(n);
                paginar["__EVENTTARGET"] = C + "grdBuscar";
                // Page$2 asks the grid for its second page, which holds users 11 and 12.
                paginar["__EVENTARGUMENT"] = "Page$2";
                Pagina segunda = navegador.Post(lista, paginar);
                Assert.Equal(new[] { n + "11 Paginado " + n + "11@ralvavex.es", n + "12 Paginado " + n + "12@ralvavex.es" }, Filas(segunda));

                // Row index 1 is the second row of the page on view, so it opens user n12, not the
                // second user overall.
                Pagina usuario = navegador.Evento(segunda, "filaSeleccionada", "1", Filtro(n));
                Assert.EndsWith("/Usuario.aspx", usuario.Url.AbsolutePath);
                Assert.Equal(n + "12", usuario.Valor(C + "txtNombre$textBoxResultado"));
                Assert.Equal(n + "12@ralvavex.es", usuario.Valor(C + "txtEmail$textBoxResultado"));

                // Salir posts the edit fields and returns to the search page with the name filter
                // restored and the count covering all twelve matches.
                Pagina vuelta = navegador.Post(usuario, Navegador.Boton("ToolbarEdicion", "Salir", Edicion(n + "12", "Paginado", n + "12@ralvavex.es")));
                Assert.EndsWith("/BuscarUsuario.aspx", vuelta.Url.AbsolutePath);
                Assert.Equal(n, vuelta.Valor(C + "txtNombre$textBoxResultado"));
                Assert.Equal("Resultado de la búsqueda:  [12  registros]", Cuenta(vuelta));
            }
        }

        [Fact]
        public void ExportarLaListaAExcel()
        {
            string n = Unico("excel");
            Usuarios(n, "Exportado", 1);
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                // Excel answers with a script that opens Includes/ExcelReport.aspx, rather than
                // with a file.
                Pagina excel = navegador.Post(Buscar(navegador, Filtro(n)), Navegador.Boton("ToolbarBusqueda", "Excel", Filtro(n)));
                Assert.Contains("window.open('Includes/ExcelReport.aspx', 'FrmExcelReport'", excel.Html);

                // ExcelReport.aspx (de la exportación común) envía el listado que la página ha dejado en la sesión
                if (File.Exists(Path.Combine(sitio.Raiz, "Includes", "ExcelReport.aspx")))
                {
                    // Fetched only where the site has this page; it must return 200 as an
                    // attachment that holds the listed user's email.
                    Pagina fichero = navegador.Get("Includes/ExcelReport.aspx");
                    Assert.Equal(HttpStatusCode.OK, fichero.Respuesta.StatusCode);
                    Assert.Contains("attachment", fichero.Respuesta.Content.Headers.ContentDisposition.ToString());
                    Assert.Contains(n + "01@ralvavex.es", fichero.Html);
                }
            }
        }

        #endregion

        #region Edición de usuarios

        [Fact]
        public void CrearUsuarioMuestraLaReglaRotaYLoGuarda()
        {
            string n = Unico("alta");
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                // Nuevo from the search page opens Usuario.aspx with Activo checked.
                Pagina nuevo = navegador.Post(Buscar(navegador, Filtro(n)), Navegador.Boton("ToolbarBusqueda", "Nuevo", Filtro(n)));
                Assert.EndsWith("/Usuario.aspx", nuevo.Url.AbsolutePath);
                Assert.Contains("name=\"" + C + "chkActivo\" checked=\"checked\"", nuevo.Html);

                // An empty name together with an email already held by an existing user produces
                // one message with both rules joined by <br/>.
                Pagina error = navegador.Post(nuevo, Navegador.Boton("ToolbarEdicion", "Guardar", Edicion("", "Nuevo", "ana.garcia@ralvavex.es")));
                Assert.Equal(new[] { "Debe indicar el nombre.<br/>Ya existe un usuario con el correo electrónico indicado." }, error.Mensajes());

                // A valid save returns to the search list, which then shows just the new user
                // under the earlier filter.
                Pagina lista = navegador.Post(error, Navegador.Boton("ToolbarEdicion", "Guardar", Edicion(n, "Nuevo", n + "@ralvavex.es")));
                Assert.EndsWith("/BuscarUsuario.aspx", lista.Url.AbsolutePath);
                Assert.Equal(new[] { n + " Nuevo " + n + "@ralvavex.es" }, Filas(lista));
            }
        }

        [Fact]
        public void EditarGuardarYBorrarUsuario()
        {
            string n = Unico("edita");
            Usuarios(n, "Antes", 1);
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                // Opening the first row of an existing user shows the LinkEliminar delete link.
                Pagina usuario = navegador.Evento(Buscar(navegador, Filtro(n)), "filaSeleccionada", "0", Filtro(n));
                Assert.Contains("LinkEliminar", usuario.Html);

                // Saving a new first surname returns to the list, which shows the change.
                Pagina lista = navegador.Post(usuario, Navegador.Boton("ToolbarEdicion", "Guardar", Edicion(n + "01", "Después", n + "01@ralvavex.es")));
                Assert.Equal(new[] { n + "01 Después " + n + "01@ralvavex.es" }, Filas(lista));

                usuario = navegador.Evento(lista, "filaSeleccionada", "0", Filtro(n));
                Assert.Equal("Después", usuario.Valor(C + "txtApellido1$textBoxResultado"));
                // Eliminar posts the form and returns to the search list, where the filter now
                // finds nobody.
                lista = navegador.Post(usuario, Navegador.Boton("ToolbarEdicion", "Eliminar", Edicion(n + "01", "Después", n + "01@ralvavex.es")));
                Assert.EndsWith("/BuscarUsuario.aspx", lista.Url.AbsolutePath);
                Assert.Empty(Filas(lista));
            }
        }

        #endregion

        #region Buscador de personas del directorio

        [Fact]
        public void ElegirPersonaDelDirectorioLaEnviaALaPaginaQueLoAbrioYCierra()
        {
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                // The picker page uses the emergente body class and lists three people before any
                // search.
                Pagina buscador = navegador.Get("BuscarUsuarioGesusu.aspx");
                Assert.Contains("<body class=\"emergente\">", buscador.Html);
                Assert.Equal(new[] { "Ana García López", "Luis Martín Sanz", "Marta Ruiz Gómez" }, Personas(buscador));

                // An uppercase "MAR" in the name box leaves one person, so this box ignores case
                // and is not matched against surnames.
                Pagina marta = navegador.Post(buscador, Navegador.Boton("ToolbarBusqueda", "Buscar", Campos(false, "txtNombre", "MAR", "txtApellido1", "", "txtApellido2", "")));
                Assert.Equal(new[] { "Marta Ruiz Gómez" }, Personas(marta));
                Assert.Equal("Resultado de la búsqueda:  [1  registros]", Cuenta(marta));

                // Choosing the row writes a script that passes the full name and email to
                // window.parent.ActualizaUsuario and then closes the modal; \r is removed so that
                // only the line order is compared.
                Pagina elegida = navegador.Evento(marta, "filaSeleccionada", "0");
                Assert.Contains("window.parent.ActualizaUsuario('Marta Ruiz Gómez','marta.ruiz@ralvavex.es');\nwindow.parent.$.modal.close();", elegida.Html.Replace("\r", ""));
            }
        }

        [Fact]
        public void BuscadorDelDirectorioSoloMuestraLasEmpresasDelUsuarioConectado()
        {
            // João trabaja en la empresa de Portugal, como Marta; Ana y Luis solo en la de España, y Camila en la de Chile
            sitio.Sql("INSERT INTO USUARIO (NOMBRE, APELLIDO1, APELLIDO2, EMAIL, ACTIVO) VALUES ('João', 'Silva', 'Costa', 'joao.silva@ralvavex.pt', 1)");
            using (Navegador navegador = new Navegador())
            {
                // Signs in as the user inserted just above.
                navegador.Entrar("joao.silva@ralvavex.pt");
                Pagina buscador = navegador.Get("BuscarUsuarioGesusu.aspx");
                // Sorted, because only the set of names matters here.
                Assert.Equal(new[] { "João Silva Costa", "Marta Ruiz Gómez" }, Personas(buscador).OrderBy(p => p));

                // A name from another company gives no rows.
                Pagina nadie = navegador.Post(buscador, Navegador.Boton("ToolbarBusqueda", "Buscar", Campos(false, "txtNombre", "Luis", "txtApellido1", "", "txtApellido2", "")));
                Assert.Empty(Personas(nadie));
            }
        }

        [Fact]
        public void BuscadorDelDirectorioSinPuestosDelUsuarioNoMuestraPersonas()
        {
            // Rosa está en los datos maestros sin ningún puesto: no hay empresas cuyas personas mostrar
            string maestro = Path.Combine(sitio.Raiz, "..", "stubs", "MaestroDatos", "MaestroDatos.xml");
            // The master data XML sits in a folder next to the site root, and its original text is
            // kept so that the finally block can put it back for later tests.
            string original = File.ReadAllText(maestro);
            sitio.Sql("INSERT INTO USUARIO (NOMBRE, APELLIDO1, APELLIDO2, EMAIL, ACTIVO) VALUES ('Rosa', 'Vega', 'Mora', 'rosa.vega@ralvavex.es', 1)");
            // A Persona element with no position is appended just before the closing tag.
            File.WriteAllText(maestro, original.Replace("</MaestroDatos>",
                "<Persona ID_PERSONA=\"90\" NOMBRE=\"Rosa\" APELLIDO1=\"Vega\" APELLIDO2=\"Mora\" EMAIL=\"rosa.vega@ralvavex.es\" /></MaestroDatos>"));
            try
            {
                using (Navegador navegador = new Navegador())
                {
                    navegador.Entrar("rosa.vega@ralvavex.es");
                    Pagina buscador = navegador.Get("BuscarUsuarioGesusu.aspx");
                    // The picker still opens on its own page, showing no people and a blank count.
                    Assert.EndsWith("/BuscarUsuarioGesusu.aspx", buscador.Url.AbsolutePath);
                    Assert.Empty(Personas(buscador));
                    Assert.Equal(string.Empty, Cuenta(buscador));
                }
            }
            finally
            {
                File.WriteAllText(maestro, original);
            }
        }

        #endregion

        #region Reglas de USUARIO

        [Fact]
        public void ListarFiltraPorNombreApellidosCorreoYActivoYOrdena()
        {
            // Three active users, one of them without a second surname, plus one inactive user who
            // shares the surname Pardo.
            foreach (string[] u in new[] { new[] { "Beatriz", "Sanz", "Pardo", "bea@x.es" }, new[] { "Alberto", "Pardo", "Gil", "alberto@y.es" }, new[] { "Carmen", "Gil", null, "carmen@x.es" } })
                new USUARIO { NOMBRE = u[0], APELLIDO1 = u[1], APELLIDO2 = u[2], EMAIL = u[3], ACTIVO = true }.Guardar();
            new USUARIO { NOMBRE = "Bernardo", APELLIDO1 = "Pardo", EMAIL = "bernardo@x.es", ACTIVO = false }.Guardar();

            // Listar returns an untyped IQueryable, so each item's EMAIL is read through
            // reflection.
            Func<IQueryable, string[]> correos = l => l.Cast<object>().Select(o => (string)o.GetType().GetProperty("EMAIL").GetValue(o, null)).ToArray();
            // The surname filter ignores case and matches either surname, so Sanz Pardo and Pardo
            // Gil both match while the inactive Pardo does not. Ordering by Descripcion puts
            // alberto before bea, and "Descripcion desc" reverses that.
            Assert.Equal(new[] { "alberto@y.es", "bea@x.es" }, correos(USUARIO.Listar("", "PARDO", "", true, "Descripcion")));
            Assert.Equal(new[] { "bea@x.es", "alberto@y.es" }, correos(USUARIO.Listar("", "pardo", "", true, "Descripcion desc")));
            // The email filter also ignores case, and a missing second surname does not drop a
            // row; results are sorted by EMAIL.
            Assert.Equal(new[] { "bea@x.es", "carmen@x.es" }, correos(USUARIO.Listar("", "", "@X.ES", true, "EMAIL")));
            // Filters combine, and "sanz pa" is matched across the two surnames as one text, which
            // excludes Pardo Gil.
            Assert.Equal(new[] { "bea@x.es" }, correos(USUARIO.Listar("bea", "sanz pa", "x.es", true, "Descripcion")));
            // Passing false lists inactive users only.
            Assert.Equal(new[] { "bernardo@x.es" }, correos(USUARIO.Listar("", "pardo", "", false, "Descripcion")));
        }

        [Fact]
        public void GuardarExigeNombreYCorreoUnicoYBorrarLoQuita()
        {
            // A blank name counts as missing, and both rule messages come in one exception joined
            // by <br/>.
            BusinessException sinDatos = Assert.Throws<BusinessException>(() => new USUARIO { NOMBRE = " ", EMAIL = "", ACTIVO = true }.Guardar());
            Assert.Equal("Debe indicar el nombre.<br/>Debe indicar el correo electrónico.", sinDatos.Message);
            // The email is compared after trimming and ignoring case, so this padded, mixed-case
            // copy of an existing address counts as a duplicate.
            BusinessException repetido = Assert.Throws<BusinessException>(() => new USUARIO { NOMBRE = "Otra", EMAIL = " ANA.garcia@ralvavex.es ", ACTIVO = true }.Guardar());
            Assert.Equal("Ya existe un usuario con el correo electrónico indicado.", repetido.Message);

            USUARIO nuevo = new USUARIO { NOMBRE = "Dario", EMAIL = "dario@ralvavex.es", ACTIVO = true };
            // The first Guardar inserts the user and sets ID_USUARIO, and the second Guardar on
            // the same object updates that row.
            nuevo.Guardar();
            Assert.True(nuevo.ID_USUARIO > 0);
            nuevo.APELLIDO1 = "Vidal";
            nuevo.Guardar();
            Assert.Equal("Vidal", new USUARIO(nuevo.ID_USUARIO).APELLIDO1);

            // After Borrar, no active user has that email.
            nuevo.Borrar();
            Assert.Null(USUARIO.ObtenerActivoPorEmail("dario@ralvavex.es"));
        }

        #endregion
    }
}
