namespace GRSalas.Tests
{
    using System;
    using System.IO;
    using RALVAVEX.GRSalas.BC;

    /// <summary>
    /// Base de datos nueva para probar BC directamente: un fichero SQLite creado con src/App_Data/GRSalas.sql en una carpeta
    /// temporal, que es el DataDirectory de la conexión "conex" del App.config de las pruebas.
    /// </summary>
    public class BaseDatos : IDisposable
    {
        public string Carpeta { get; private set; }

        public BaseDatos()
        {
            Carpeta = Path.Combine(Path.GetTempPath(), "grsalas-bd-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Carpeta);
            AppDomain.CurrentDomain.SetData("DataDirectory", Carpeta);
            AccesoDatos.Ejecutar(File.ReadAllText(Path.Combine(Sitio.BuscarRepositorio(), "src", "App_Data", "GRSalas.sql")));
        }

        public void Dispose()
        {
            try { Directory.Delete(Carpeta, true); } catch (IOException) { }
        }
    }
}
