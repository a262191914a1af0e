/*
 * Lets a user pick a person from a search grid shown inside a parent page's modal dialog, then
 * hands the chosen name and email back to that parent. BuscarDatos fills grdBuscar in one of two
 * ways: from the person web service, queried once per company the logged-in user holds a post in,
 * or by filtering a list already cached in PERSONAS_SESION. Each search stores its result in
 * Session["ListadoUsuario"], and paging and the Excel export reuse it. A row click arrives as a
 * request carrying __EVENTTARGET_FNC "filaSeleccionada" and the row index, which ExecuteEvent
 * routes to SeleccionRegistro.
 */
namespace RALVAVEX_GRSalas.UI.Includes
{
    using Ralsara.Logger;
    using System;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using RALVAVEX.GRSalas.BC;
    using RALVAVEX_GRSalas.UI;
    using RALVAVEX_GRSalas.UI.Includes;
    using RALVAVEX.GRSalas.BC.WSRalvavexBuscador;
    using Resources;
    public class BuscarUsuarioGesusu : PageBase
    {
        protected Includes_Toolbar ToolbarBusqueda;
        protected Includes_Controles_RalsaraTexto txtNombre;
        protected Includes_Controles_RalsaraTexto txtApellido1;
        protected Includes_Controles_RalsaraTexto txtApellido2;
        protected Label lblNumRegistros;
        protected GridView grdBuscar;

        /// <summary>
        /// Dispatches the custom event fields read in Page_Load, and only "filaSeleccionada" does
        /// anything. A null target, as on a plain first load, passes the empty-string check but
        /// matches no case.
        /// </summary>
        public void ExecuteEvent(string eventTarget, string eventArg)
        {
            if (eventTarget != string.Empty)
            {
                switch (eventTarget)
                {
                    case "filaSeleccionada":
                        this.SeleccionRegistro(eventArg);
                        break;
                }
            }
        }

