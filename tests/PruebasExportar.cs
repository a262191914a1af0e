/*
 * Tests of the Excel exports, driven through the web pages. Each test seeds buildings, rooms and
 * approval-log or booking rows straight into the database with SQL. It then presses an export
 * page's Excel toolbar button for a date range, fetches Includes/ExcelTable.aspx as the popup
 * would, and parses the returned HTML table into rows of decoded cell texts. Operaciones does the
 * seeding, Exportar does the browser round trip and the parsing, and the facts check the headers,
 * the cell values, the inclusive date filter and the country text shown for an unknown country.
 * The Sitio fixture from the "Sitio" collection provides raw SQL access and the site's root
 * folder.
 */
namespace GRSalas.Tests
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using Xunit;
    using static GRSalas.Tests.Navegador;

    /// <summary>
    /// Exportaciones a Excel a través de las páginas (el fichero que devuelve Includes/ExcelTable.aspx): el registro de aprobaciones
    /// de un rango de fechas, con el país de cada edificio según los datos maestros.
    /// </summary>
    [Collection("Sitio")]
    public class PruebasExportar
    {
        /// <summary>
        /// Shared site fixture that xUnit injects through the "Sitio" collection. It is used for
        /// raw SQL and to write files under the site root.
        /// </summary>
        private readonly Sitio sitio;

        public PruebasExportar(Sitio sitio)
        {
            this.sitio = sitio;
        }

        #region Ayudas

        /// <summary>
        /// Crea un edificio del país indicado con una sala del mismo nombre, y en ella una operación (aprobación o denegación)
        /// de una reserva de cada día indicado ('yyyy-MM-dd').
        /// </summary>
        private void Operaciones(string n, int pais, bool aprobada, params string[] dias)
        {
            // De baja: el edificio con un país que no está en los datos maestros no sale en las búsquedas de las otras pruebas
            sitio.Sql("INSERT INTO EDIFICIO (DESC_EDIFICIO, DIRECCION, ID_PAIS, ID_TIME_ZONE, BAJA) VALUES ('" + n + "', 'Calle Mayor 1', " + pais + ", 1, 1)");
            // The room takes its building id by selecting on the building name just inserted. If
            // that name matched more than one building, one room per matching building would be
            // inserted.
            sitio.Sql("INSERT INTO SALA (ID_EDIFICIO, DESC_SALA, UBICACION, TIPO_SALA, CAPACIDAD, VIDEOCONFERENCIA, BAJA) SELECT ID_EDIFICIO, '" + n
                + "', 'Planta 2', 'F', 12, 1, 1 FROM EDIFICIO WHERE DESC_EDIFICIO = '" + n + "'");
            // One log row is written per day. Each row has a fixed operation time, OPERACION 1 or
            // 0 from aprobada, and observations with an embedded newline. The first export test
            // expects that newline to come back as a space.
            foreach (string dia in dias)
                sitio.Sql("INSERT INTO LOG_OPERACIONES_SALAS (USUARIO_OPERACION, FECHA_OPERACION, OPERACION, ID_SALA, FECHA, HORA_INI, HORA_FIN, DESCRIPCION,"
                    + " OBSERVACIONES, CONVOCADOS, NOMBRE_SOLICITANTE, REPETICIONES) SELECT 'marta.ruiz@ralvavex.es', '2030-01-05 10:30:00', "
                    + (aprobada ? 1 : 0) + ", ID_SALA, '" + dia + " 00:00:00', '10:00:00', '11:30:00', 'Comité', 'Con\ncafé', 'luis.martin@ralvavex.es',"
                    + " 'Ana García', 3 FROM SALA WHERE DESC_SALA = '" + n + "'");
        }

        /// <summary>
        /// Exporta el registro de aprobaciones (o lo que exporte la página indicada, en su fichero) entre las fechas indicadas
        /// ('dd/MM/yyyy') como el usuario (la página abre Includes/ExcelTable.aspx) y devuelve las filas del fichero, con sus celdas,
        /// empezando por la cabecera.
        /// </summary>
        private static List<string[]> Exportar(string inicio, string fin, string exportacion = "ExportarLogOperacionesSalas.aspx", string fichero = "LogAprobaciones.xls")
        {
            // Each call builds its own Navegador and logs in, so an export never depends on the
            // page state left by an earlier call.
            using (Navegador navegador = new Navegador())
            {
                navegador.Entrar();
                Pagina pagina = navegador.Get(exportacion);
                // The dates are posted as dd/MM/yyyy text into both date pickers. The response is
                // a page whose script opens the ExcelTable popup, not the file itself, hence the
                // assertion and the separate GET that follows.
                pagina = navegador.Post(pagina, Navegador.Boton("ToolbarBusqueda", "Excel", new Dictionary<string, string> {
                    { C + "dpFechaInicio$TextBoxResultado", inicio }, { C + "dpFechaFin$TextBoxResultado", fin } }));
                Assert.Contains("window.open('Includes/ExcelTable.aspx', 'ExcelTable'", pagina.Html);

                // The popup page is fetched with the same browser that posted the export, as the
                // opened window would be.
                Pagina excel = navegador.Get("Includes/ExcelTable.aspx");
                // The content type and the attachment name are both checked, so fichero must match
                // the file name that the chosen export page sends.
                Assert.Equal("application/vnd.ms-excel", excel.Respuesta.Content.Headers.ContentType.MediaType);
                Assert.Equal("attachment; filename=" + fichero, excel.Respuesta.Content.Headers.ContentDisposition.ToString());
                // Rows are matched without Singleline, so a row must fit on one line to be found.
                // Cells may be th or td and are HTML-decoded: "<tr><td>A&amp;B</td></tr>" gives
                // the row ["A&B"]. Element 0 is the header row.
                return Regex.Matches(excel.Html, "<tr>(.*?)</tr>").Cast<Match>()
                    .Select(f => Regex.Matches(f.Groups[1].Value, "<t[hd]>(.*?)</t[hd]>").Cast<Match>().Select(c => WebUtility.HtmlDecode(c.Groups[1].Value)).ToArray())
                    .ToList();
            }
        }

        #endregion

        /// <summary>
        /// Seeds one approved operation and checks the first 15 header names, then the full
        /// exported row for that room.
        /// </summary>
        [Fact]
        public void ExportarElRegistroDeAprobacionesAExcel()
        {
            string n = Sitio.Unico("Aprobada");
            Operaciones(n, 1, true, "2031-03-10");

            List<string[]> filas = Exportar("10/03/2031", "10/03/2031");
            Assert.Equal(new[] { "UsuarioOperacion", "FechaOperacion", "Operacion", "Fecha", "HoraInicio", "HoraFin", "Descripcion", "Observaciones",
                "Pais", "Edificio", "Direccion", "ZonaHoraria", "Sala", "Ubicacion", "Tipo" }, filas[0].Take(15));
            // Column 12 is the room name, which equals the building name, so Single picks this
            // test's row and fails if it appears twice.
            string[] fila = filas.Single(f => f[12] == n);
            // The whole row is compared, so it must have exactly these 32 cells: operation 1
            // exported as "Sala aprobada", the newline in the observations turned into a space,
            // and the blank columns exported as empty cells.
            Assert.Equal(new[] { "marta.ruiz@ralvavex.es", "05/01/2030 10:30:00", "Sala aprobada", "10/03/2031", "10:00:00", "11:30:00", "Comité", "Con café",
                "España", n, "Calle Mayor 1", "(UTC+01:00) Madrid", n, "Planta 2", "F", "", "Sí", "No", "12", "", "luis.martin@ralvavex.es", "",
                "Ana García", "", "", "", "", "", "", "", "Si", "3" }, fila);
        }

        /// <summary>
        /// Four denied operations fall on the day before the range, its first day, its last day and
        /// the day after. Only the two on the range bounds are expected, so both bounds are
        /// inclusive.
        /// </summary>
        [Fact]
        public void SeExportanLasOperacionesDeLasReservasDelRangoConElPaisDelEdificio()
        {
            string n = Sitio.Unico("Denegada");
            // Country 99 is used on purpose as a country the export cannot name.
            Operaciones(n, 99, false, "2032-05-09", "2032-05-10", "2032-05-20", "2032-05-21");

            List<string[]> filas = Exportar("10/05/2032", "20/05/2032").Where(f => f[12] == n).ToList();
            Assert.Equal(new[] { "10/05/2032", "20/05/2032" }, filas.Select(f => f[3]));
            // Every kept row shows the denied-operation text in column 2 and the fallback country
            // text in column 8.
            Assert.All(filas, f => Assert.Equal(new[] { "Sala denegada", "NO INDICADO" }, new[] { f[2], f[8] }));

            // A range with no operations still returns the header row, so exactly one row comes
            // back.
            Assert.Single(Exportar("01/01/1990", "31/12/1990"));
        }

        /// <summary>
        /// Exports bookings from ExportarDatos.aspx. Two sources are seeded: a site room with a
        /// three-day series, and a second room linked to a mailbox whose events are read from an
        /// XML calendar file under App_Data/Calendarios.
        /// </summary>
        [Fact]
        public void ExportarLasReservasDelRangoDeLasSalasDelSitioYDeOffice365()
        {
            string n = Sitio.Unico("Reservada"), n365 = Sitio.Unico("Andes");
            sitio.Sql("INSERT INTO EDIFICIO (DESC_EDIFICIO, ID_PAIS, ID_TIME_ZONE) VALUES ('" + n + "', 2, 1)");
            // Both rooms are created in one statement through UNION ALL. The first room has a null
            // CUENTA_OFFICE and the second is tied to the mailbox address used by the calendar
            // file below.
            sitio.Sql("INSERT INTO SALA (ID_EDIFICIO, DESC_SALA, TIPO_SALA, CUENTA_OFFICE) SELECT ID_EDIFICIO, '" + n + "', 'N', NULL FROM EDIFICIO WHERE DESC_EDIFICIO = '" + n
                + "' UNION ALL SELECT ID_EDIFICIO, '" + n365 + "', 'N', 'sala.andes@ralvavex.cl' FROM EDIFICIO WHERE DESC_EDIFICIO = '" + n + "'");
            sitio.Sql("INSERT INTO RESERVA (ID_SALA, FECHA_INI, FECHA_FIN, HORA_INI, HORA_FIN, DESCRIPCION, EMAIL_SOLICITANTE, REPETICIONES) SELECT ID_SALA,"
                + " '2033-06-06 00:00:00', '2033-06-08 00:00:00', '09:00:00', '10:00:00', 'Comité', 'luis.martin@ralvavex.es', 3 FROM SALA WHERE DESC_SALA = '" + n + "'");
            // For dia from 6 to 8 the repetition numbers are 1 to 3 (dia − 5). The day is appended
            // after a literal "0", which only yields valid dates for days 1 to 9. MAX(ID_RESERVA)
            // ties the rows to the booking just inserted.
            for (int dia = 6; dia <= 8; dia++)
                sitio.Sql("INSERT INTO RESERVA_REPETICION SELECT MAX(ID_RESERVA), " + (dia - 5) + ", ID_SALA, '2033-06-0" + dia + " 00:00:00', '09:00:00', '10:00:00', 'A'"
                    + " FROM RESERVA WHERE DESCRIPCION = 'Comité' AND ID_SALA = (SELECT ID_SALA FROM SALA WHERE DESC_SALA = '" + n + "')");
            // The calendar file is named after the mailbox. It holds one online event on the
            // series' last day, at noon, with one required attendee.
            Directory.CreateDirectory(Path.Combine(sitio.Raiz, "App_Data", "Calendarios"));
            File.WriteAllText(Path.Combine(sitio.Raiz, "App_Data", "Calendarios", "sala.andes@ralvavex.cl.xml"), "<Calendario Buzon=\"sala.andes@ralvavex.cl\">"
                + "<Evento Id=\"AAMkexportar\" Organizador=\"marta.ruiz@ralvavex.es\" Ubicacion=\"\" Asunto=\"Teams\" Cuerpo=\"\" Inicio=\"2033-06-08T12:00:00\""
                + " Fin=\"2033-06-08T13:00:00\" EnLinea=\"true\"><Asistente Email=\"luis.martin@ralvavex.es\" Nombre=\"Luis Martín\" Tipo=\"required\" /></Evento></Calendario>");

            // Column 6 is the building, so rows from both rooms of this test's building are kept.
            // The range leaves out the series' first day.
            List<string[]> filas = Exportar("07/06/2033", "08/06/2033", "ExportarDatos.aspx", "Reservas.xls").Where(f => f[6] == n).ToList();
            // A range with no bookings gives only the header row, whose first ten names are
            // checked here.
            Assert.Equal(new[] { "Fecha", "HoraInicio", "HoraFin", "Descripcion", "Observaciones", "Pais", "Edificio", "Direccion", "ZonaHoraria", "Sala" },
                Exportar("01/01/1991", "31/12/1991", "ExportarDatos.aspx", "Reservas.xls").Single().Take(10));
            // Each kept row is reduced to ten chosen columns joined with "|". Two rows come from
            // the site series and a third from the calendar event, which carries the attendee and
            // organizer addresses, "No" and a single repetition.
            Assert.Equal(new[] { "07/06/2033|09:00:00|Comité|Portugal|(UTC+01:00) Madrid|" + n + "||luis.martin@ralvavex.es|Si|3",
                "08/06/2033|09:00:00|Comité|Portugal|(UTC+01:00) Madrid|" + n + "||luis.martin@ralvavex.es|Si|3",
                "08/06/2033|12:00:00|Teams|Portugal|(UTC+01:00) Madrid|" + n365 + "|luis.martin@ralvavex.es|marta.ruiz@ralvavex.es|No|1" },
                filas.Select(f => string.Join("|", new[] { 0, 1, 3, 5, 8, 9, 17, 20, 27, 28 }.Select(i => f[i]))));
        }
    }
}
