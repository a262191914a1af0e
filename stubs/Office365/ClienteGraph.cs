// Sustituto del cliente de Office 365 por Microsoft Graph (RALVAVEX.GraphService.ClienteGraph), que no se puede alcanzar
// desde aquí. Los buzones de sala del tenant (correo, nombre, capacidad, audio y video) salen del fichero Salas365.xml de
// esta carpeta, cuya ruta da el AppSetting "Office365SalasFichero". Solo los miembros que llama el sitio.
namespace RALVAVEX.GraphService
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using RALVAVEX.DTO;

    public class ClienteGraph
    {
        private readonly ConfiguracionGraphDTO configuracion;

        public ClienteGraph(ConfiguracionGraphDTO configuracion)
        {
            this.configuracion = configuracion;
        }

        private static XElement Salas()
        {
            string ruta = ConfigurationManager.AppSettings["Office365SalasFichero"];
            return XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ruta));
        }

        /// <summary>
        /// Buzón de sala con el correo indicado (como /places/microsoft.graph.room de Graph); null si no existe.
        /// </summary>
        public async Task<InfoSalaDTO> RecuperarSala(string emailSala)
        {
            XElement sala = Salas().Elements("Sala")
                .FirstOrDefault(s => string.Equals((string)s.Attribute("Email"), (emailSala ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));
            if (sala == null)
                return null;
            return new InfoSalaDTO
            {
                NombreSala = (string)sala.Attribute("Nombre"),
                Capacidad = (string)sala.Attribute("Capacidad"),
                AudioVisual = (bool)sala.Attribute("AudioVisual"),
                VideoConferencia = (bool)sala.Attribute("VideoConferencia")
            };
        }
    }
}
