namespace RALVAVEX.DTO
{
    using System;
    using System.Configuration;

    /// <summary>
    /// Configuración de la conexión con Office 365 (Microsoft Graph): la aplicación registrada en el tenant y la zona horaria
    /// de los eventos. Las páginas la llenan con los AppSettings Graph*.
    /// </summary>
    [Serializable]
    public class ConfiguracionGraphDTO
    {
        public string tenantId { get; set; }
        public string clientId { get; set; }
        public string clientSecret { get; set; }
        public string ZonaHoraria { get; set; }

        /// <summary>
        /// Configuración de los AppSettings Graph* (GraphTenantId, GraphClientId, GraphClientSecret, GraphZonaHoraria).
        /// </summary>
        public static ConfiguracionGraphDTO LeerAppSettings()
        {
            ConfiguracionGraphDTO configuracion = new ConfiguracionGraphDTO();
            configuracion.tenantId = ConfigurationManager.AppSettings["GraphTenantId"];
            configuracion.clientId = ConfigurationManager.AppSettings["GraphClientId"];
            configuracion.clientSecret = ConfigurationManager.AppSettings["GraphClientSecret"];
            configuracion.ZonaHoraria = ConfigurationManager.AppSettings["GraphZonaHoraria"];
            return configuracion;
        }
    }
}
