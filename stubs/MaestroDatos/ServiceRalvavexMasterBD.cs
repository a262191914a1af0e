// Sustituto del servicio SOAP de datos maestros de la empresa (WSRalvavexBuscador.ServiceRalvavexMasterBD),
// que no se puede alcanzar desde aquí. Responde desde el fichero MaestroDatos.xml de esta carpeta (empresas,
// personas con sus puestos y países), cuya ruta da el AppSetting "MaestroDatosFichero", filtrando de verdad.
// Solo los miembros que llama el sitio, más Token_Obtener y Pais_Lista que usa Login.aspx.
namespace RALVAVEX.GRSalas.BC.WSRalvavexBuscador
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    [Serializable]
    public class WsPais
    {
        public int ID_PAIS { get; set; }
        public string DESC_PAIS { get; set; }
    }

    [Serializable]
    public class WsPersonaPuesto
    {
        public int ID_EMPRESA { get; set; }
        public string DESC_EMPRESA { get; set; }
        public string DESC_PUESTO { get; set; }
    }

    [Serializable]
    public class WsPersona
    {
        public int ID_PERSONA { get; set; }
        public string NOMBRE { get; set; }
        public string APELLIDO1 { get; set; }
        public string APELLIDO2 { get; set; }
        public string EMAIL { get; set; }
        public WsPersonaPuesto[] PERSONA_PUESTO { get; set; }
    }

    public class ServiceRalvavexMasterBD
    {
        private static readonly HashSet<string> tokens = new HashSet<string>();

        private static XElement Datos()
        {
            string ruta = ConfigurationManager.AppSettings["MaestroDatosFichero"];
            return XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ruta));
        }

        /// <summary>
        /// Abre una sesión del sitio en el servicio y devuelve el token con el que se hacen las demás llamadas.
        /// </summary>
        public string Token_Obtener(string email)
        {
            string token = Guid.NewGuid().ToString();
            lock (tokens) tokens.Add(token);
            return token;
        }

        public WsPais[] Pais_Lista(string token)
        {
            CompruebaToken(token);
            return Datos().Elements("Pais")
                .Select(p => new WsPais { ID_PAIS = (int)p.Attribute("ID_PAIS"), DESC_PAIS = (string)p.Attribute("DESC_PAIS") })
                .ToArray();
        }

        /// <summary>
        /// Personas de la empresa indicada (todas si va vacía) cuyos nombre, apellidos y correo contienen los textos dados.
        /// Los tres últimos filtros no los usa el sitio.
        /// </summary>
        public WsPersona[] Persona_Lista(string token, string idEmpresa, string nombre, string apellido1, string apellido2, string email, string login, string telefono, string puesto)
        {
            CompruebaToken(token);
            XElement datos = Datos();
            var empresas = datos.Elements("Empresa").ToDictionary(e => (int)e.Attribute("ID_EMPRESA"), e => (string)e.Attribute("DESC_EMPRESA"));

            return datos.Elements("Persona")
                .Select(p => new WsPersona
                {
                    ID_PERSONA = (int)p.Attribute("ID_PERSONA"),
                    NOMBRE = (string)p.Attribute("NOMBRE") ?? string.Empty,
                    APELLIDO1 = (string)p.Attribute("APELLIDO1") ?? string.Empty,
                    APELLIDO2 = (string)p.Attribute("APELLIDO2") ?? string.Empty,
                    EMAIL = (string)p.Attribute("EMAIL") ?? string.Empty,
                    PERSONA_PUESTO = p.Elements("Puesto").Select(pp => new WsPersonaPuesto
                    {
                        ID_EMPRESA = (int)pp.Attribute("ID_EMPRESA"),
                        DESC_EMPRESA = empresas[(int)pp.Attribute("ID_EMPRESA")],
                        DESC_PUESTO = (string)pp.Attribute("DESC_PUESTO")
                    }).ToArray()
                })
                .Where(p => string.IsNullOrEmpty(idEmpresa) || p.PERSONA_PUESTO.Any(pp => pp.ID_EMPRESA.ToString() == idEmpresa.Trim()))
                .Where(p => Contiene(p.NOMBRE, nombre) && Contiene(p.APELLIDO1, apellido1) && Contiene(p.APELLIDO2, apellido2) && Contiene(p.EMAIL, email))
                .ToArray();
        }

        private static bool Contiene(string valor, string filtro)
        {
            return string.IsNullOrEmpty(filtro) || valor.IndexOf(filtro.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static void CompruebaToken(string token)
        {
            lock (tokens)
            {
                if (string.IsNullOrEmpty(token) || !tokens.Contains(token))
                    throw new InvalidOperationException("Token no válido");
            }
        }
    }
}
