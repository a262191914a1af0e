// Sustituto de la librería corporativa Ralsara (Ralsara.Logger): el fichero donde escriben las entradas de log.
// Su ruta la da el AppSetting "FicheroLog" (relativa a la raíz del sitio); sin él, App_Data/GRSalas.log.
namespace Ralsara.Logger
{
    using System;
    using System.Configuration;
    using System.IO;

    public static class FicheroLog
    {
        private static readonly object bloqueo = new object();

        public static void Escribir(string linea)
        {
            string ruta = ConfigurationManager.AppSettings["FicheroLog"];
            if (string.IsNullOrEmpty(ruta))
                ruta = Path.Combine("App_Data", "GRSalas.log");
            ruta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ruta);
            try
            {
                lock (bloqueo)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(ruta));
                    File.AppendAllText(ruta, linea + Environment.NewLine);
                }
            }
            catch (IOException)
            {
                // El log nunca debe interrumpir la operación del usuario
            }
        }
    }
}
