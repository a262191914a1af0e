/*
 * Tests of user preferences at two levels. The page tests seed a user, a building and two rooms
 * with SQL, log in, and post the cascading country, building and room combos of Preferencia.aspx,
 * reading the selected options back from the HTML. The rule tests create EDIFICIO and SALA
 * objects, save them, then check how PREFERENCIAS validates, reads, updates and deletes by email,
 * and which countries SALA.ListarPaisesConSalas keeps. Opciones is the one HTML parser, and
 * Seleccionada and Valor build on it. Cambiar posts a combo change as its autopostback would.
 */
namespace GRSalas.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Ralsara.ExceptionManagement;
    using RALVAVEX.GRSalas.BC;
    using RALVAVEX.GRSalas.BC.WSRalvavexBuscador;
    using Xunit;
    using static GRSalas.Tests.Navegador;

    /// <summary>
    /// Preferencias del usuario: abrirlas, elegirlas y guardarlas, y eliminarlas a través de la página; y las reglas de PREFERENCIAS
    /// y de los países con salas.
    /// </summary>
    [Collection("Sitio")]
    public class PruebasPreferencia : IClassFixture<BaseDatos>
    {
        /// <summary>
        /// Site fixture from the "Sitio" collection, used for raw SQL. The BaseDatos class fixture
        /// is requested in the constructor but not kept.
        /// </summary>
        private readonly Sitio sitio;

        public PruebasPreferencia(Sitio sitio, BaseDatos baseDatos)
        {
            this.sitio = sitio;
        }

        #region Ayudas

        /// <summary>
        /// Da de alta en el sitio a la persona de los datos maestros con el correo indicado (cada prueba la suya, para que sus
        /// preferencias sean solo de la prueba), crea un edificio de Portugal con las salas A y B, y entra con ella.
        /// </summary>
        private void Preparar(Navegador navegador, string n, string email)
        {
            // The user insert is guarded by NOT EXISTS, so tests that reuse an email keep a single
            // USUARIO row. The building gets two rooms named n A and n B.
            sitio.Sql(string.Format("INSERT INTO USUARIO (NOMBRE, APELLIDO1, EMAIL) SELECT 'Usuario', 'Prueba', '{0}' WHERE NOT EXISTS"
                + " (SELECT 1 FROM USUARIO WHERE EMAIL = '{0}');"
                + " INSERT INTO EDIFICIO (DESC_EDIFICIO, ID_PAIS, ID_TIME_ZONE) VALUES ('{1}', 2, 2);"
                + " INSERT INTO SALA (ID_EDIFICIO, DESC_SALA) SELECT ID_EDIFICIO, '{1} A' FROM EDIFICIO WHERE DESC_EDIFICIO = '{1}';"
                + " INSERT INTO SALA (ID_EDIFICIO, DESC_SALA) SELECT ID_EDIFICIO, '{1} B' FROM EDIFICIO WHERE DESC_EDIFICIO = '{1}'", email, n));
            navegador.Entrar(email);
        }

        /// <summary>
        /// Opciones del combo (valor, texto) y la seleccionada.
        /// </summary>
        private static string[] Opciones(Pagina pagina, string combo, out string seleccionada)
        {
            // The select is located by its full posted name, and Singleline lets the match span
            // the option lines. If the combo is missing, Value is "", so no options come back and
            // seleccionada is "".
            string select = Regex.Match(pagina.Html, "<select name=\"" + Regex.Escape(C + combo) + "\".*?</select>", RegexOptions.Singleline).Value;
            // This only matches when selected comes before value inside the option tag. If no
            // option is selected, the result is "".
            seleccionada = Regex.Match(select, "selected=\"selected\" value=\"([^\"]*)\"").Groups[1].Value;
            // Each option becomes "value=text". For example, <option value="7">Azul</option> gives
            // "7=Azul", and a placeholder with an empty value gives "=Seleccione".
            return Regex.Matches(select, "value=\"([^\"]*)\">([^<]*)<").Cast<Match>().Select(m => m.Groups[1].Value + "=" + m.Groups[2].Value).ToArray();
        }

        private static string Seleccionada(Pagina pagina, string combo)
        {
            string seleccionada;
            Opciones(pagina, combo, out seleccionada);
            return seleccionada;
        }

        private static string Valor(Pagina pagina, string combo, string texto)
        {
            string s;
            // This takes the first option whose text ends with texto, so a longer text with the
            // same ending also matches. It throws if none does, and returns the part before the
            // first "=".
            return Opciones(pagina, combo, out s).First(o => o.EndsWith("=" + texto)).Split('=')[0];
        }

        private static Pagina Cambiar(Navegador navegador, Pagina pagina, string combo, Dictionary<string, string> campos)
        {
            // The fields are copied, so the caller's dictionary stays unchanged, and __EVENTTARGET
            // names the combo to mimic its autopostback.
            return navegador.Post(pagina, new Dictionary<string, string>(campos) { { "__EVENTTARGET", C + combo } });
        }

        #endregion

        #region Páginas

        /// <summary>
        /// Stored preferences are preselected when the page opens. Changing the country then
        /// reloads the building list, resets the rooms to the placeholder, and choosing a building
        /// fills its rooms.
        /// </summary>
        [Fact]
        public void AbrirMuestraLasGuardadasYLasListasSiguenAlPaisYAlEdificio()
        {
            string n = Sitio.Unico("Abrir");
            using (Navegador navegador = new Navegador())
            {
                string email = "camila.rojas@ralvavex.cl";
                Preparar(navegador, n, email);
                // The preference takes its building and room from room "n B" with zone 3 and
                // language 2. A second building in country 1, with one room, gives the country
                // change something to list.
                sitio.Sql(string.Format("INSERT INTO PREFERENCIAS (EMAIL_USUARIO, ID_EDIFICIO, ID_SALA, ID_TIME_ZONE, ID_IDIOMA) SELECT '{0}', ID_EDIFICIO,"
                    + " ID_SALA, 3, 2 FROM SALA WHERE DESC_SALA = '{1} B'; INSERT INTO EDIFICIO (DESC_EDIFICIO, ID_PAIS, ID_TIME_ZONE) VALUES ('{1} Madrid', 1, 1);"
                    + " INSERT INTO SALA (ID_EDIFICIO, DESC_SALA) SELECT ID_EDIFICIO, '{1} Azul' FROM EDIFICIO WHERE DESC_EDIFICIO = '{1} Madrid'", email, n));
                Pagina pagina = navegador.Get("Preferencia.aspx");
                Assert.Equal("Usuario Prueba (" + email + ")", pagina.Valor(C + "txtUsuario$textBoxResultado"));
                Assert.Equal("2", Seleccionada(pagina, "cboPais"));
                Assert.Equal(Valor(pagina, "cboEdificio", n), Seleccionada(pagina, "cboEdificio"));
                Assert.Equal(Valor(pagina, "cboSala", n + " B"), Seleccionada(pagina, "cboSala"));
                Assert.Equal("3", Seleccionada(pagina, "cboZonaHoraria"));
                Assert.Equal("2", Seleccionada(pagina, "cboIdioma"));

                // datos carries every combo value chosen so far, because each Cambiar posts only
                // these fields plus the event target.
                string s;
                Dictionary<string, string> datos = new Dictionary<string, string> { { C + "cboPais", "1" } };
                pagina = Cambiar(navegador, pagina, "cboPais", datos);
                Assert.DoesNotContain(Opciones(pagina, "cboEdificio", out s), o => o.EndsWith("=" + n));
                // After the country change no building is chosen, so the room list holds only the
                // placeholder option.
                Assert.Equal(new[] { "=Seleccione" }, Opciones(pagina, "cboSala", out s));
                datos[C + "cboEdificio"] = Valor(pagina, "cboEdificio", n + " Madrid");
                pagina = Cambiar(navegador, pagina, "cboEdificio", datos);
                Assert.Equal(new[] { "Seleccione", n + " Azul" }, Opciones(pagina, "cboSala", out s).Select(o => o.Split('=')[1]));
            }
        }

        /// <summary>
        /// Chooses the combos in cascade order, saves once without a language to get that rule's
        /// message, then saves again and checks that the page reopens with each choice.
        /// </summary>
        [Fact]
        public void ElegirGuardarYVolverAAbrirOMensajeDeLaRegla()
        {
            string n = Sitio.Unico("Elegir");
            using (Navegador navegador = new Navegador())
            {
                Preparar(navegador, n, "luis.martin@ralvavex.es");
                // The country, then the building, are posted as changes before the next value is
                // read, because each list is only filled after its parent's postback.
                Dictionary<string, string> datos = new Dictionary<string, string> { { C + "cboPais", "2" } };
                Pagina pagina = Cambiar(navegador, navegador.Get("Preferencia.aspx"), "cboPais", datos);
                datos[C + "cboEdificio"] = Valor(pagina, "cboEdificio", n);
                pagina = Cambiar(navegador, pagina, "cboEdificio", datos);
                datos[C + "cboSala"] = Valor(pagina, "cboSala", n + " A");
                datos[C + "cboZonaHoraria"] = "2";
                // A copy of datos is posted, so datos still lacks the language when it is added
                // below.
                pagina = navegador.Post(pagina, Navegador.Boton("ToolbarEdicion", "Guardar", new Dictionary<string, string>(datos)));
                Assert.Equal(new[] { "Debe seleccionar el idioma." }, pagina.Mensajes());

                datos[C + "cboIdioma"] = "3";
                // After a valid save the response is some page other than Preferencia.aspx, and
                // reopening it shows every saved combo value.
                Assert.DoesNotContain("Preferencia.aspx", navegador.Post(pagina, Navegador.Boton("ToolbarEdicion", "Guardar", datos)).Url.AbsolutePath);
                pagina = navegador.Get("Preferencia.aspx");
                foreach (string combo in new[] { "cboPais", "cboEdificio", "cboSala", "cboZonaHoraria", "cboIdioma" })
                    Assert.Equal(datos[C + combo], Seleccionada(pagina, combo));
            }
        }

        [Fact]
        public void EliminarLasPreferencias()
        {
            string n = Sitio.Unico("Eliminar");
            using (Navegador navegador = new Navegador())
            {
                string email = "marta.ruiz@ralvavex.es";
                Preparar(navegador, n, email);
                // The preference is stored without ID_SALA, so the room combo opens with nothing
                // selected.
                sitio.Sql(string.Format("INSERT INTO PREFERENCIAS (EMAIL_USUARIO, ID_EDIFICIO, ID_TIME_ZONE, ID_IDIOMA) SELECT '{0}', ID_EDIFICIO, 2, 3"
                    + " FROM EDIFICIO WHERE DESC_EDIFICIO = '{1}'", email, n));
                Pagina pagina = navegador.Get("Preferencia.aspx");
                Assert.Equal("2", Seleccionada(pagina, "cboPais"));
                Assert.Equal("", Seleccionada(pagina, "cboSala"));
                // After Eliminar, reopening the page shows the country and language combos with
                // nothing selected.
                navegador.Post(pagina, Navegador.Boton("ToolbarEdicion", "Eliminar"));
                pagina = navegador.Get("Preferencia.aspx");
                Assert.Equal("", Seleccionada(pagina, "cboPais"));
                Assert.Equal("", Seleccionada(pagina, "cboIdioma"));
            }
        }

        #endregion

        #region Reglas de PREFERENCIAS

        /// <summary>
        /// Saves through the business class instead of SQL and returns the id that Guardar set on
        /// the object.
        /// </summary>
        private static int Edificio(int pais, bool baja = false)
        {
            EDIFICIO edificio = new EDIFICIO { DESC_EDIFICIO = Sitio.Unico("Edificio"), ID_PAIS = pais, ID_TIME_ZONE = 1, BAJA = baja };
            edificio.Guardar();
            return edificio.ID_EDIFICIO;
        }

        private static SALA Sala(int edificio, bool baja = false)
        {
            SALA sala = new SALA { DESC_SALA = Sitio.Unico("Sala"), ID_EDIFICIO = edificio, TIPO_SALA = 'N', BAJA = baja };
            sala.Guardar();
            return sala;
        }

        /// <summary>
        /// Checks PREFERENCIAS rules directly. A preference with only an email fails with one
        /// BusinessException whose message joins the three missing-field messages with &lt;br/&gt;,
        /// and reading an unknown email leaves EMAIL_USUARIO null.
        /// </summary>
        [Fact]
        public void GuardarValidaYSeLeeYSeBorraPorElCorreo()
        {
            PREFERENCIAS vacia = new PREFERENCIAS { EMAIL_USUARIO = "nadie@ralvavex.es" };
            Assert.Equal("Debe seleccionar el edificio.<br/>Debe seleccionar la zona horaria.<br/>Debe seleccionar el idioma.",
                Assert.Throws<BusinessException>(() => vacia.Guardar()).Message);
            Assert.Null(new PREFERENCIAS("nadie@ralvavex.es").EMAIL_USUARIO);

            SALA sala = Sala(Edificio(1));
            // The related objects are passed with only their ids set. Reading the preference back
            // resolves the building, room, time zone and language, including their codes.
            new PREFERENCIAS { EMAIL_USUARIO = "pepe@ralvavex.es", EDIFICIO = sala.EDIFICIO, SALA = sala, TIME_ZONE = new TIME_ZONE { ID_TIME_ZONE = 3 },
                IDIOMA = new IDIOMA { ID_IDIOMA = 2 } }.Guardar();
            PREFERENCIAS leidas = new PREFERENCIAS("pepe@ralvavex.es");
            Assert.Equal("pepe@ralvavex.es", leidas.EMAIL_USUARIO);
            Assert.Equal(1, leidas.EDIFICIO.ID_PAIS);
            Assert.Equal(sala.DESC_SALA, leidas.SALA.DESC_SALA);
            Assert.Equal("Pacific SA Standard Time", leidas.TIME_ZONE.CODIGO);
            Assert.Equal("en-GB", leidas.IDIOMA.CODIGO);

            // Clearing SALA and saving stores no room. Read back, ID_SALA is 0 and SALA is null,
            // and the row count stays at 1, so the second save updated the row instead of adding
            // one.
            leidas.SALA = null;
            leidas.ID_IDIOMA = 1;
            leidas.Guardar();
            leidas = new PREFERENCIAS("pepe@ralvavex.es");
            Assert.Equal(0, leidas.ID_SALA);
            Assert.Null(leidas.SALA);
            Assert.Equal(1, leidas.ID_IDIOMA);
            // The expected count is a long, so the test requires Escalar to return COUNT(*) as a
            // long.
            Assert.Equal(1L, AccesoDatos.Escalar("SELECT COUNT(*) FROM PREFERENCIAS WHERE EMAIL_USUARIO = 'pepe@ralvavex.es'"));

            leidas.Borrar();
            Assert.Null(new PREFERENCIAS("pepe@ralvavex.es").EMAIL_USUARIO);
        }

        /// <summary>
        /// Only a country with a room that is not in baja, in a building that is not in baja, is
        /// listed. A room in baja or a building in baja drops country 2 and country 3, and a null
        /// country array gives null.
        /// </summary>
        [Fact]
        public void PaisesConSalasSonLosQueTienenSalasSinBaja()
        {
            Sala(Edificio(1));
            Sala(Edificio(2), true);
            Sala(Edificio(3, true));
            WsPais[] paises = { new WsPais { ID_PAIS = 1, DESC_PAIS = "España" }, new WsPais { ID_PAIS = 2, DESC_PAIS = "Portugal" },
                new WsPais { ID_PAIS = 3, DESC_PAIS = "Chile" } };
            Assert.Equal(new[] { "España" }, SALA.ListarPaisesConSalas(paises).Select(p => p.DESC_PAIS));
            Assert.Null(SALA.ListarPaisesConSalas(null));
        }

        #endregion
    }
}
