// Sustituto de la librería corporativa Ralsara (Ralsara.Email): envía el correo con System.Net.Mail.
// Sin servidor SMTP, el mailSettings de web.config deja cada correo en una carpeta de recogida.
namespace Ralsara.Email
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Net.Configuration;
    using System.Net;
    using System.Net.Mail;

    public class smtpMail
    {
        private readonly MailMessage mensaje = new MailMessage();
        private readonly SmtpClient cliente = new SmtpClient();

        public smtpMail(string cuenta, string password, string servidor, int timeout, bool enableSsl, bool useDefaultCredentials, int timeoutEnvio)
        {
            // Sin servidor SMTP, mailSettings de web.config da una carpeta de recogida (relativa a la raíz del sitio)
            SmtpSection config = ConfigurationManager.GetSection("system.net/mailSettings/smtp") as SmtpSection;
            if (config != null && config.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
            {
                cliente.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                cliente.PickupDirectoryLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, config.SpecifiedPickupDirectory.PickupDirectoryLocation);
                Directory.CreateDirectory(cliente.PickupDirectoryLocation);
            }
            else
                cliente.Host = servidor;
            cliente.Timeout = timeoutEnvio;
            cliente.EnableSsl = enableSsl;
            cliente.UseDefaultCredentials = useDefaultCredentials;
            if (!useDefaultCredentials && !string.IsNullOrEmpty(cuenta))
                cliente.Credentials = new NetworkCredential(cuenta, password);
            mensaje.IsBodyHtml = true;
        }

        public MailAddressCollection To { get { return mensaje.To; } }
        public MailAddress From { get { return mensaje.From; } set { mensaje.From = value; } }
        public string Body { get { return mensaje.Body; } set { mensaje.Body = value; } }
        public string Subject { get { return mensaje.Subject; } set { mensaje.Subject = value; } }

        public void SendMail()
        {
            cliente.Send(mensaje);
        }
    }
}
