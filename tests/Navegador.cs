namespace GRSalas.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Una página recibida: su dirección final y su html.
    /// </summary>
    public class Pagina
    {
        public Uri Url;
        public string Html;
        public HttpResponseMessage Respuesta;

        /// <summary>
        /// Campos ocultos del formulario (__VIEWSTATE, __EVENTVALIDATION, ...) con sus valores.
        /// </summary>
        public Dictionary<string, string> CamposOcultos()
        {
            Dictionary<string, string> campos = new Dictionary<string, string>();
            // Only hidden inputs whose type is written in double quotes match. Attributes may come
            // in any order. An input without a name is skipped, and one without a value posts an
            // empty string.
            foreach (Match input in Regex.Matches(Html, "<input[^>]*type=\"hidden\"[^>]*>"))
            {
                Match nombre = Regex.Match(input.Value, "name=\"([^\"]*)\"");
                Match valor = Regex.Match(input.Value, "value=\"([^\"]*)\"");
                if (nombre.Success)
                    campos[WebUtility.HtmlDecode(nombre.Groups[1].Value)] = valor.Success ? WebUtility.HtmlDecode(valor.Groups[1].Value) : string.Empty;
            }
            return campos;
        }

        /// <summary>
        /// Texto de los mensajes (avisos y errores) que la página muestra con MostrarMensaje.
        /// </summary>
        public string[] Mensajes()
        {
            return Regex.Matches(Html, @"MostrarMensaje\('\w+', '((?:[^'\\]|\\.)*)'")
                .Cast<Match>().Select(m => Regex.Unescape(m.Groups[1].Value)).ToArray();
        }

        /// <summary>
        /// Texto del elemento con el id indicado.
        /// </summary>
        public string Texto(string id)
        {
            // Only the text up to the first '<' is read, so an element with child tags gives
            // partial or empty text. An id that isn't found gives null.
            Match m = Regex.Match(Html, "id=\"" + Regex.Escape(id) + "\"[^>]*>([^<]*)<");
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        /// <summary>
        /// Valor del campo input con el nombre indicado.
        /// </summary>
        public string Valor(string nombre)
        {
            Match input = Regex.Match(Html, "<input[^>]*name=\"" + Regex.Escape(nombre) + "\"[^>]*>");
            // With no matching input, input.Value is empty and the result is null, the same as an
            // input with no value attribute.
            Match valor = Regex.Match(input.Value, "value=\"([^\"]*)\"");
            return valor.Success ? WebUtility.HtmlDecode(valor.Groups[1].Value) : null;
        }
    }

    /// <summary>
    /// Un usuario con su navegador: conserva las cookies (la sesión) y envía los formularios como el navegador.
    /// </summary>
    public class Navegador : IDisposable
    {
        /// <summary>
        /// Prefijo de los nombres de los controles del contenido de las páginas con MasterPage.
        /// </summary>
        public const string C = "ctl00$ContentPlaceHolder1$";

        private readonly HttpClient cliente;

        public Navegador(bool seguirRedirecciones = true)
        {
            // The CookieContainer keeps the session between requests. With seguirRedirecciones
            // false, a test gets the redirect itself and can read its Location header.
            HttpClientHandler manejador = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = seguirRedirecciones };
            cliente = new HttpClient(manejador) { BaseAddress = new Uri(Sitio.Url) };
            // A desktop browser's user agent, so the site renders its pages as it would for that
            // browser.
            cliente.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Safari/537.36");
        }

        public Pagina Get(string url)
        {
            return Leer(cliente.GetAsync(url).Result);
        }

        /// <summary>
        /// Envía el formulario de la página con sus campos ocultos y los campos indicados (el botón pulsado, los valores escritos).
        /// </summary>
        public Pagina Post(Pagina pagina, IDictionary<string, string> campos)
        {
            // The page's hidden fields go first and the given fields then replace them, so
            // __VIEWSTATE and __EVENTVALIDATION go back unchanged unless a test sets them.
            Dictionary<string, string> datos = Formulario(pagina, campos);
            // FormUrlEncodedContent de Mono no admite valores de más de 65519 caracteres (el __VIEWSTATE de Reserva.aspx los pasa)
            string cuerpo = string.Join("&", datos.Select(d => WebUtility.UrlEncode(d.Key) + "=" + WebUtility.UrlEncode(d.Value)));
            // The form is posted to the page's final address, the one it was actually read from
            // after any redirect.
            return Leer(cliente.PostAsync(pagina.Url, new StringContent(cuerpo, Encoding.UTF8, "application/x-www-form-urlencoded")).Result);
        }

        /// <summary>
        /// Envía el formulario de la página como multipart/form-data, como el navegador cuando tiene un FileUpload, con el fichero
        /// indicado en el campo dado.
        /// </summary>
        public Pagina PostFichero(Pagina pagina, IDictionary<string, string> campos, string campoFichero, string nombreFichero, byte[] contenido)
        {
            Dictionary<string, string> valores = Formulario(pagina, campos);
            MultipartFormDataContent datos = new MultipartFormDataContent();
            foreach (KeyValuePair<string, string> valor in valores)
                datos.Add(Parte(new StringContent(valor.Value), valor.Key, null));
            datos.Add(Parte(new ByteArrayContent(contenido), campoFichero, nombreFichero));
            return Leer(cliente.PostAsync(pagina.Url, datos).Result);
        }

        /// <summary>
        /// Campos ocultos del formulario de la página con los campos indicados.
        /// </summary>
        private static Dictionary<string, string> Formulario(Pagina pagina, IDictionary<string, string> campos)
        {
            Dictionary<string, string> datos = pagina.CamposOcultos();
            foreach (KeyValuePair<string, string> campo in campos)
                datos[campo.Key] = campo.Value;
            return datos;
        }

        private static HttpContent Parte(HttpContent parte, string nombre, string nombreFichero)
        {
            // Only the file part has a Content-Type. The name and file name are written inside
            // quotes, as a browser sends them.
            parte.Headers.ContentType = nombreFichero == null ? null : new MediaTypeHeaderValue("application/octet-stream");
            parte.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "\"" + nombre + "\"",
                FileName = nombreFichero == null ? null : "\"" + nombreFichero + "\""
            };
            return parte;
        }

        /// <summary>
        /// Campos del botón pulsado en la barra de herramientas indicada de la página, añadidos a los campos dados.
        /// </summary>
        public static Dictionary<string, string> Boton(string barra, string boton, Dictionary<string, string> campos = null)
        {
            // When a dictionary is given, it is changed and returned, not copied.
            Dictionary<string, string> datos = campos ?? new Dictionary<string, string>();
            // For example, Boton("ToolbarEdicion", "Guardar") targets
            // "ctl00$ContentPlaceHolder1$ToolbarEdicion$LinkGuardar".
            datos["__EVENTTARGET"] = C + barra + "$Link" + boton;
            datos["__EVENTARGUMENT"] = string.Empty;
            return datos;
        }

        /// <summary>
        /// Lanza en la página el evento de ExecuteEvent, como lo hace su script con __EVENTTARGET_FNC y __EVENTARGUMENT_FNC.
        /// </summary>
        public Pagina Evento(Pagina pagina, string evento, string argumento, IDictionary<string, string> campos = null)
        {
            // This copies the fields, unlike Boton, so the caller's dictionary can be reused in a
            // later post.
            Dictionary<string, string> datos = campos == null ? new Dictionary<string, string>() : new Dictionary<string, string>(campos);
            datos["__EVENTTARGET_FNC"] = evento;
            datos["__EVENTARGUMENT_FNC"] = argumento;
            return Post(pagina, datos);
        }

        /// <summary>
        /// Entra en el sitio con el correo de un usuario.
        /// </summary>
        public Pagina Entrar(string email = "ana.garcia@ralvavex.es")
        {
            // Login.aspx's fields carry no C prefix, so they are sent by their bare names.
            return Post(Get("Login.aspx"), new Dictionary<string, string> { { "txtEmail", email }, { "btnEntrar", "Entrar" } });
        }

        private static Pagina Leer(HttpResponseMessage respuesta)
        {
            // RequestMessage.RequestUri is the address after any redirects that were followed, so
            // later posts go to the page actually shown.
            return new Pagina { Url = respuesta.RequestMessage.RequestUri, Html = respuesta.Content.ReadAsStringAsync().Result, Respuesta = respuesta };
        }

        public void Dispose()
        {
            cliente.Dispose();
        }
    }
}
