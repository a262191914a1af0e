namespace GRSalas.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Threading;
    using Xunit;

    /// <summary>
    /// Arranca el sitio como lo arranca el README (iniciar.sh), en su propio puerto y sobre una copia de src/ con una base de datos nueva.
    /// </summary>
    public class Sitio : IDisposable
    {
        /// <summary>
        /// Puerto del sitio de las pruebas: 8095, o el de la variable PUERTO_PRUEBAS.
        /// </summary>
        public static readonly int Puerto = int.Parse(Environment.GetEnvironmentVariable("PUERTO_PRUEBAS") ?? "8095");
        public static readonly string Url = "http://127.0.0.1:" + Puerto + "/";

        public string Repositorio { get; private set; }
        public string Raiz { get; private set; }
        private readonly string copia;
        private readonly Process proceso;

        public Sitio()
        {
            Repositorio = BuscarRepositorio();
            copia = Path.Combine(Path.GetTempPath(), "grsalas-pruebas-" + Guid.NewGuid().ToString("N"));
            Raiz = Path.Combine(copia, "src");
            Copiar(Path.Combine(Repositorio, "src"), Raiz);
            Copiar(Path.Combine(Repositorio, "stubs", "MaestroDatos"), Path.Combine(copia, "stubs", "MaestroDatos"));
            Copiar(Path.Combine(Repositorio, "stubs", "Office365"), Path.Combine(copia, "stubs", "Office365"));

            ProcessStartInfo info = new ProcessStartInfo("bash", "iniciar.sh") { WorkingDirectory = Repositorio, UseShellExecute = false };
            info.EnvironmentVariables["PUERTO"] = Puerto.ToString();
            info.EnvironmentVariables["RAIZ"] = Raiz;
            info.EnvironmentVariables["COMPILAR"] = "0";
            proceso = Process.Start(info);

            using (HttpClient cliente = new HttpClient())
            {
                // The site gets up to about 120 seconds to start, trying once per second.
                for (int i = 0; i < 120; i++)
                {
                    try
                    {
                        // While the server is not yet listening, .Result wraps the connection
                        // error in an AggregateException, which only means trying again.
                        if (cliente.GetAsync(Url + "Login.aspx").Result.IsSuccessStatusCode)
                            return;
                    }
                    catch (AggregateException)
                    {
                    }
                    Thread.Sleep(1000);
                }
            }
            throw new InvalidOperationException("El sitio no ha arrancado");
        }

        public static string BuscarRepositorio()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // This climbs parent folders until one holds GRSalas.csproj. If none does, dir becomes
            // null and the loop throws.
            while (!File.Exists(Path.Combine(dir.FullName, "GRSalas.csproj")))
                dir = dir.Parent;
            return dir.FullName;
        }

        private static void Copiar(string origen, string destino)
        {
            foreach (string fichero in Directory.GetFiles(origen, "*", SearchOption.AllDirectories))
            {
                // This assumes origen has no trailing separator; the +1 drops the separator after
                // it.
                string relativo = fichero.Substring(origen.Length + 1);
                // Everything under App_Data except .sql files is skipped, so the copy starts with
                // no database file and each Sitio gets a fresh one.
                if (relativo.StartsWith("App_Data" + Path.DirectorySeparatorChar) && !relativo.EndsWith(".sql"))
                    continue;
                string nuevo = Path.Combine(destino, relativo);
                Directory.CreateDirectory(Path.GetDirectoryName(nuevo));
                File.Copy(fichero, nuevo);
            }
        }

        /// <summary>
        /// Ejecuta sentencias en la base de datos del sitio (datos que las páginas probadas no crean).
        /// </summary>
        public void Sql(string sql)
        {
            using (DbConnection conexion = Conectar())
            using (DbCommand comando = conexion.CreateCommand())
            {
                comando.CommandText = sql;
                comando.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Filas de la consulta en la base de datos del sitio, cada una con sus valores separados por "|" (lo que las páginas han grabado).
        /// </summary>
        public string[] Filas(string sql)
        {
            using (DbConnection conexion = Conectar())
            using (DbCommand comando = conexion.CreateCommand())
            {
                comando.CommandText = sql;
                using (DbDataReader lector = comando.ExecuteReader())
                {
                    List<string> filas = new List<string>();
                    while (lector.Read())
                        filas.Add(string.Join("|", Enumerable.Range(0, lector.FieldCount).Select(i => lector.IsDBNull(i) ? string.Empty : Convert.ToString(lector.GetValue(i)))));
                    return filas.ToArray();
                }
            }
        }

        private DbConnection Conectar()
        {
            DbConnection conexion = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection();
            conexion.ConnectionString = "Data Source=" + Path.Combine(Raiz, "App_Data", "GRSalas.db") + ";Version=3";
            conexion.Open();
            return conexion;
        }

        /// <summary>
        /// El nombre con un sufijo único, para que cada prueba encuentre solo sus filas.
        /// </summary>
        public static string Unico(string nombre)
        {
            // This appends 6 hex characters, for example "Sala" becomes "Sala 3f9a1c".
            return nombre + " " + Guid.NewGuid().ToString("N").Substring(0, 6);
        }

        /// <summary>
        /// Correos que el sitio ha dejado en la carpeta de recogida.
        /// </summary>
        public string[] Correos()
        {
            string carpeta = Path.Combine(Raiz, "App_Data", "Correo");
            return Directory.Exists(carpeta) ? Directory.GetFiles(carpeta).Select(File.ReadAllText).ToArray() : new string[0];
        }

        public void Dispose()
        {
            // The kill command sends SIGTERM to the bash process started above. The wait after it
            // allows up to 20 seconds for the site to exit.
            Process.Start("kill", "-TERM " + proceso.Id).WaitForExit();
            proceso.WaitForExit(20000);
            // Only IOException is ignored, so leftover files do not fail the test run.
            try { Directory.Delete(copia, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// All tests in the "Sitio" collection share one Sitio, so the site starts only once.
    /// </summary>
    [CollectionDefinition("Sitio")]
    public class ColeccionSitio : ICollectionFixture<Sitio>
    {
    }
}