        #region Metodos y funciones de eventos de página
        protected void Page_PreInit(object sender, EventArgs e)
        {
            // Theme is applied here because ASP.NET accepts Page.Theme only up to PreInit.
            this.Theme = ConfigurationManager.AppSettings["theme"].ToString();
            // Browsers whose user agent contains AppleWebKit, Unknown or Chrome get the control
            // adapters cleared, so controls render their default markup. IndexOf > 0 means a token
            // at position 0 is not counted.
            if (Request.UserAgent != null && (Request.UserAgent.IndexOf("AppleWebKit") > 0 || Request.UserAgent.IndexOf("Unknown") > 0 || Request.UserAgent.IndexOf("Chrome") > 0))
            {
                Request.Browser.Adapters.Clear();
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {

            // A fresh session has none of the USUARIO_SESION or token objects that BuscarDatos
            // needs, so the request goes to the timeout page. Redirect ends the response here.
            if (Session.IsNewSession)
                Response.Redirect("SessionTimeOut.aspx");

            this.CompruebaUsuario();
            // asignar apariencia a la página
            this.EstablecerApariencia();


            // Runs on every request, before the first-load search. On postbacks the grid rows have
            // already been restored from view state, so SeleccionRegistro can read them by index.
            this.ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);
            if (!this.Page.IsPostBack)
            {
               
                // The first load searches with the filter boxes empty, which in the cached-list
                // path matches every person.
                this.BuscarDatos("nombre");
            }


        }

        #endregion

        #region Apariencia y control de componentes
        private void EstablecerApariencia()
        {
            this.Page.Title = this.rmGlobal("BusquedaUsuarios");
            this.ToolbarBusqueda.Titulo = this.rmGlobal("BusquedaUsuarios");
            this.ToolbarBusqueda.LinkReservar.Visible= false;
            this.ToolbarBusqueda.BotonReservar.Visible = false;
        }
        #endregion
        #region Eventos en grid
        /// <summary>
        ///  Procedimiento de selección de usuario
        /// </summary>
        private void SeleccionRegistro(string idFila)
        {

            //Recuperamos ID

            string Codigo = ((TextBox)grdBuscar.Rows[int.Parse(idFila)].FindControl("txtCodigo")).Text;
            // idFila is the per-page RowIndex that grdBuscar_RowDataBound puts in each row's
            // onclick, so it indexes grdBuscar.Rows directly. A non-numeric or out-of-range value
            // throws here, outside the try. Descripcion holds the name with both surnames appended
            // during binding.
            string Descripcion = ((TextBox)grdBuscar.Rows[int.Parse(idFila)].FindControl("txtDescripcion")).Text;
            // recuperamos email
            string Email = ((TextBox)grdBuscar.Rows[int.Parse(idFila)].FindControl("txtEmail")).Text;

            try
            {
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                sw.WriteLine("<script>");
                // JavaScriptStringEncode escapes quotes and backslashes so each value stays inside
                // its single-quoted argument. The parent page must define ActualizaUsuario.
                sw.WriteLine("window.parent.ActualizaUsuario('" + HttpUtility.JavaScriptStringEncode(Descripcion) + "','" + HttpUtility.JavaScriptStringEncode(Email) + "');");               
                // Closing comes after the callback, so the parent has the values before the dialog
                // goes away.
                sw.WriteLine("window.parent.$.modal.close();");
                sw.WriteLine("</script>");

                if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptUser"))
                    ScriptManager.RegisterStartupScript(this.Page, Page.GetType(), this.ClientID + "ScriptUser", sw.ToString(), false);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region Funciones
        // procedimiento generico de busqueda de datos-------------------------------------
        private void BuscarDatos(string OrdenadoPor)
        {
            try
            {
                // The logged-in user is needed only on the web-service path. With no user and no
                // cached PERSONAS_SESION, neither branch runs and the grid keeps whatever it
                // showed.
                USUARIO US = (USUARIO)this.GetSessionObject("USUARIO_SESION");
                // obtengo el token


                WsPersona[] _Resultado = null;
                // The service path runs only while no person list is cached in PERSONAS_SESION.
                // Once one exists, every search filters that list in memory instead.
                if (US != null && this.GetSessionObject("PERSONAS_SESION") == null)
                { 
                    string tok = this.GetSessionObject("ID_TOKEN_SESION").ToString();
                    string empr = "34"; // Empresa general por defecto

                    // With an empty token nothing is queried, bound or stored, so the label and
                    // grid are left unchanged.
                    if (tok != string.Empty)
                    {
                        ServiceRalvavexMasterBD WS = new ServiceRalvavexMasterBD();
                        // This first call looks up the logged-in user's own record, with the
                        // company argument empty and the name fields stored on USUARIO, to learn
                        // which companies the user has posts in.
                        var resultadoPersona = WS.Persona_Lista(tok, "", US.NOMBRE, US.APELLIDO1, US.APELLIDO2, "", "", "", "");

                        if (resultadoPersona != null && resultadoPersona.FirstOrDefault() != null)
                        {
                            // recuperamos el idEmpresa del usuario
                            var EmpresasUsuario = resultadoPersona.FirstOrDefault();

                            if (EmpresasUsuario != null)
                            {

                                // Makes one service call per post. For posts in companies 5 and 7,
                                // the filter boxes are sent twice, once with each ID_EMPRESA, and
                                // the two arrays are merged.
                                foreach (var item in EmpresasUsuario.PERSONA_PUESTO)
                                {
                                    empr = item.ID_EMPRESA.ToString();
                                    WsPersona[] personasEmpresa = WS.Persona_Lista(tok, empr, txtNombre.Text, txtApellido1.Text, txtApellido2.Text, "", "", "", "");
                                    // Union keeps the first occurrence and drops later ones that
                                    // WsPersona's equality treats as the same, so a person found
                                    // under two companies can appear once.
                                    if (_Resultado != null)
                                        _Resultado = _Resultado.Union(personasEmpresa).ToArray();// recorremos los resultados por empresa
                                    else
                                        _Resultado = personasEmpresa;
                                }
                            }
                            // Stored even when null (a user with no posts), and a null here makes
                            // Excel_Click show its no-data message.
                            this.Session["ListadoUsuario"] = _Resultado;// dejamos en Session el listado
                            // Reset to the first page because the new result may have fewer pages
                            // than the one being shown.
                            if (grdBuscar.PageCount > 0)
                                grdBuscar.PageIndex = 0;// empezamos por página 0
                            grdBuscar.DataSource = _Resultado;
                            grdBuscar.DataBind();
                            this.lblNumRegistros.Text = string.Empty;
                            // The label is cleared first and filled only when there are rows, e.g.
                            // "<ResultadoBusqueda> [12  <Registros>]".
                            if (_Resultado != null && (_Resultado.Count<WsPersona>() > 0))
                            {
                                this.lblNumRegistros.Text = Resources.Resource.ResultadoBusqueda + " [" + _Resultado.Count<WsPersona>().ToString() + "  " + Resources.Resource.Registros + "]";
                            }
                        }
                        else // carga con el hosting
                        {
                            // When the service does not find the logged-in user, the full list
                            // from USUARIO.ListarParaBusquedas is shown and the filter boxes are
                            // not applied.
                            var list = USUARIO.ListarParaBusquedas();
                            this.Session["ListadoUsuario"] = list;
                            grdBuscar.DataSource = list;
                            grdBuscar.DataBind();
                            this.lblNumRegistros.Text = string.Empty;
                            if ((list.Count() > 0))
                            {
                                this.lblNumRegistros.Text = Resources.Resource.ResultadoBusqueda + " [" + list.Count().ToString() + "  " + Resources.Resource.Registros + "]";
                            }
                        }

                    }
                }
                else
                if (this.GetSessionObject("PERSONAS_SESION") != null)
                {
                    _Resultado = (WsPersona[])this.GetSessionObject("PERSONAS_SESION");

                    // Case-insensitive substring match on all three fields, and each one must
                    // match. An empty box matches everything because Contains("") is true. With
                    // "an" in txtNombre, both "Ana" and "Juan" pass. Results are sorted by NOMBRE.
                    var queryPersonas = _Resultado.Where(r => r.NOMBRE.ToLower().Contains(txtNombre.Text.ToLower())
                                         && r.APELLIDO1.ToLower().Contains(txtApellido1.Text.ToLower())
                                         && r.APELLIDO2.ToLower().Contains(txtApellido2.Text.ToLower()))
                                         .OrderBy(R => R.NOMBRE)
                                         .ToList();

                    grdBuscar.DataSource = queryPersonas;
                    grdBuscar.DataBind();
                    this.lblNumRegistros.Text = string.Empty;
                    if (queryPersonas.Count() > 0)
                    {
                        this.lblNumRegistros.Text = Resources.Resource.ResultadoBusqueda + " [" + queryPersonas.Count().ToString() + "  " + Resources.Resource.Registros + "]";
                    }
                    // The filtered list, not the whole cache, becomes the source for paging and
                    // export.
                    this.Session["ListadoUsuario"] = queryPersonas;// dejamos en Session el listado
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }


        #endregion
        #region Eventos click botones

        protected void Salir_Click(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            // Only closes the parent page's modal; no value is passed back to it.
            sw.WriteLine("<script>");
            sw.WriteLine("window.parent.$.modal.close();");
            sw.WriteLine("</script>");

            if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTareas"))
                ScriptManager.RegisterStartupScript(this.Page, Page.GetType(), this.ClientID + "ScriptActualizaTareas", sw.ToString(), false);
        }

        protected void Buscar_Click(object sender, EventArgs e)
        {
            this.BuscarDatos("Descripcion");
        }

        protected void Excel_Click(object sender, EventArgs e)
        {
            string url = "Includes/ExcelReport.aspx";

            // Export needs an earlier search. The last result is handed over under
            // __dataToExportToExcel__, and Session.Add overwrites that entry if it is already set.
            if (this.GetSessionObject("ListadoUsuario") == null)
            {
                this.MostrarMensajeError("No se ha encontrado la fuente de datos para exportar a Excel");
                return;
            }
            else
            {
                this.Session.Add("__dataToExportToExcel__", this.GetSessionObject("ListadoUsuario"));
            }

            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            sw.WriteLine("<script>");
            // Centers a 900x650 window. With availHeight 1050 and availWidth 1920, Top is 200 and
            // Left is 510.
            sw.WriteLine("var Top = (screen.availHeight - 650) / 2;");
            sw.WriteLine("var Left = (screen.availWidth - 900) / 2;");
            sw.WriteLine("FrmBusquedaCtrlPadre = window.open('" + url + "', 'FrmExcelReport', 'titlebar=yes,status=yes, resizable=yes, menubar=yes, height=650px,width=900px,top=' + Top + ',left=' + Left);");
            sw.WriteLine("</script>");

            if (!Page.ClientScript.IsClientScriptBlockRegistered("ScriptExcel"))
                ScriptManager.RegisterStartupScript(this.Page, Page.GetType(), "ScriptExcel", sw.ToString(), false);
        }

        public void OrdenarPor(object sender, EventArgs e)
        {
            // The direction toggles on each click of the same column and restarts at " asc" for a
            // new column, kept in session IsAscending. Example: with " asc" stored and NOMBRE as
            // the previous column, clicking NOMBRE gives " desc", while clicking APELLIDO1 gives "
            // asc".
            string IsAscending = " asc";
            if (GetSessionObject("IsAscending") != null)
                IsAscending = GetSessionObject("IsAscending").ToString();

            string ordenadoAnterior = "";
            //si no estoy en session dejo lo que ya tenia
            if (Request.Params["TipoBusqueda"] != null)
            {
                if (Request.Params["TipoBusqueda"].ToString() == "lista")
                {
                    ordenadoAnterior = GetSessionObject("OrdenadoPorAnteriorLista").ToString();
                }
                else
                {
                    ordenadoAnterior = GetSessionObject("OrdenadoPorAnterior").ToString();
                }
            }
            else
                if (GetSessionObject("OrdenadoPorAnterior") != null)
            {
                ordenadoAnterior = GetSessionObject("OrdenadoPorAnterior").ToString();
            }

            // sender must be a LinkButton, and its CommandName names the column.
            string CampoOrdenacion = ((LinkButton)sender).CommandName.ToString();


            if (IsAscending.StartsWith(" desc"))
            {
                SetSessionObject("IsAscending", " asc");
                IsAscending = " asc";
            }
            else
            {
                SetSessionObject("IsAscending", " desc");
                IsAscending = " desc";
            }
            if (CampoOrdenacion.ToLower() != ordenadoAnterior.ToLower())
            {
                SetSessionObject("IsAscending", " asc");
                IsAscending = " asc";
            }
            // Yields e.g. "NOMBRE desc", which is passed to BuscarDatos as OrdenadoPor.
            string OrdenadoPor = ((LinkButton)sender).CommandName.ToString() + IsAscending;

            this.BuscarDatos(OrdenadoPor);
        }

        #endregion



        protected void grdBuscar_RowDataBound(object sender, GridViewRowEventArgs e)
        {

            try
            {
                switch (e.Row.RowType)
                {
                    #region En filas de datos
                    case DataControlRowType.DataRow:
                        // Only data rows get the hover highlight and click handler; header, footer
                        // and pager rows are left as they are.
                        e.Row.Style.Add("cursor", "hand");
                        e.Row.Attributes.Add("onmouseover", "this.style.backgroundColor='#DBDDDE'");
                        e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=''");
                        // RowIndex counts within the current page, matching grdBuscar.Rows, which
                        // is how SeleccionRegistro finds the row after the click.
                        e.Row.Attributes.Add("onclick", "FilaSeleccionada(" + e.Row.RowIndex + ");");

                        string ape1 = ((TextBox)e.Row.FindControl("txtApellido1")).Text;
                        string ape2 = ((TextBox)e.Row.FindControl("txtApellido2")).Text;
                        TextBox Apellido1And2Nombre = (TextBox)e.Row.FindControl("txtDescripcion");
                        // Builds the shown name from three template boxes: "Ana" with "Ruiz" and
                        // "Gil" becomes "Ana Ruiz Gil". An empty second surname leaves a trailing
                        // space.
                        Apellido1And2Nombre.Text = Apellido1And2Nombre.Text + " " + ape1 + " " + ape2;

                        break;
                        #endregion
                }
            }
            catch (Exception ex)
            {

                throw new Exception(ex.Message);
            }
        }

        protected void grdBuscar_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {

            // Binds again from the session list rather than querying, so every page shows the same
            // search result. Any open edit row is cancelled first.
            grdBuscar.PageIndex = e.NewPageIndex;
            if (grdBuscar.EditIndex != -1)
            {
                grdBuscar.EditIndex = -1;
            }
            // Ya tengo el listado en Session
            grdBuscar.DataSource = Session["ListadoUsuario"];
            grdBuscar.DataBind();
        }
    }
}
