/*
 * Tests of the site's frame pages through a Navegador: logging in with an active or an unknown
 * email, hitting a protected page without a session and reconnecting, and the error page. Each
 * test opens its own browser. The error test also reads the Sitio fixture's sent mails before and
 * after the failing request, so it only inspects the mails that request produced.
 */
namespace GRSalas.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using Xunit;

    /// <summary>
    /// Entrada al sitio, sesión caducada y página de error, a través de las páginas.
    /// </summary>
    [Collection("Sitio")]
    public class PruebasMarco
    {
        private readonly Sitio sitio;

        public PruebasMarco(Sitio sitio)
        {
            this.sitio = sitio;
        }

        [Fact]
        public void EntrarConUsuarioActivoLlevaADefault()
        {
            // This test reads the 302 status and its Location header itself, so this browser has
            // to hand back the redirect response rather than the page it points to.
            using (Navegador navegador = new Navegador(false))
            {
                Pagina respuesta = navegador.Entrar();
                Assert.Equal(HttpStatusCode.Found, respuesta.Respuesta.StatusCode);
                Assert.EndsWith("/Default.aspx", respuesta.Respuesta.Headers.Location.ToString());
            }
        }

        [Fact]
        public void EntrarConCorreoDesconocidoMuestraSuMensaje()
        {
            using (Navegador navegador = new Navegador())
            {
                // An address with no active user keeps the browser on Login.aspx and shows the
                // message in lblMensaje.
                Pagina respuesta = navegador.Entrar("nadie@ralvavex.es");
                Assert.EndsWith("/Login.aspx", respuesta.Url.AbsolutePath);
                Assert.Equal("El correo indicado no corresponde a ningún usuario activo.", respuesta.Texto("lblMensaje"));
            }
        }

        [Fact]
        public void SesionCaducadaVuelveAEntrar()
        {
            using (Navegador navegador = new Navegador())
            {
                // Without logging in, opening a protected page ends on SessionTimeOut.aspx, whose
                // reconnect button then leads back to the login page.
                Pagina caducada = navegador.Get("BuscarEdificio.aspx");
                Assert.Equal("/SessionTimeOut.aspx", caducada.Url.AbsolutePath);
                Pagina respuesta = navegador.Post(caducada, new Dictionary<string, string> { { "btnConectar", "Volver a conectar" } });
                Assert.Equal("/Login.aspx", respuesta.Url.AbsolutePath);
            }
        }

        [Fact]
        public void ErrorMuestraSuTextoYLoEnviaPorCorreo()
        {
            using (Navegador navegador = new Navegador())
            {
                // The mail count is taken first, so Skip later leaves only the mails sent during
                // this test.
                int correos = sitio.Correos().Length;
                Pagina login = navegador.Get("Login.aspx");
                // A __VIEWSTATE that is not base64 makes the postback fail. The test expects a
                // FormatException to be shown on Error.aspx and an error mail sent to the support
                // address.
                Pagina respuesta = navegador.Post(login, new Dictionary<string, string> { { "__VIEWSTATE", "no-es-base64" }, { "txtEmail", "x" }, { "btnEntrar", "Entrar" } });

                Assert.EndsWith("/Error.aspx", respuesta.Url.AbsolutePath);
                Assert.Contains("System.FormatException", respuesta.Texto("lblDescError"));
                Assert.Contains(sitio.Correos().Skip(correos), c => c.Contains("Excepcion Lanzada en GRSalas") && c.Contains("soporte.grsalas@ralvavex.es"));
            }
        }
    }
}
