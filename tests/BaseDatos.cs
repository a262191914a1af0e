// Las pruebas comparten el sitio y el DataDirectory de BC: se pasan una tras otra
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace GRSalas.Tests
{
    using System;
    using System.IO;
    using RALVAVEX.GRSalas.BC;

    /// <summary>
    /// Base de datos nueva para las pruebas que llaman a BC: GRSalas.sql en un fichero SQLite de una carpeta temporal,
    /// que es el DataDirectory de la conexión "conex" de App.config.
    /// </summary>
    public class BaseDatos : IDisposable
    {
        private readonly string carpeta;

        public BaseDatos()
        {
            // A new folder per fixture means each test class starts from an empty database built
            // only from GRSalas.sql.
            carpeta = Path.Combine(Path.GetTempPath(), "grsalas-bd-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(carpeta);
            // This is set before the script runs so that "conex" opens its SQLite file in this
            // folder and not in one left by an earlier class.
            AppDomain.CurrentDomain.SetData("DataDirectory", carpeta);
            AccesoDatos.Ejecutar(File.ReadAllText(Path.Combine(Sitio.BuscarRepositorio(), "src", "App_Data", "GRSalas.sql")));
        }

        public void Dispose()
        {
            // If the folder can't be deleted (an IOException, for example a file still open), it
            // stays in the temp folder and the test run goes on.
            try { Directory.Delete(carpeta, true); } catch (IOException) { }
        }
    }
}
