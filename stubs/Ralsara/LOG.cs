// Sustituto de la librería corporativa Ralsara (Ralsara.LOG): no se puede obtener fuera de la empresa.
// Solo los miembros que llama el sitio: cada LogEntry escribe una línea en el fichero de log (Ralsara.Logger.FicheroLog).
namespace Ralsara.LOG
{
    using System;

    public enum LogType
    {
        Debug,
        Information,
        AditionalInformation,
        Warning,
        Error,
        Exception
    }

    public class LogEntry
    {
        public LogEntry(LogType tipo, string aplicacion, string origen, string metodo, string usuario, string mensaje)
        {
            Ralsara.Logger.FicheroLog.Escribir(string.Format("{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}",
                DateTime.Now, tipo, aplicacion, origen, metodo, usuario, mensaje));
        }
    }
}
